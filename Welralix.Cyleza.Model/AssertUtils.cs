using System;


namespace Welralix.Cyleza.Model
{
    /// <summary>
    /// AssertUtils содержит в себе набор предположений. В случае, если предположение выполняется, AssertUtils не обращает на 
    /// это ни какого внимания. В случае, если предположение не выполняется, AssertUtils выбрасывает Exception.
    /// </summary>
    public class AssertUtils
    {
        public static void ArgumentNotNull(object arg)
        {
            if (arg == null)
                throw new ArgumentNullException("Argument " + arg + "is null");
        }

        public static void ArgumentsNotNull(params object[] args)
        {
            foreach (var arg in args)
                ArgumentNotNull(arg);
        }
    }
}
