/*
 * Checks that UsbConfig keeps its settings in UsbConfig.xml beside the program and reads back an
 * edit made to that file.
 */
using System.IO;
using System.Windows.Forms;
using LibUsbDotNet;
using Xunit;

namespace Tests
{
    public class UsbConfigTests
    {
        [Fact]
        public void SettingIsSavedBesideTheProgramAndAnEditIsReadBack()
        {
            string path = Path.Combine(Application.StartupPath, "UsbConfig.xml");
            try
            {
                // Holds only while no UsbConfig.xml exists yet, which the finally block restores
                // for the next run.
                Assert.Equal("", UsbConfig.GetSetting("WinUsbGuids"));

                UsbConfig.SetSetting("WinUsbGuids", "{11111111-2222-3333-4444-555555555555}");
                Assert.Contains("{11111111-2222-3333-4444-555555555555}", File.ReadAllText(path));

                // Replacing 1111 turns the saved value into
                // {99999999-2222-3333-4444-555555555555}.
                File.WriteAllText(path, File.ReadAllText(path).Replace("1111", "9999"));
                UsbConfig.RefreshConfigs();
                Assert.Equal("{99999999-2222-3333-4444-555555555555}", UsbConfig.GetSetting("WinUsbGuids"));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
