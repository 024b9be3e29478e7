/*
 * Lists the kinds of value a parameter can hold, from text to date-time.
 */
namespace Welralix.Cyleza.Model.Parameters
{
	public enum ParamType
	{
		Text = 0,
		Numeric = 1,
		Yes_No = 2,
		Date = 3,
		Time = 4,
		DateTime = 5,
	}
}
