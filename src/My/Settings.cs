/*
 * Holds eight user-scoped settings, each read and written through the base indexer under its own
 * property name. The attribute default applies until a value has been saved. One synchronized
 * instance, Default, is shared, so reads and writes from different threads go through a single
 * guarded object. Save assigns every loaded value again before the base save, so all of them are
 * written.
 */
using System.Configuration;

namespace My
{
    /// <summary>
    /// User-scoped application settings for the SMTP and ZMQ options that frmSettings binds to.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that access to its values is serialised across
        /// threads.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        public override void Save()
        {
            // Mono writes a value that was not set in this run as empty, so each is set again
            // before saving.
            foreach (SettingsPropertyValue value in PropertyValues)
            {
                // The self-assignment marks each value as changed, so the base save writes it too.
                value.PropertyValue = value.PropertyValue;
            }
            base.Save();
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string EmailHost
        {
            get => (string)this["EmailHost"];
            set => this["EmailHost"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("25")]
        public decimal EmailPort
        {
            // The default string is converted to decimal on first read, so an EmailPort that was
            // never saved reads as 25.
            get => (decimal)this["EmailPort"];
            set => this["EmailPort"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool EmailEnableSsl
        {
            get => (bool)this["EmailEnableSsl"];
            set => this["EmailEnableSsl"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string EmailUsername
        {
            get => (string)this["EmailUsername"];
            set => this["EmailUsername"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string EmailPassword
        {
            get => (string)this["EmailPassword"];
            set => this["EmailPassword"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string EmailFrom
        {
            get => (string)this["EmailFrom"];
            set => this["EmailFrom"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool ZmqEnabled
        {
            get => (bool)this["ZmqEnabled"];
            set => this["ZmqEnabled"] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("tcp://127.0.0.1:5556")]
        public string ZmqEndpoint
        {
            get => (string)this["ZmqEndpoint"];
            set => this["ZmqEndpoint"] = value;
        }
    }
}
