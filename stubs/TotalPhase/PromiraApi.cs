// Stand-in for the network adapter vendor's .NET bindings (PromiraApi and Promact_isApi), for
// machines without the adapter: it plays one adapter, found as 127.0.0.1, with one StandInTarget on
// its I2C and SPI buses, and opens no network connection. Only the members that TP_Promira_I2c and
// TP_Promira_Spi call are here.
using System;
using System.Collections.Generic;

namespace CommInterface.TotalPhase
{
    public enum PromiraStatus
    {
        PS_OK = 0,
    }

    public enum PromiraI2cFlags
    {
        PS_I2C_NO_FLAGS = 0x00,
        PS_I2C_NO_STOP = 0x04,
    }

    public enum PromiraI2cPullup
    {
        PS_I2C_PULLUP_BOTH = 0x03,
    }

    public enum PromiraSpiMode
    {
        PS_SPI_MODE_2 = 2,
    }

    /// <summary>
    /// Only cast to, from DeviceConfiguration.SPIBitOrder.
    /// </summary>
    public enum PromiraSpiBitorder
    {
    }

    public enum PromiraSpiIOMode
    {
        PS_SPI_IO_STANDARD = 0,
    }

    public static class PromiraApi
    {
        internal const string IP = "127.0.0.1";
        /// <summary>
        /// 127.0.0.1 with the first octet in the low byte.
        /// </summary>
        private const uint UNIQUE_ID = 0x0100007F;
        private const int HANDLE = 1;
        private static bool _open;
        internal static bool Loaded;

        public static int pm_find_devices(int numDevices, uint[] uniqueIds)
        {
            if (numDevices > 0)
                uniqueIds[0] = UNIQUE_ID;
            return 1;
        }

        public static int pm_open(string ip)
        {
            if (ip != IP)
                return Promact_isApi.INVALID_HANDLE;
            _open = true;
            return HANDLE;
        }

        public static int pm_load(int pm, string appName)
        {
            if (!_open || pm != HANDLE)
                return Promact_isApi.INVALID_HANDLE;
            Loaded = true;
            return (int)PromiraStatus.PS_OK;
        }

        public static int pm_close(int pm)
        {
            if (!_open || pm != HANDLE)
                return Promact_isApi.INVALID_HANDLE;
            _open = Loaded = false;
            return (int)PromiraStatus.PS_OK;
        }
    }

    public static class Promact_isApi
    {
        internal const int INVALID_HANDLE = -1;
        private const int RESP_END = -80;
        private const int RESP_I2C_READ = 101;
        private const int RESP_SPI_READ = 205;
        private const int HANDLE = 1;

        private static bool _conn, _channel, _queue;
        private static readonly StandInTarget _target = new StandInTarget();

        private class Queued
        {
            public int Type;
            public Func<byte[]> Run;
        }

        private static readonly List<Queued> _queued = new List<Queued>();
        private static readonly List<KeyValuePair<int, byte[]>> _responses = new List<KeyValuePair<int, byte[]>>();
        private static int _collect, _next;

        private static bool IsConn(int conn) { return _conn && conn == HANDLE; }
        private static bool IsChannel(int channel) { return _channel && channel == HANDLE; }
        private static bool IsQueue(int queue) { return _queue && queue == HANDLE; }

        private static int Status(bool valid)
        {
            return valid ? (int)PromiraStatus.PS_OK : INVALID_HANDLE;
        }

        private static int Enqueue(int queue, int type, Func<byte[]> run)
        {
            if (!IsQueue(queue))
                return INVALID_HANDLE;
            _queued.Add(new Queued { Type = type, Run = run });
            return (int)PromiraStatus.PS_OK;
        }

        public static int ps_app_connect(string ip)
        {
            if (ip != PromiraApi.IP || !PromiraApi.Loaded)
                return INVALID_HANDLE;
            _conn = true;
            return HANDLE;
        }

        public static int ps_app_disconnect(int conn)
        {
            if (!IsConn(conn))
                return INVALID_HANDLE;
            _conn = _channel = _queue = false;
            return (int)PromiraStatus.PS_OK;
        }

        public static int ps_channel_open(int conn)
        {
            if (!IsConn(conn))
                return INVALID_HANDLE;
            _channel = true;
            return HANDLE;
        }

        public static int ps_channel_close(int channel)
        {
            if (!IsChannel(channel))
                return INVALID_HANDLE;
            _channel = false;
            return (int)PromiraStatus.PS_OK;
        }

        public static int ps_app_configure(int channel, int mode) { return Status(IsChannel(channel)); }

        /// <summary>
        /// The level is ignored here; the real adapter sets its I/O voltage to it.
        /// </summary>
        public static int ps_phy_level_shift(int channel, float level) { return Status(IsChannel(channel)); }

        public static int ps_phy_target_power(int channel, byte power) { return Status(IsChannel(channel)); }

        /// <summary>
        /// Returns the rate set, in kHz.
        /// </summary>
        public static int ps_i2c_bitrate(int channel, ushort bitrateKhz)
        {
            return IsChannel(channel) ? bitrateKhz : INVALID_HANDLE;
        }

        public static int ps_i2c_pullup(int channel, uint pullupMask) { return Status(IsChannel(channel)); }

        public static int ps_i2c_free_bus(int channel) { return Status(IsChannel(channel)); }

