using System;
using System.Configuration;

namespace Welralix.Cyleza
{
    /// <summary>
    /// The user's settings. The defaults lie far enough back that the first start checks for updates.
    /// </summary>
    public sealed class CylezaSettings : ApplicationSettingsBase
    {
        [UserScopedSetting]
        [DefaultSettingValue("2000-01-01")]
        public DateTime LastUpdateCheckDate
        {
            get { return (DateTime)this["LastUpdateCheckDate"]; }
            set { this["LastUpdateCheckDate"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("2000-01-01")]
        public DateTime LastUpdateDate
        {
            get { return (DateTime)this["LastUpdateDate"]; }
            set { this["LastUpdateDate"] = value; }
        }
    }
}
