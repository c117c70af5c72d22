/*
 * Holds two user-scoped settings, a port name and a port-opened flag, behind one shared
 * synchronized instance. Program writes the port name into it before each serial command.
 */
namespace okulZili.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns a wrapper that locks around property access, and that one wrapper
        /// is handed out through Default.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Reads COM1 until a value is assigned.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("COM1")]
        public string PortName
        {
            get
            {
                return ((string)(this["PortName"]));
            }
            set
            {
                this["PortName"] = value;
            }
        }

        /// <summary>
        /// Reads false until assigned, and the indexer's value is cast straight to bool.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PortOpened
        {
            get
            {
                return ((bool)(this["PortOpened"]));
            }
            set
            {
                this["PortOpened"] = value;
            }
        }
    }
}
