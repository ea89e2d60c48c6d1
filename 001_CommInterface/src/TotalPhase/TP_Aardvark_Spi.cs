/*
 * Drives a register interface over SPI through an Aardvark adapter, implementing IComm. Connect
 * opens the first adapter found, requires the exact SPI bit rate, powers the target and sets clock
 * polarity, phase and bit order. WriteReg and ReadReg then send frames that start with a two-byte
 * opcode from the stored configuration, followed by a big-endian 16-bit register address. The
 * handle and configuration are static, so all instances share one adapter, and Connect must run
 * before any register call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommInterface.TotalPhase
{
    public class TP_Aardvark_Spi : IComm
    {
        static int AA_HANDLE;
        private const int BUFFER_SIZE = 64;

        /// <summary>
        /// Stored by Connect even when no adapter is found. WriteReg and ReadReg take their write,
        /// read and dump opcodes from it.
        /// </summary>
        private static DeviceConfiguration _devConfig;

        public bool Connect(DeviceConfiguration devConfig)
        {
            ushort[] devs = new ushort[16];
            uint[] uids = new uint[16];

            int numDev = 16;

            int numfound = AardvarkApi.aa_find_devices_ext(numDev, devs, numDev, uids);
            _devConfig = devConfig;

            if (numfound <= 0)
            {
                return false;
            }

            AA_HANDLE = AardvarkApi.aa_open(devs[0]);

            // Ensure that the I2C subsystem is enabled
            AardvarkApi.aa_configure(AA_HANDLE, AardvarkConfig.AA_CONFIG_SPI_I2C);
            int bitrate = AardvarkApi.aa_spi_bitrate(AA_HANDLE, (int)devConfig.SPIBitRateKhz);
            // aa_spi_bitrate returns the rate actually set. A rate the adapter cannot hit exactly
            // closes the handle and fails the connect.
            if (bitrate != (long)devConfig.SPIBitRateKhz)
            {
                System.Windows.MessageBox.Show(string.Format("The selected bitrate {0} is not supported by this device. Please select a different bitrate.", devConfig.SPIBitRateKhz));
                Disconnect();
                return false;
            }

            // Turn on power for the TES.
            AardvarkApi.aa_target_power(AA_HANDLE, (ushort)AardvarkTargetPowerFlags.AA_TARGET_POWER_BOTH);

            System.Threading.Thread.Sleep(1000);

            AardvarkApi.aa_i2c_pullup(AA_HANDLE, (ushort)AardvarkI2cPullup.AA_I2C_PULLUP_BOTH);
            // Polarity and phase are fixed here; only the bit order comes from the configuration,
            // cast straight to the adapter's enum.
            AardvarkApi.aa_spi_configure(AA_HANDLE, AardvarkSpiPolarity.AA_SPI_POL_RISING_FALLING, AardvarkSpiPhase.AA_SPI_PHASE_SAMPLE_SETUP, (AardvarkSpiBitorder)devConfig.SPIBitOrder);
            System.Windows.MessageBox.Show("Please press the reset button on the EVK then press OK.");

            return true;
        }

        public void Disconnect()
        {
            AardvarkApi.aa_target_power(AA_HANDLE, (ushort)AardvarkTargetPowerFlags.AA_TARGET_POWER_NONE);
            AardvarkApi.aa_close(AA_HANDLE);
            AA_HANDLE = 0;
        }

        /// <summary>
        /// Sends one frame: the write opcode, the register address and the payload. With opcode
        /// 0x1234, register 0x0056 and data {0xAB}, the bytes are 12 34 00 56 AB. The write
        /// succeeds when aa_spi_write reports a positive count.
        /// </summary>
        public bool WriteReg(uint regAddr, byte[] wrData)
        {
            byte[] data_in = new byte[BUFFER_SIZE];
            List<byte> data = new List<byte>();
            // Build the byte stream.
            data.Add((byte)((_devConfig.SPIWriteOpcode >> 8) & 0xFF));
            data.Add((byte)(_devConfig.SPIWriteOpcode & 0xFF));
            data.Add((byte)(0xff & (regAddr >> 8)));
            data.Add((byte)(0xff & regAddr));
            data.AddRange(wrData);

            // Write out the data.
            int count = AardvarkApi.aa_spi_write(AA_HANDLE, (ushort)data.Count, data.ToArray(), (ushort)data.Count, data_in);
            if (count <= 0)
                return false;
            return true;
        }

        /// <summary>
        /// Uses two SPI transactions: the read opcode with the address, then the dump opcode with
        /// four zero filler bytes. Four bytes are always returned whatever numBytes says, so rdData
        /// must hold at least four.
        /// </summary>
        public bool ReadReg(uint regAddr, byte[] rdData, ushort numBytes)
        {
            int count;

            List<byte> data_out = new List<byte>();
            byte[] data_in = new byte[BUFFER_SIZE];
            byte[] buffer = new byte[4];
            // Build the byte stream.
            data_out.Add((byte)((_devConfig.SPIReadOpcode >> 8) & 0xFF));
            data_out.Add((byte)(_devConfig.SPIReadOpcode & 0xFF));
            data_out.Add((byte)((regAddr >> 8) & 0xFF));
            data_out.Add((byte)(regAddr & 0xFF));

            count = AardvarkApi.aa_spi_write(AA_HANDLE, (ushort)data_out.ToArray().Length, data_out.ToArray(), (ushort)data_out.Count, data_in);
            if (count <= 0)
            {
                rdData = new byte[4];
                numBytes = 0;
                return false;
            }

            Array.Clear(data_in, 0, BUFFER_SIZE);
            data_out.Clear();

            // Build the byte stream.
            data_out.Add((byte)((_devConfig.SPIDumpOpcode >> 8) & 0xFF));
            data_out.Add((byte)(_devConfig.SPIDumpOpcode & 0xFF));
            data_out.AddRange(buffer);
            count = AardvarkApi.aa_spi_write(AA_HANDLE, (ushort)data_out.ToArray().Length, data_out.ToArray(), (ushort)data_out.Count, data_in);
            if (count <= 0)
            {
                rdData = new byte[4];
                numBytes = 0;
                return false;
            }

            // SPI is full duplex, so indices 0 and 1 hold what came back while the dump opcode was
            // clocked out. The value shifted in during the four filler bytes starts at index 2.
            Array.Copy(data_in, 2, rdData, 0, 4);
            return true;
        }
    }
}
