using System.Configuration;

namespace Common
{
    /// <summary>
    /// Settings kept per user between runs; Save writes them to the user's configuration file.
    /// </summary>
    public sealed class UserSettings : ApplicationSettingsBase
    {
        private static readonly UserSettings defaultInstance = (UserSettings)Synchronized(new UserSettings());

        public static UserSettings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Mono writes a setting that was not assigned in this run as empty, so every setting is
        /// assigned its own value before it is written.
        /// </summary>
        public override void Save()
        {
            foreach (SettingsProperty property in Properties)
            {
                this[property.Name] = this[property.Name];
            }
            base.Save();
        }

        /// <summary>
        /// The COM port chosen last, selected again at the next start.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string lastCom
        {
            get { return (string)this["lastCom"]; }
            set { this["lastCom"] = value; }
        }

        /// <summary>
        /// When set, the detector's clock follows this computer's and cannot be set by hand.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsSyncTime
        {
            get { return (bool)this["IsSyncTime"]; }
            set { this["IsSyncTime"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("admin")]
        public string CameraUserName
        {
            get { return (string)this["CameraUserName"]; }
            set { this["CameraUserName"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("admin")]
        public string CameraPassword
        {
            get { return (string)this["CameraPassword"]; }
            set { this["CameraPassword"] = value; }
        }

        /// <summary>
        /// The remote support server that a support session connects to.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("ws://localhost:8765/")]
        public string RemoteSupportServer
        {
            get { return (string)this["RemoteSupportServer"]; }
            set { this["RemoteSupportServer"] = value; }
        }
    }
}
