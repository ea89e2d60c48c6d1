/*
 * Drives a register interface over I2C through a Promira adapter's I2C application, implementing
 * IComm. Connect derives the first adapter's IP address from its unique ID, then opens the device,
 * loads the application, connects and opens a channel. It then sets I2C mode, bit rate, level
 * shifting and pullups, and creates a queue. Writes go straight to the channel. Reads write the
 * address without a stop, queue and submit a read, and pull the bytes out with DevCollect. All
 * handles are static and shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection.Emit;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Threading;

namespace CommInterface.TotalPhase
{
    public class TP_Promira_I2c : IComm
    {
        private const string APP_NAME = "com.totalphase.promact_is";
        public const int BUFFER_SIZE = 64;
        /// <summary>
        /// Filled by Connect and zeroed by DevClose; register calls need Connect to have run.
        /// </summary>
        private static int _channel = 0;
        private static byte _i2cAddr;
        private static int _pm = 0;
        private static int _conn = 0;
        private static int _queue = 0;

        public bool Connect(DeviceConfiguration devConfig)
        {
            const int APP_CONFIG_MODE = 17;
            int pm = 0, conn = 0, channel = 0;

            uint[] uniqueIds = new uint[2];


            // Find all the attached devices
            int prDeviceCount = PromiraApi.pm_find_devices(2, uniqueIds);
            if (prDeviceCount <= 0)
            {
                return false;
            }

            string ip = string.Empty;
            for(int n = 0; n < 4; n++)
            {
                ip += ((uniqueIds[0] >> (n * 8)) & 0xFF).ToString() + ".";
            }
            ip = ip.Trim('.');

            // DevClose runs even on failure, with whatever handles DevOpen obtained and zero for
            // the rest.
            if (!DevOpen(ip, ref pm, ref conn, ref channel))
            {
                DevClose(pm, conn, channel);
                return false;
            }
            _channel = channel;
            _i2cAddr = devConfig.I2CAddress;

            _pm = pm;
            _conn = conn;

            // Enable I2C mode
            Promact_isApi.ps_app_configure(channel, APP_CONFIG_MODE);

            // Level shifter configuration and enable 
            Promact_isApi.ps_i2c_bitrate(channel, devConfig.BitRate);
            Promact_isApi.ps_phy_level_shift(channel, devConfig.LevelShifter);
            Promact_isApi.ps_i2c_pullup(channel, (uint)PromiraI2cPullup.PS_I2C_PULLUP_BOTH);
            _queue = Promact_isApi.ps_queue_create(_conn, 1);

            return true;
        }

        /// <summary>
        /// Busy-waits while pumping the WPF dispatcher at Background priority, so the UI keeps
        /// handling events; it relies on Application.Current. The divisor is ticks per millisecond:
        /// a 10 MHz Stopwatch.Frequency gives 10,000, so 25,000,000 ticks count as 2,500 ms.
        /// </summary>
        public void Sleep_msec(int msec)
        {
            Stopwatch _timer = new Stopwatch();
            long milliseconds = 0;

            _timer.Start();
            do
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
                milliseconds = _timer.ElapsedTicks / (Stopwatch.Frequency / (1000L));
            } while (milliseconds < msec);
            _timer.Stop();
        }

        public void Disconnect()
        {
            Promact_isApi.ps_queue_destroy(_queue);
            DevClose(_pm, _conn, _channel);
        }

        /// <summary>
        /// Frees the bus, then writes the big-endian register address followed by the payload. It
        /// succeeds only on PS_OK with a nonzero written count.
        /// </summary>
        public bool WriteReg(uint regAddr, byte[] wrData)
        {
            UInt16 numWritten = 0;
            List<byte> data = new List<byte>();

            // Clear the bus.
           Promact_isApi.ps_i2c_free_bus(_channel);

            // Build the byte stream.
            data.Add((byte)(0xff & (regAddr >> 8)));
            data.Add((byte)(0xff & regAddr));
            Array.ForEach(wrData, element => data.Add(element));

            int ret = Promact_isApi.ps_i2c_write(_channel, _i2cAddr, PromiraI2cFlags.PS_I2C_NO_FLAGS, BUFFER_SIZE, (byte[])(data.ToArray()), ref numWritten);
            if (numWritten == 0 || ret != (int)PromiraStatus.PS_OK)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads a single response from a submitted queue. RESP_END counts as success and any other
        /// negative code as failure. An I2C read response is copied into buf, cut to its length,
        /// and rdBytes is set to the response's count; other response types succeed without
        /// copying.
        /// </summary>
        private bool DevCollect(int collect, byte[] buf, ref UInt16 rdBytes)
        {
            const int RESP_END = -80;
            const int RESP_I2C_READ = 101;
            UInt32 idx = 0;
            Int32 type;
            Int32 ret;
            int count = 0;
            int dataLen = 0;

            if (collect < 0)
            {
                buf = new byte[4];
                rdBytes = 0;
                return false;
            }

            ret = Promact_isApi.ps_collect_resp(collect, ref count, ref dataLen, -1);
            if (ret == RESP_END)
            {
                return true;
            }

            if (ret < 0)
            {
                buf = new byte[4];
                rdBytes = 0;
                return false;
            }

            // Assing the length
            if (ret == RESP_I2C_READ)
            {
                if ((buf.Length > idx) && (buf.Length > 0))
                {
                    byte[] _buf = new byte[count];
                    type = Promact_isApi.ps_collect_i2c_read(collect, (ushort)count, (_buf), ref rdBytes);
                    Array.Copy(_buf, 0, buf, 0, Math.Min(buf.Length, _buf.Length));
                }
                rdBytes = (UInt16)count;
            }
            return true;
        }

        /// <summary>
        /// Always requests six bytes, whatever numBytes is passed. PS_I2C_NO_STOP on the address
        /// write lets the queued read follow as a repeated start. The read's queueing status is
        /// checked only after collection.
        /// </summary>
        public bool ReadReg(uint regAddr, byte[] rdData, ushort numBytes)
        {
            UInt16 _num = 6; 
            numBytes = 6;

            List<byte> data = new List<byte>();
            // Build the byte stream.
            data.Add((byte)(0xff & (regAddr >> 8)));
            data.Add((byte)(0xff & regAddr));

            int ret = Promact_isApi.ps_i2c_write(_channel, _i2cAddr, PromiraI2cFlags.PS_I2C_NO_STOP, BUFFER_SIZE, data.ToArray(), ref _num);
            if (ret != (int)PromiraStatus.PS_OK) return false;

            byte count = 0;
            ret = Promact_isApi.ps_queue_i2c_read(_queue, _i2cAddr, PromiraI2cFlags.PS_I2C_NO_FLAGS, numBytes);
            int collect = Promact_isApi.ps_queue_submit(_queue, _channel, 0, ref count);

            if (!DevCollect(collect, rdData, ref _num)) return false;
            if (ret != (int)PromiraStatus.PS_OK) return false;
            return true;
        }

        /// <summary>
        /// Each step needs the handle from the one before it. The method stops at the first
        /// nonpositive handle or negative load result, leaving later out values unchanged.
        /// </summary>
        private bool DevOpen(string ip, ref int pm, ref int conn, ref int channel)
        {
            // Open the device with the given IP address.
            pm = PromiraApi.pm_open(ip);
            if (pm <= 0)
            {
                return false;
            }

            // Load the app API
            int ret = PromiraApi.pm_load(pm, APP_NAME);
            if (ret < 0)
            {
                return false;
            }

            // Get app connection
            conn = Promact_isApi.ps_app_connect(ip);
            if (conn <= 0)
            {
                return false;
            }

            // Get a channel number to work with
            channel = Promact_isApi.ps_channel_open(conn);
            if (channel <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Closes in reverse order of opening and zeroes the static handles. The queue is not
        /// touched here; Disconnect destroys it first.
        /// </summary>
        private void DevClose(int pm, int conn, int channel)
        {
            // Close the channel
            Promact_isApi.ps_channel_close(channel);

            // Close the app connection
            Promact_isApi.ps_app_disconnect(conn);

            // Close the Promira
            PromiraApi.pm_close(pm);

            _channel = 0;
            _conn = 0;
            _pm = 0;
        }
    }
}
