using System;
using System.Runtime.InteropServices;

namespace Admitto_Config
{
    internal class Hid
    {
        // Zugriff auf die HID-Funktionen des ADMITTO

        public HidApiDeclarations.HIDD_ATTRIBUTES DeviceAttributes;
        public HidApiDeclarations.HIDP_CAPS Capabilities;

        public bool FlushQueue(int hidHandle)
        {
            // verwirft die Input reports im Puffer des Treibers
            return HidApiDeclarations.HidD_FlushQueue(hidHandle);
        }

        public HidApiDeclarations.HIDP_CAPS GetDeviceCapabilities(int hidHandle)
        {
            // liest die Fähigkeiten des Geräts über seine Preparsed Data
            var PreparsedData = IntPtr.Zero;
            var MyCapabilities = default(HidApiDeclarations.HIDP_CAPS);

            if (HidApiDeclarations.HidD_GetPreparsedData(hidHandle, ref PreparsedData))
            {
                _ = HidApiDeclarations.HidP_GetCaps(PreparsedData, ref MyCapabilities);
                _ = HidApiDeclarations.HidD_FreePreparsedData(PreparsedData);
            }

            return MyCapabilities;
        }

        public string GetHIDUsage(HidApiDeclarations.HIDP_CAPS MyCapabilities)
        {
            // benennt die Top-Level-Collection aus UsagePage und Usage
            int Usage = MyCapabilities.UsagePage * 256 + MyCapabilities.Usage;
            if (Usage == 0x102)
                return "mouse";
            if (Usage == 0x106)
                return "keyboard";
            return "";
        }

        public bool GetNumberOfInputBuffers(int hidDeviceObject, ref int numberOfInputBuffers)
        {
            return HidApiDeclarations.HidD_GetNumInputBuffers(hidDeviceObject, ref numberOfInputBuffers);
        }

        public bool SetNumberOfInputBuffers(int hidDeviceObject, int numberBuffers)
        {
            return HidApiDeclarations.HidD_SetNumInputBuffers(hidDeviceObject, numberBuffers);
        }

        internal class OutputReportViaControlTransfer
        {
            public bool Write(byte[] outputReportBuffer, int writeHandle)
            {
                // sendet den Output report über den Control-Endpoint (HidD_SetOutputReport)
                return HidApiDeclarations.HidD_SetOutputReport(writeHandle, outputReportBuffer, outputReportBuffer.Length);
            }
        }
    }
}
