/*
 * user preferences for the program, each read and written through the settings base class's string
 * indexer, with its default taken from the attribute above it until a saved value exists. One
 * address is application-scoped and read-only. A single shared instance is reached through
 * Default, so every reader and writer sees the same in-memory values. Save writes the user-scoped
 * values to the per-user configuration.
 */
using System.Configuration;

namespace DoKeywords.Properties
{
    /// <summary>
    /// the user settings, as the settings designer makes them,
    /// and the update address, which DoKeywords.exe.config may change.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// the static initializer builds the one instance, and Synchronized marks it so that access
        /// to its values is locked across threads; the cast is needed because Synchronized returns
        /// the base type.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool UpgradeRequired
        {
            // the indexer key must match the property name exactly, since the base class finds the
            // setting by that name and throws for an unknown one; the cast then unboxes the stored
            // object to bool.
            get { return (bool)this["UpgradeRequired"]; }
            set { this["UpgradeRequired"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool CheckUpdates
        {
            get { return (bool)this["CheckUpdates"]; }
            set { this["CheckUpdates"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool SpaceAsDelimeter
        {
            get { return (bool)this["SpaceAsDelimeter"]; }
            set { this["SpaceAsDelimeter"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool SortKeywords
        {
            get { return (bool)this["SortKeywords"]; }
            set { this["SortKeywords"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool BackupOriginals
        {
            get { return (bool)this["BackupOriginals"]; }
            set { this["BackupOriginals"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool RebuildTags
        {
            get { return (bool)this["RebuildTags"]; }
            set { this["RebuildTags"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool RemoveAllExif
        {
            get { return (bool)this["RemoveAllExif"]; }
            set { this["RemoveAllExif"] = value; }
        }

        /// <summary>
        /// the default is an empty string rather than null, so these values can go straight into
        /// text boxes.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string City
        {
            get { return (string)this["City"]; }
            set { this["City"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Country
        {
            get { return (string)this["Country"]; }
            set { this["Country"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Author
        {
            get { return (string)this["Author"]; }
            set { this["Author"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Copyright
        {
            get { return (string)this["Copyright"]; }
            set { this["Copyright"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string EMail
        {
            get { return (string)this["EMail"]; }
            set { this["EMail"] = value; }
        }

        /// <summary>
        /// application-scoped with only a getter, so Save never writes it, and a value in the
        /// application's configuration file takes the place of this default.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://updates.example/DoKeywordsVer.txt")]
        public string UpdatesUrl
        {
            get { return (string)this["UpdatesUrl"]; }
        }
    }
}
