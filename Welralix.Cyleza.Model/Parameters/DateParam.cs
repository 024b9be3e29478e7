/*
 * A date parameter starting at today; Value exposes only the date part, and the text is the
 * culture's short date.
 */
using System;

namespace Welralix.Cyleza.Model.Parameters
{
	public class DateParam : IParam
	{
		public override object Value
		{
			get { return value.Date; }
		}

		public override string StringValue
		{
			get { return value.ToShortDateString(); }
		}

		private DateTime value = DateTime.Today;

		public DateParam(string name)
			: base(name, ParamType.Date)
		{
		}

		/// <summary>
		/// The comparison uses the full DateTime, so input with a time on the same day still counts
		/// as a change and keeps that time internally.
		/// </summary>
		public override bool ChangeValue(string input)
		{
			DateTime parsed;
			if (DateTime.TryParse(input, out parsed) && parsed != value)
			{
				value = parsed;
				return true;
			}
			return false;
		}

		public override void ResetValue()
		{
			value = DateTime.Today;
		}
	}
}
