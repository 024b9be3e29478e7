/*
 * A yes/no parameter holding a bool that starts at false and is shown as Yes or No.
 */
namespace Welralix.Cyleza.Model.Parameters
{
	public class BooleanParam : IParam
	{
		public override object Value
		{
			get { return value; }
		}

		public override string StringValue
		{
			get { return value ? "Yes" : "No"; }
		}

		private bool value = false;

		public BooleanParam(string name)
			: base(name, ParamType.Yes_No)
		{
		}

		/// <summary>
		/// Returns true only when the input parses as a bool (case-insensitive "true" or "false")
		/// and differs from the current value; unparsable input leaves the value unchanged.
		/// </summary>
		public override bool ChangeValue(string input)
		{
			bool parsed;
			if (bool.TryParse(input, out parsed) && parsed != value)
			{
				value = parsed;
				return true;
			}
			return false;
		}

		public override void ResetValue()
		{
			value = false;
		}
	}
}
