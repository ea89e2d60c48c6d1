// Stand-in for the USB adapter vendor's .NET binding (AardvarkApi), for machines without the
// adapter: it plays one adapter on port 0 with one StandInTarget on its I2C and SPI buses. Only the
// members that TP_Aardvark_I2c and TP_Aardvark_Spi call are here.
using System;

namespace CommInterface.TotalPhase
{
    public enum AardvarkTargetPowerFlags
    {
        AA_TARGET_POWER_NONE = 0x00,
        AA_TARGET_POWER_BOTH = 0x03,
    }

    public enum AardvarkI2cPullup
    {
        AA_I2C_PULLUP_BOTH = 0x03,
    }

    public static class AardvarkApi
    {
        private const int HANDLE = 1;
        private static bool _open;
        private static readonly StandInTarget _target = new StandInTarget();

        private static bool Refused(int aardvark)
        {
            return !_open || aardvark != HANDLE;
        }

        private const int INVALID_HANDLE = (int)AardvarkStatus.AA_INVALID_HANDLE;

        public static int aa_find_devices_ext(int numDevices, ushort[] devices, int numIds, uint[] uniqueIds)
        {
            if (numDevices > 0)
                devices[0] = 0;
            if (numIds > 0)
                uniqueIds[0] = 1;
            return 1;
        }

        public static int aa_open(ushort portNumber)
        {
            if (portNumber != 0)
                return (int)AardvarkStatus.AA_UNABLE_TO_OPEN;
            _open = true;
            return HANDLE;
        }

        public static int aa_close(int aardvark)
        {
            if (Refused(aardvark))
                return INVALID_HANDLE;
            _open = false;
            return 1;
        }

        public static int aa_configure(int aardvark, AardvarkConfig config)
        {
            return Refused(aardvark) ? INVALID_HANDLE : (int)config;
        }

        public static int aa_target_power(int aardvark, ushort powerMask)
        {
            return Refused(aardvark) ? INVALID_HANDLE : powerMask;
        }

        public static int aa_i2c_pullup(int aardvark, ushort pullupMask)
        {
            return Refused(aardvark) ? INVALID_HANDLE : pullupMask;
        }

        /// <summary>
        /// Returns the rate set, in kHz.
        /// </summary>
        public static int aa_i2c_bitrate(int aardvark, int bitrateKhz)
        {
            return Refused(aardvark) ? INVALID_HANDLE : bitrateKhz;
        }

        public static int aa_i2c_free_bus(int aardvark)
        {
            return Refused(aardvark) ? INVALID_HANDLE : (int)AardvarkStatus.AA_OK;
        }

        /// <summary>
        /// Returns the number of bytes written.
        /// </summary>
        public static int aa_i2c_write(int aardvark, ushort slaveAddr, AardvarkI2cFlags flags, ushort numBytes, byte[] dataOut)
        {
            return Refused(aardvark) ? INVALID_HANDLE : _target.I2cWrite(dataOut, numBytes);
        }

        public static int aa_i2c_write_read(int aardvark, ushort slaveAddr, AardvarkI2cFlags flags, ushort outNumBytes, byte[] outData,
            ref ushort numWritten, ushort inNumBytes, byte[] inData, ref ushort numRead)
        {
            if (Refused(aardvark))
                return INVALID_HANDLE;
            numWritten = (ushort)_target.I2cWrite(outData, outNumBytes);
            numRead = (ushort)Math.Min(inNumBytes, inData.Length);
            _target.I2cRead(inData, numRead);
            return (int)AardvarkStatus.AA_OK;
        }

        /// <summary>
        /// Returns the rate set, in kHz.
        /// </summary>
        public static int aa_spi_bitrate(int aardvark, int bitrateKhz)
        {
            return Refused(aardvark) ? INVALID_HANDLE : bitrateKhz;
        }

        public static int aa_spi_configure(int aardvark, AardvarkSpiPolarity polarity, AardvarkSpiPhase phase, AardvarkSpiBitorder bitorder)
        {
            return Refused(aardvark) ? INVALID_HANDLE : (int)AardvarkStatus.AA_OK;
        }

        /// <summary>
        /// Sends one frame and keeps what comes back in dataIn; returns the number of bytes moved.
        /// </summary>
        public static int aa_spi_write(int aardvark, ushort outNumBytes, byte[] dataOut, ushort inNumBytes, byte[] dataIn)
        {
            if (Refused(aardvark))
                return INVALID_HANDLE;
            byte[] reply = _target.SpiFrame(dataOut, outNumBytes);
            Array.Copy(reply, dataIn, Math.Min(reply.Length, Math.Min(inNumBytes, dataIn.Length)));
            return reply.Length;
        }
    }
}
