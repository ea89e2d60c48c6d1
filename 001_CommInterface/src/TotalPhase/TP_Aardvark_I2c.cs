using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;

namespace CommInterface.TotalPhase
{
    /// <summary>
    /// Aardvark transport for I2C register access. The handle and slave address are static, so
    /// every instance shares the adapter opened last.
    /// </summary>
    public class TP_Aardvark_I2c : IComm
    {
        private static int AA_HANDLE = 0;
        private static byte I2C_ADDR = 0x2c;
        private const int BUFFER_SIZE = 64;
        public const int BUS_TIMEOUT = 150;

        public bool Connect(DeviceConfiguration devConfig)
        {
            ushort[] devs = new ushort[16];
            uint[] uids = new uint[16];

            int numDev = 16;

            int numfound = AardvarkApi.aa_find_devices_ext(numDev, devs, numDev, uids);
            if (numfound <= 0)
            {
                return false;
            }

            // Only the first adapter in the list is opened; any others found are ignored.
            AA_HANDLE = AardvarkApi.aa_open(devs[0]);

            I2C_ADDR = devConfig.I2CAddress;

            // Ensure that the I2C subsystem is enabled
            AardvarkApi.aa_configure(AA_HANDLE, AardvarkConfig.AA_CONFIG_SPI_I2C);

            // Enable the I2C bus pullup resistors (2.2k resistors).
            // This command is only effective on v2.0 hardware or greater.
            // The pullup resistors on the v1.02 hardware are enabled by default.
            int bitrate = AardvarkApi.aa_i2c_bitrate(AA_HANDLE, devConfig.BitRate);
            // The adapter returns the rate it actually set, so a rate it cannot hit exactly fails
            // the connect, and the handle is closed.
            if (bitrate != devConfig.BitRate)
            {
                Disconnect();
                return false;
            }

            // Turn on power for the TES.
            AardvarkApi.aa_target_power(AA_HANDLE, (ushort)AardvarkTargetPowerFlags.AA_TARGET_POWER_BOTH);

            // Sleep 1 sec for the target to startup.
            System.Threading.Thread.Sleep(1000);

            AardvarkApi.aa_i2c_pullup(AA_HANDLE, (ushort)AardvarkI2cPullup.AA_I2C_PULLUP_BOTH);

            AardvarkApi.aa_i2c_free_bus(AA_HANDLE);

            // Ensure the TES is out of reset.
            System.Windows.MessageBox.Show("Please press the reset button on the EVK then press OK.");
            return true;
        }

        public void Disconnect()
        {
            AardvarkApi.aa_target_power(AA_HANDLE, (ushort)AardvarkTargetPowerFlags.AA_TARGET_POWER_NONE);
            AardvarkApi.aa_close(AA_HANDLE);
            AA_HANDLE = 0;
        }

        public bool WriteReg(uint regAddr, byte[] wrData)
        {
            // The register address goes out high byte first and only its low 16 bits are used. For
            // example, 0x1234 is sent as 0x12, 0x34, followed by the payload.
            List<byte> data = new List<byte>();
            // Build the byte stream.
            data.Add((byte)(0xff & (regAddr >> 8)));
            data.Add((byte)(0xff & regAddr));
            Array.ForEach(wrData, element => data.Add(element));

            // Write out the data.
            int count = AardvarkApi.aa_i2c_write(AA_HANDLE, I2C_ADDR, AardvarkI2cFlags.AA_I2C_NO_FLAGS, (ushort)data.ToArray().Length, data.ToArray());
            // Zero or a negative result means nothing was written or the adapter returned an error
            // code, and is reported as failure.
            if (count <= 0)
                return false;
            return true;
        }

        public bool ReadReg(uint regAddr, byte[] rdData, ushort numBytes)
        {
            ushort numRead = 0;
            ushort numWritten = 0;

            byte[] readData = new byte[BUFFER_SIZE];
            List<byte> data = new List<byte>();
            // Build the byte stream.
            data.Add((byte)(0xff & (regAddr >> 8)));
            data.Add((byte)(0xff & regAddr));

            int count = AardvarkApi.aa_i2c_write_read(AA_HANDLE, I2C_ADDR, AardvarkI2cFlags.AA_I2C_NO_FLAGS, 4, data.ToArray(), ref numWritten, BUFFER_SIZE, readData, ref numRead);
            if (count < 0 || numRead < numBytes)
                return false;
            // Four bytes are always copied whatever numBytes says, so rdData must hold at least
            // four.
            Array.Copy(readData, 0, rdData, 0, 4);
            return true;
        }
    }
}
