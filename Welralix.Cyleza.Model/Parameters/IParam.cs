/*
 * Base of a node parameter: the name and type are fixed at construction, and subclasses supply
 * Value and read text through ChangeValue. StringValue formats Value with Convert.ToString unless
 * overridden, and ResetValue does nothing here.
 */
namespace Welralix.Cyleza.Model.Parameters
{
	public abstract class IParam
	{
		private readonly string name;
		private readonly ParamType type;

		public string Name
		{
			get { return name; }
		}

		public ParamType Type
		{
			get { return type; }
		}

		public abstract object Value { get; }

		public virtual string StringValue
		{
			get { return System.Convert.ToString(Value); }
		}

		protected IParam(string name, ParamType type)
		{
			this.name = name;
			this.type = type;
		}

		public abstract bool ChangeValue(string input);

		public virtual void ResetValue()
		{
		}
	}
}
