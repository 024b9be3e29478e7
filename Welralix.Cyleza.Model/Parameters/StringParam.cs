/*
 * A text parameter that starts empty.
 */
namespace Welralix.Cyleza.Model.Parameters
{
	public class StringParam : IParam
	{
		public override object Value
		{
			get { return value; }
		}

		private string value = string.Empty;

		public StringParam(string name)
			: base(name, ParamType.Text)
		{
		}

		/// <summary>
		/// Accepts any input and reports a change even when the text is identical.
		/// </summary>
		public override bool ChangeValue(string input)
		{
			value = input;
			return true;
		}
	}
}
