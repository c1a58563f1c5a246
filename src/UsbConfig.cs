/*
 * Exposes one shared settings object, loaded from UsbConfig.xml in the application's startup
 * folder, through static get, set and refresh calls that all act on that instance.
 */
using System.Windows.Forms;
using Lx.CSharp.Common.Config;

namespace LibUsbDotNet
{
    public sealed class UsbConfig : BaseConfig
    {
        public UsbConfig(string xmlPath)
            : base(xmlPath, s_configArray)
        { }

        /// <summary>
        /// Must stay above s_configs: static initializers run in textual order, so placing it below
        /// would hand null to the base constructor.
        /// </summary>
        private static string[,] s_configArray = new string[,]
        {
            { "WinUsbGuids", "" }
        };

        private static UsbConfig s_configs = new UsbConfig(string.Format("{0}\\{1}", Application.StartupPath, "UsbConfig.xml"));

        public static string GetSetting(string key)
        {
            return s_configs.GetValue(key);
        }

        public static void SetSetting(string key, string value)
        {
            s_configs.SetValue(key, value);
        }

        public static void RefreshConfigs()
        {
            s_configs._RefreshConifgs();
        }
    }
}
