/*
 * A date-and-time parameter that starts at, and resets to, the current time. It accepts text input
 * only when the text parses to a different moment.
 */
using System;

namespace Welralix.Cyleza.Model.Parameters
{
    public class DateTimeParam : IParam
    {
        private DateTime value = DateTime.Now;
        public override object Value
        {
            get{
                return value;
            }
        }
        public override string StringValue
        {
            get
            {
                return string.Format("{0} {1}", value.ToShortDateString(), value.ToShortTimeString());
            }
        }

        public DateTimeParam(string name)
            :base(name,ParamType.DateTime)
        {}

        public override bool ChangeValue(string input)
        {
            DateTime res;
            // Returns true only when the text parses in the current culture and differs from the
            // stored value. On failure the stored value is kept.
            if (DateTime.TryParse(input, out res) && res != value)
            {
                value = res;
                return true;
            }
            return false;
        }

        public override void ResetValue()
        {
            value = DateTime.Now;
        }
    }
}
