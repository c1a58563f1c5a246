using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace LibUsbDotNet.Main
{
    /// <summary>
    /// The vendor, product and serial held in a device instance ID such as
    /// USB\VID_046D&amp;PID_C52B\5&amp;1A2B&amp;0&amp;2.
    /// </summary>
    public class UsbSymbolicName
    {
        private static readonly Regex s_vidPidSerial =
            new Regex(@"VID_([0-9A-F]+)&PID_([0-9A-F]+)[^\\]*(?:\\([^\\]*))?", RegexOptions.IgnoreCase);

        /// <summary>
        /// Throws FormatException when the ID holds no VID_ and PID_.
        /// </summary>
        public UsbSymbolicName(string symbolicName)
        {
            Match match = s_vidPidSerial.Match(symbolicName);
            if (!match.Success)
            {
                throw new FormatException("No VID_ and PID_ in " + symbolicName);
            }
            Vid = int.Parse(match.Groups[1].Value, NumberStyles.HexNumber);
            Pid = int.Parse(match.Groups[2].Value, NumberStyles.HexNumber);
            SerialNumber = match.Groups[3].Value;
        }

        public int Vid { get; private set; }

        public int Pid { get; private set; }

        public string SerialNumber { get; private set; }
    }
}
