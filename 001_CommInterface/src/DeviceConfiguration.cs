namespace CommInterface
{
    /// <summary>
    /// Settings that IComm.Connect takes; each adapter reads only the members of its own bus.
    /// </summary>
    public class DeviceConfiguration
    {
        /// <summary>
        /// Serial port number of the bridge, as 7 for COM7; 0 means none was found.
        /// </summary>
        public ushort ComPort { get; set; }

        public byte I2CAddress { get; set; }

        /// <summary>
        /// I2C clock in kbit/s.
        /// </summary>
        public ushort BitRate { get; set; }

        public uint SPIBitRateKhz { get; set; }

        /// <summary>
        /// 16-bit opcodes sent high byte first at the start of each SPI frame.
        /// </summary>
        public ushort SPIWriteOpcode { get; set; }
        public ushort SPIReadOpcode { get; set; }
        public ushort SPIDumpOpcode { get; set; }

        /// <summary>
        /// Cast to the adapter's bit order enum; 0 is MSB first.
        /// </summary>
        public int SPIBitOrder { get; set; }

        public int SPISSPolarity { get; set; }

        /// <summary>
        /// Target I/O level in volts for the network adapter's level shifter.
        /// </summary>
        public float LevelShifter { get; set; }
    }
}