        /// <summary>
        /// Writes at most numBytes of data and sets numWritten to the count written.
        /// </summary>
        public static int ps_i2c_write(int channel, ushort slaveAddr, PromiraI2cFlags flags, ushort numBytes, byte[] data, ref ushort numWritten)
        {
            // slaveAddr and flags are ignored, so any address reaches the one target and
            // PS_I2C_NO_STOP makes no difference. On a real bus, a write to an address with no
            // device fails.
            numWritten = 0;
            if (!IsChannel(channel))
                return INVALID_HANDLE;
            numWritten = (ushort)_target.I2cWrite(data, numBytes);
            return (int)PromiraStatus.PS_OK;
        }

        /// <summary>
        /// Returns the rate set, in kHz.
        /// </summary>
        public static int ps_spi_bitrate(int channel, uint bitrateKhz)
        {
            return IsChannel(channel) ? (int)bitrateKhz : INVALID_HANDLE;
        }

        public static int ps_spi_configure(int channel, PromiraSpiMode mode, PromiraSpiBitorder bitorder, byte ssPolarity)
        {
            return Status(IsChannel(channel));
        }

        public static int ps_spi_enable_ss(int channel, byte ssEnable) { return Status(IsChannel(channel)); }

        public static int ps_queue_create(int conn, int queueType)
        {
            if (!IsConn(conn))
                return INVALID_HANDLE;
            _queue = true;
            _queued.Clear();
            return HANDLE;
        }

        public static int ps_queue_destroy(int queue)
        {
            if (!IsQueue(queue))
                return INVALID_HANDLE;
            _queue = false;
            return (int)PromiraStatus.PS_OK;
        }

        public static int ps_queue_clear(int queue)
        {
            if (!IsQueue(queue))
                return INVALID_HANDLE;
            _queued.Clear();
            return (int)PromiraStatus.PS_OK;
        }

        /// <summary>
        /// Queues a read from the register address last written; it answers RESP_I2C_READ.
        /// </summary>
        public static int ps_queue_i2c_read(int queue, ushort slaveAddr, PromiraI2cFlags flags, ushort numBytes)
        {
            return Enqueue(queue, RESP_I2C_READ, () =>
            {
                byte[] data = new byte[numBytes];
                _target.I2cRead(data, numBytes);
                return data;
            });
        }

        /// <summary>
        /// Slave select and output enable change nothing on the stand-in target and give no response.
        /// </summary>
        public static int ps_queue_spi_ss(int queue, byte ssMask) { return Status(IsQueue(queue)); }

        public static int ps_queue_spi_oe(int queue, byte enable) { return Status(IsQueue(queue)); }

        /// <summary>
        /// Queues one frame; it answers RESP_SPI_READ with the bytes clocked back.
        /// </summary>
        public static int ps_queue_spi_write(int queue, PromiraSpiIOMode mode, byte wordSize, int numWords, byte[] data)
        {
            byte[] frame = (byte[])data.Clone();
            return Enqueue(queue, RESP_SPI_READ, () => _target.SpiFrame(frame, numWords));
        }

        /// <summary>
        /// Runs the queued commands on the channel and returns the handle their responses are
        /// collected from. The queue keeps its commands until it is cleared.
        /// </summary>
        public static int ps_queue_submit(int queue, int channel, byte ctrlId, ref byte count)
        {
            if (!IsQueue(queue) || !IsChannel(channel))
                return INVALID_HANDLE;
            _responses.Clear();
            foreach (Queued q in _queued)
                _responses.Add(new KeyValuePair<int, byte[]>(q.Type, q.Run()));
            count = (byte)_queued.Count;
            _next = 0;
            return ++_collect;
        }

        /// <summary>
        /// Moves to the next response of the collect handle and returns its type, with its byte
        /// count in length; RESP_END after the last.
        /// </summary>
        public static int ps_collect_resp(int collect, ref int length, ref int result, int timeout)
        {
            // timeout is ignored because submit has already run every command, so each response is
            // ready at once. The real adapter waits up to timeout for one.
            if (collect != _collect)
                return INVALID_HANDLE;
            if (_next >= _responses.Count)
                return RESP_END;
            KeyValuePair<int, byte[]> response = _responses[_next++];
            length = response.Value.Length;
            result = (int)PromiraStatus.PS_OK;
            return response.Key;
        }

        private static int CollectData(int collect, int expectedType, uint numBytes, byte[] data)
        {
            if (collect != _collect || _next == 0 || _responses[_next - 1].Key != expectedType)
                return INVALID_HANDLE;
            byte[] resp = _responses[_next - 1].Value;
            int n = (int)Math.Min(numBytes, Math.Min((uint)resp.Length, (uint)data.Length));
            Array.Copy(resp, data, n);
            return n;
        }

        public static int ps_collect_i2c_read(int collect, ushort numBytes, byte[] data, ref ushort numRead)
        {
            int n = CollectData(collect, RESP_I2C_READ, numBytes, data);
            numRead = (ushort)Math.Max(n, 0);
            return n;
        }

        public static int ps_collect_spi_read(int collect, ref byte wordSize, uint numBytes, byte[] data)
        {
            // Always 8 here, whatever word size the frame was queued with.
            wordSize = 8;
            return CollectData(collect, RESP_SPI_READ, numBytes, data);
        }
    }
}
