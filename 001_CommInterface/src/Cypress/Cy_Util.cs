/*
 * Finds out how the Cypress bridge is attached by querying WMI Plug and Play entities.
 * CheckVendorMode looks for the vendor-mode interface and GetComPort for the serial interface that
 * exposes a COM port. GetCyMode tries vendor mode first, falls back to the COM-port search, and
 * reports UNK when neither is present.
 */
using System;
using System.Management;
using System.Text.RegularExpressions;

namespace CommInterface.Cypress
{
   public class Cy_Util
   {

        public static int GetComPort()
        {
            int comPort = 0;            

            ManagementClass managClass = new ManagementClass("Win32_PnPEntity");
            ManagementObjectCollection collection = managClass.GetInstances();
            foreach (ManagementObject obj in collection)
            {
                object id = obj.GetPropertyValue("DeviceID");
                object description = obj.GetPropertyValue("Name");
                // Matches the serial-mode VID/PID interface whose Name shows a COM port; the first
                // such entity with a non-empty Caption decides the result.
                if ((id != null) && id.ToString().Contains(@"VID_04B4&PID_0002&MI_00") && (description.ToString().Contains("(COM")))
                {
                    string portExtract = obj.GetPropertyValue("Caption") as string ?? string.Empty;
                    if (portExtract != string.Empty)
                    {
                        // From a Caption such as "USB Serial (COM7)" the first match is "COM7" and
                        // its digits give 7; with no match the method returns 0.
                        string s = Regex.Match(portExtract, @"COM\d+").ToString();

                        if (s == null || s.Trim() == string.Empty)
                            return comPort;

                        comPort = int.Parse(Regex.Match(s, @"\d+").ToString());
                        return comPort;
                    }
                }
            }
            return comPort;
        }


        public static bool CheckVendorMode()
        {
            ManagementClass managClass = new ManagementClass("Win32_PnPEntity");
            ManagementObjectCollection collection = managClass.GetInstances();
            foreach (ManagementObject obj in collection)
            {
                object id = obj.GetPropertyValue("DeviceID");
                object description = obj.GetPropertyValue("Name");
                if ((id != null) && id.ToString().Contains(@"VID_04B4&PID_0004&MI_00") && (description.ToString().Contains("Vendor 1")))
                {
                    return true;
                }
            }

            return false;
        }


        public static CY_CHIP_MODE GetCyMode(ref int comPort)
        {
            bool retVal = CheckVendorMode();

            if(retVal)
            {                
                return CY_CHIP_MODE.VENDOR;
            }
            else
            {
                // comPort is written only on this path, so in vendor mode the caller's value stays
                // as it was passed in.
                comPort = GetComPort();

                if (comPort != 0)
                   return CY_CHIP_MODE.SERIAL;
            }


            return CY_CHIP_MODE.UNK;

        }

    }
}
