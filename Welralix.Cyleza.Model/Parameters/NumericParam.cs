/*
 * A numeric parameter holding a double that starts at zero.
 */
namespace Welralix.Cyleza.Model.Parameters
{
	public class NumericParam : IParam
	{
		public override object Value
		{
			get { return value; }
		}

		private double value = 0d;

		public NumericParam(string name)
			: base(name, ParamType.Numeric)
		{
		}

		/// <summary>
		/// Parses with the current culture; returns false on unparsable input or a value equal to
		/// the current one, leaving it unchanged.
		/// </summary>
		public override bool ChangeValue(string input)
		{
			double parsed;
			if (double.TryParse(input, out parsed) && parsed != value)
			{
				value = parsed;
				return true;
			}
			return false;
		}

		public override void ResetValue()
		{
			value = 0d;
		}
	}
}
