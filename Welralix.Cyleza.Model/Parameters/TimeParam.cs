/*
 * A time parameter starting at the current moment; Value is the time of day, and the text is the
 * culture's short time.
 */
using System;

namespace Welralix.Cyleza.Model.Parameters
{
	public class TimeParam : IParam
	{
		public override object Value
		{
			get { return value.TimeOfDay; }
		}

		public override string StringValue
		{
			get { return value.ToShortTimeString(); }
		}

		private DateTime value = DateTime.Now;

		public TimeParam(string name)
			: base(name, ParamType.Time)
		{
		}

		/// <summary>
		/// Full DateTime values are compared, so a bare time parses with today's date and counts as
		/// a change against the same time on another day.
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
			// Reset takes the current moment again, not a fixed default.
			value = DateTime.Now;
		}
	}
}
