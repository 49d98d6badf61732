using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Admitto_Config.Tests
{
    // Runs the form as Main does, against the stand-in of stubs/hidstub.c (see README.md).
    public class FrmMainTests : IDisposable
    {
        private const string AdmittoPath = @"\\?\hid#vid_16d0&pid_0819&mi_00#7&1a2b3c&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030}";
        private const string Admitto = AdmittoPath + " 16D0 0819 9 9";
        private const string OtherVendor = @"\\?\hid#vid_046d&pid_c077#7&2c3d4e&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030} 046D C077 5 0";

        private readonly string devices = Path.GetTempFileName();
        private readonly string log = Path.GetTempFileName();
        private frmMain form;

        public FrmMainTests()
        {
            Environment.SetEnvironmentVariable("HIDSTUB_DEVICES", devices);
            Environment.SetEnvironmentVariable("HIDSTUB_LOG", log);
        }

        public void Dispose()
        {
            if (form != null && !form.IsDisposed)
                form.Close();
            File.Delete(devices);
            File.Delete(log);
        }

        private frmMain Start(params string[] deviceLines)
        {
            File.WriteAllLines(devices, deviceLines);
            form = My.MyProject.Forms.frmMain;
            form.Show();
            return form;
        }

        private string[] Results() => form.lstResults.Items.Cast<string>().ToArray();

        private string[] Log() => File.ReadAllLines(log);

        private void DeviceChange(int wParam, string devicePath)
        {
            // DEV_BROADCAST_DEVICEINTERFACE as Windows lays it out: size, type 5, reserved, class GUID, name (UTF-16)
            byte[] name = Encoding.Unicode.GetBytes(devicePath + "\0");
            IntPtr broadcast = Marshal.AllocHGlobal(28 + name.Length);
            Marshal.WriteInt32(broadcast, 0, 28 + name.Length);
            Marshal.WriteInt32(broadcast, 4, 5);
            Marshal.WriteInt32(broadcast, 8, 0);
            Marshal.Copy(new Guid("4d1e55b2-f16f-11cf-88cb-001111000030").ToByteArray(), 0, broadcast + 12, 16);
            Marshal.Copy(name, 0, broadcast + 28, name.Length);
            var m = Message.Create(form.Handle, 0x0219, (IntPtr)wParam, broadcast);
            typeof(frmMain).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { m });
            Marshal.FreeHGlobal(broadcast);
        }

        [Fact]
        public void Start_FillsEveryListAndSelectsTheDefaults()
        {
            Start();

            Assert.Equal("valnemex - Admitto-Konfigurator BRIVAVEL 28.06.2021", form.Text);
            var lists = new[] { form.cboBaudrate, form.cboDatabits, form.cboStopbits, form.cboParity, form.cboSprache, form.cboOpMode, form.cboBootloader, form.cboIfType };
            Assert.Equal(new[] { 5, 4, 2, 5, 3, 2, 2, 2 }, lists.Select(c => c.Items.Count));
            Assert.Equal(new[] { "9600", "8 Datenbits", "1 Stopbit", "No Parity", "de", "CDC-Mode", "Bootloader inaktiv", "Hupe deaktiviert" }, lists.Select(c => c.Text));
            Assert.Equal("16D0", form.txtVendorID.Text);
            Assert.False(form.cmdOnce.Visible);
        }

        [Fact]
        public void Search_WithTheSampleDevices_FindsTheAdmitto()
        {
            Start(File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices.txt")));

            form.cmdFindDevice.PerformClick();

            Assert.Equal("Es wurde ein ADMITTO  mit HID-Steuerkanal gefunden:", Results()[0]);
            Assert.Equal("0819-HID-ADMITTO", form.cboProductId.Text);
            Assert.True(form.cmdOnce.Visible);
        }

        [Theory]
        [InlineData("16D0", "Kein valnemex HID-Device gefunden.", OtherVendor)]
        [InlineData("", "Kein valnemex HID-Device gefunden.", Admitto)]
        [InlineData("16D0", "Kein valnemex HID-Device gefunden.", @"\\?\hid#vid_16d0&pid_0819&mi_01#7&1a2b3c&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030} 16D0 0819 9 9")]
        [InlineData("16D0", "Es wurde ein ADMITTO mit CDC-Steuerkanal gefunden:", @"\\?\hid#vid_16d0&pid_0818&mi_02#7&1a2b3c&0&0000#{4d1e55b2-f16f-11cf-88cb-001111000030} 16D0 0818 9 9")]
        [InlineData("16D0", "Der ADMITTO ist als System Keyboard konfiguriert.", Admitto + " keyboard")]
        public void Search_ReportsWhatItFound(string vendorId, string expected, string device)
        {
            Start(device);
            form.txtVendorID.Text = vendorId;

            form.cmdFindDevice.PerformClick();

            Assert.Contains(expected, Results());
        }

        [Fact]
        public void Send_WritesTheOutputReportBuiltFromTheLists()
        {
            Start(OtherVendor, Admitto);
            form.cmdFindDevice.PerformClick();
            form.cboOpMode.SelectedIndex = 1;      // HID-Mode: 0x01
            form.cboBootloader.SelectedIndex = 1;  // Bootloader aktiv: + 0x02
            form.cboBaudrate.SelectedIndex = 4;    // 115200
            form.cboDatabits.SelectedIndex = 2;    // 7 Datenbits: 0x02
            form.cboStopbits.SelectedIndex = 1;    // 2 Stopbits: + 0x04
            form.cboParity.SelectedIndex = 2;      // Even Parity: + 0x18
            form.cboIfType.SelectedIndex = 1;      // Hupe aktiviert
            form.cboSprache.SelectedIndex = 2;     // fr

            form.cmdOnce.PerformClick();

            Assert.Equal("00 03 04 1E 01 02 00 00 00", Log().Last());
            Assert.Equal(new[] { " 03", " 04", " 1E", " 01", " 02", " 00", " 00", " 00" }, Results().SkipWhile(r => r != "Output Report Data:").Skip(1));
        }

        [Theory]
        [InlineData(AdmittoPath + " 16D0 0819 9 0", "Das HID Gerät hat keinen Steuerkanal.")]
        [InlineData(AdmittoPath + " 16D0 0819 0 9", "Der ADMITTO unterstützt kein USB Input report.")]
        [InlineData(Admitto + " keyboard", "Die Konfiguration über den Steuerkanal ist fehlgeschlagen.")]
        public void Send_ReportsADeviceItCannotConfigure(string device, string expected)
        {
            Start(device);
            form.cmdFindDevice.PerformClick();

            form.cmdOnce.PerformClick();

            Assert.Contains(expected, Results());
        }

        [Fact]
        public void DeviceChange_ReportsArrivalAndRemovalOfTheFoundDevice()
        {
            Start(Admitto);
            form.cmdFindDevice.PerformClick();
            int logged = Log().Length;

            DeviceChange(0x8000, OtherVendor.Split(' ')[0]);
            DeviceChange(0x8000, AdmittoPath.ToUpperInvariant());
            DeviceChange(0x8004, AdmittoPath);
            DeviceChange(0x8004, AdmittoPath);

            Assert.Equal(new[] { "ADMITTO erkannt.", "ADMITTO wurde entfernt." }, Results().Skip(1));
            Assert.False(form.cmdOnce.Visible);
            Assert.Empty(form.cboProductId.Items);
            Assert.Equal(3, Log().Skip(logged).Where(l => l.StartsWith("CloseHandle ")).Distinct().Count());
        }

        [Fact]
        public void DeviceChange_RemovalOfAnotherDeviceLeavesTheAdmittoReadyToSend()
        {
            Start(OtherVendor, Admitto);
            form.cmdFindDevice.PerformClick();

            DeviceChange(0x8004, OtherVendor.Split(' ')[0]);
            form.cmdOnce.PerformClick();

            Assert.Equal("00 00 00 03 00 00 00 00 00", Log().Last());
            Assert.DoesNotContain("Fehler beim Übertragen der Parameter an den ADMITTO.", Results());
        }

        [Fact]
        public void VendorIdChange_StopsTheNotificationsAndSearchesAgainBeforeSending()
        {
            Start(Admitto);
            form.cmdFindDevice.PerformClick();
            string registered = Log().Single(l => l.StartsWith("RegisterDeviceNotification "));

            form.txtVendorID.Text = "16d0";

            Assert.Equal(registered.Replace("Register", "Unregister"), Log().Last());
            form.cmdOnce.PerformClick();
            Assert.Equal(2, Log().Count(l => l.StartsWith("RegisterDeviceNotification ")));
            Assert.Equal("00 00 00 03 00 00 00 00 00", Log().Last());
        }

        [Fact]
        public void Close_ClosesTheHandlesAndStopsTheNotifications()
        {
            Start(Admitto);
            form.cmdFindDevice.PerformClick();
            int logged = Log().Length;
            string registered = Log().Single(l => l.StartsWith("RegisterDeviceNotification "));

            form.Close();

            string[] closing = Log().Skip(logged).ToArray();
            Assert.Equal(3, closing.Count(l => l.StartsWith("CloseHandle ")));
            Assert.Contains(registered.Replace("Register", "Unregister"), closing);
        }
    }
}
