/*
 * Drives a register interface over SPI through a Promira adapter's SPI application, implementing
 * IComm. Connect opens the device and a channel, sets SPI mode 2, bit order, slave-select polarity
 * and bit rate, creates a queue and enables the master outputs. Every transfer goes through that
 * queue: SPI_Write loads a select, write, deselect sequence, ps_queue_submit runs it, and
 * DevCollect drains the responses. Register frames carry a two-byte opcode from the configuration
 * and a big-endian address, and reads need a second dump transaction. The device handles are
 * static, but the configuration belongs to each instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommInterface.TotalPhase
{
    public class TP_Promira_Spi : IComm
    {
        private const string APP_NAME = "com.totalphase.promact_is";
        public const int BUFFER_SIZE = 64;
        public const int SPI_BITRATE = 20000;
        /// <summary>
        /// Bit 0 picks the first slave-select line. It is used both to enable the line in Connect
        /// and to assert it in every transaction.
        /// </summary>
        public const int SS_MASK = 0x01;
        private static int _channel = 0;
        private static int _pm = 0;
        private static int _conn = 0;
        private static int _queue = 0;

        /// <summary>
        /// Per instance, unlike the handles. WriteReg and ReadReg read opcodes from it, so Connect
        /// must run on the same instance first.
        /// </summary>
        private DeviceConfiguration _devConfig = null;

        public bool Connect(DeviceConfiguration devConfig)
        {
            const int APP_CONFIG_MODE = 17;
            int pm = 0, conn = 0, channel = 0;
            _devConfig = devConfig;

            uint[] uniqueIds = new uint[2];

            // Find all the attached devices
            int prDeviceCount = PromiraApi.pm_find_devices(2, uniqueIds);
            if (prDeviceCount <= 0)
            {
                return false;
            }

            string ip = string.Empty;
            for (int n = 0; n < 4; n++)
            {
                ip += ((uniqueIds[0] >> (n * 8)) & 0xFF).ToString() + ".";
            }
            ip = ip.Trim('.');

            // On failure DevClose still runs, with the handles DevOpen obtained and zeros for the
            // rest.
            if (!DevOpen(ip, ref pm, ref conn, ref channel))
            {
                DevClose(pm, conn, channel);
                return false;
            }
            _channel = channel;
            _pm = pm;
            _conn = conn;

            // Enable SPI mode
            Promact_isApi.ps_app_configure(_channel, APP_CONFIG_MODE);

            // Configure the SPI
            Promact_isApi.ps_spi_configure(_channel, PromiraSpiMode.PS_SPI_MODE_2, (PromiraSpiBitorder)devConfig.SPIBitOrder, (byte)devConfig.SPISSPolarity);

            // Enable the SS line
            Promact_isApi.ps_spi_enable_ss(_channel, SS_MASK);

            // Set the bitrate
            int bitrate = Promact_isApi.ps_spi_bitrate(_channel, devConfig.SPIBitRateKhz);
            // The adapter returns the rate it actually set. If that differs from the request, the
            // user is told and the connection is closed before any queue exists.
            if (bitrate != (long)devConfig.SPIBitRateKhz)
            {
                System.Windows.MessageBox.Show(string.Format("The selected bitrate {0} is not supported by this device. Please select a different bitrate.", devConfig.SPIBitRateKhz));
                DevClose(_pm, _conn, _channel);
                return false;
            }

            // Configure the HVIO for level shifting and power application
            Promact_isApi.ps_phy_level_shift(channel, devConfig.LevelShifter);
            // Passing 0 leaves the target unpowered by the adapter, unlike the Aardvark classes,
            // which switch target power on.
            Promact_isApi.ps_phy_target_power(channel, 0);

            // The queue must exist before SpiMasterOE, which submits through it. Type 2 is passed
            // here; the I2C class passes 1.
            _queue = Promact_isApi.ps_queue_create(_conn, 2);
            SpiMasterOE(_channel, _queue, 1);
            
            return true;
        }

        public void Disconnect()
        {
            Promact_isApi.ps_queue_destroy(_queue);
            DevClose(_pm, _conn, _channel);
        }

        /// <summary>
        /// Only loads the queue: it clears it, asserts slave select, queues the write as 8-bit
        /// words and deselects. Nothing goes on the bus until the caller submits and collects. The
        /// length is cast to byte, so frames must stay under 256 bytes, and the result reflects
        /// only the write's queueing status.
        /// </summary>
        private bool SPI_Write(byte[] data)
        {
            // Clear the Promira queue
            Promact_isApi.ps_queue_clear(_queue);

            // Send the header to select the device
            Promact_isApi.ps_queue_spi_ss(_queue, SS_MASK);

            // Write the the SPI bus
            int ret = Promact_isApi.ps_queue_spi_write(_queue, PromiraSpiIOMode.PS_SPI_IO_STANDARD, 8, (byte)(data.Length), data);

            // Send the footer to de-select the device
            Promact_isApi.ps_queue_spi_ss(_queue, 0);

            if (ret != (int)PromiraStatus.PS_OK)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Frames the write opcode, the register address and the payload. With opcode 0x1234,
        /// register 0x0056 and data {0xAB}, the bytes are 12 34 00 56 AB.
        /// </summary>
        public bool WriteReg(uint regAddr, byte[] wrData)
        {
            byte count = 0;
            byte[] data_in = new byte[BUFFER_SIZE];
            List<byte> data = new List<byte>();

            // Build the byte stream.
            data.Add((byte)((_devConfig.SPIWriteOpcode >> 8) & 0xFF));
            data.Add((byte)(_devConfig.SPIWriteOpcode & 0xFF));
            data.Add((byte)(0xff & (regAddr >> 8)));
            data.Add((byte)(0xff & regAddr));
            data.AddRange(wrData);


            // Write the data 
            bool ret = SPI_Write(data.ToArray());
            // Start processing the queue
            int collect = Promact_isApi.ps_queue_submit(_queue,
                                        _channel,
                                        0,
                                        ref count);
            // The write fails if it was not queued or its responses report an error.
            UInt16 numRead = 0;
            if (!DevCollect(collect, data_in, ref numRead))
                return false;
            return ret;
        }

        /// <summary>
        /// Runs two queued transactions: the read opcode with the address, then the dump opcode
        /// with four filler bytes. Four bytes are always copied out, so rdData must hold at least
        /// four, and numBytes is overwritten by the collected counts.
        /// </summary>
        public bool ReadReg(uint regAddr, byte[] rdData, ushort numBytes)
        {
            byte count = 0;
            List<byte> data = new List<byte>();
            byte[] data_in = new byte[BUFFER_SIZE];
            byte[] buffer = new byte[4];

            // Build the byte stream.
            data.Add((byte)((_devConfig.SPIReadOpcode >> 8) & 0xFF));
            data.Add((byte)(_devConfig.SPIReadOpcode & 0xFF));
            data.Add((byte)((regAddr >> 8) & 0xFF));
            data.Add((byte)(regAddr & 0xFF));

            if (!SPI_Write(data.ToArray()))
            {
                rdData = new byte[4];
                numBytes = 0;
                return false;
            }


            // Sent the previous command to the Promira
            int ret = Promact_isApi.ps_queue_submit(_queue,
                                            _channel,
                                            0,
                                            ref count);
            if (!DevCollect(ret, data_in, ref numBytes))
            {
                rdData = new byte[4];
                numBytes = 0;
                return false;
            }

            // The read command's responses are collected above, and the next SPI_Write clears the
            // queue before the dump.
            data.Clear();

            // Build the byte stream.
            data.Add((byte)((_devConfig.SPIDumpOpcode >> 8) & 0xFF));
            data.Add((byte)(_devConfig.SPIDumpOpcode & 0xFF));
            // Four zero filler bytes give the target clock cycles to shift the register value out.
            data.AddRange(buffer);

            if (!SPI_Write(data.ToArray()))
            {
                rdData = new byte[4];
                numBytes = 0;
                return false;
            }
            // Start processing the queue
            ret = Promact_isApi.ps_queue_submit(_queue, _channel, 0, ref count);

            if (!DevCollect(ret, data_in, ref numBytes))
            {
                rdData = new byte[4];
                numBytes = 0;
                return false;
            }

            // SPI is full duplex, so the first two received bytes came back during the dump
            // opcode. The value shifted in during the filler bytes starts at index 2.
            Array.Copy(data_in, 2, rdData, 0, 4);
            return true;
        }

        /// <summary>
        /// Each step needs the previous step's handle. It stops at the first nonpositive handle or
        /// negative load result, leaving later out values unchanged.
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
        /// Closes in reverse order of opening and zeroes the static handles; Disconnect destroys
        /// the queue before calling this.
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

        /// <summary>
        /// Runs a queue holding only the output-enable command, with 1 to enable and 0 to disable.
        /// The collect result is ignored, and the empty buffer means no read data is kept.
        /// </summary>
        private void SpiMasterOE(int channel, int queue, byte enable)
        {
            int ret = (int)PromiraStatus.PS_OK;

            UInt16 numRead = 0;
            byte count = 0;
            byte[] dataIn = new byte[0];

            Promact_isApi.ps_queue_clear(queue);

            // Enable/disable the MOSI, SCLK and SS pins (defaults are disabled).
            Promact_isApi.ps_queue_spi_oe(queue, enable);

            // Submit the queued bytes
            ret = Promact_isApi.ps_queue_submit(queue, channel, 0, ref count);

            // Process the received SPI queued bytes
            DevCollect(ret, dataIn, ref numRead);
        }

        /// <summary>
        /// Unlike the I2C version, loops over every response until RESP_END, so each later SPI read
        /// response overwrites buf and rdBytes. A negative value from ps_queue_submit, or any
        /// negative response code other than RESP_END, fails the collection.
        /// </summary>
        private bool DevCollect(int collect, byte[] buf, ref UInt16 rdBytes)
        {
            const int RESP_END = -80;
            const int RESP_SPI_READ = 205;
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

            while (true)
            {
                // Collect the queued responses...
                ret = Promact_isApi.ps_collect_resp(collect, ref count, ref dataLen, -1);

                if (ret == RESP_END)
                {
                    break;
                }

                if (ret < 0)
                {
                    buf = new byte[4];
                    rdBytes = 0;
                    return false;
                }

                // Assing the length
                if (ret == RESP_SPI_READ)
                {
                    // With idx fixed at 0 this only checks that buf is non-empty. An empty buffer
                    // skips the copy but still records the count.
                    if ((buf.Length > idx) && (buf.Length > 0))
                    {
                        byte[] _buf = new byte[count];
                        byte _b = 0;

                        type = Promact_isApi.ps_collect_spi_read(collect, ref _b, (uint)(count - idx), _buf);
                        // The whole response is copied from index 0, so buf must be at least count
                        // bytes long.
                        Array.Copy(_buf, 0, buf, 0, _buf.Length);
                    }
                    rdBytes = (UInt16)count;
                }
            }
            return true;
        }
    }
}
