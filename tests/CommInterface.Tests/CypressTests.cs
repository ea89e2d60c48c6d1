using CommInterface.Cypress;
using Xunit;

namespace CommInterface.Tests
{
    // Runs against the bridge's native stand-in (stubs/cyusbserial.c). The bridge classes share one
    // static handle, so these tests stay in one class and run one at a time.
    public class CypressTests
    {
        private static readonly byte[] Value = { 0xCA, 0xFE, 0x00, 0x42 };

        [Fact]
        public void I2cWrittenRegisterReadsBackAt400kHz()
        {
            IComm comm = new CY_I2c();
            Assert.True(comm.Connect(new DeviceConfiguration { ComPort = 3, I2CAddress = 0x2C, BitRate = 400 }));

            byte[] read = new byte[4];
            Assert.True(comm.WriteReg(0x24, Value));
            Assert.True(comm.ReadReg(0x24, read, 4));
            // The clock is read back before Disconnect, while the bridge handle is still open. A
            // BitRate of 400 kbit/s should give 400 × 1000 = 400000 Hz.
            uint clockHz = 0;
            Assert.True(new CypressDllImport().Cy_GetI2cFreq_VCP(ref clockHz));
            comm.Disconnect();

            Assert.Equal(Value, read);
            Assert.Equal(400000u, clockHz);
        }

        [Fact]
        public void SpiWrittenRegisterReadsBack()
        {
            IComm comm = new Cy_Spi();
            Assert.True(comm.Connect(new DeviceConfiguration
            {
                ComPort = 3,
                SPIBitRateKhz = 1000,
                SPIWriteOpcode = 0x0102,
                SPIReadOpcode = 0x0304,
                SPIDumpOpcode = 0x0506,
            }));

            byte[] read = new byte[4];
            // Address 0x124 has a nonzero high byte, so both address bytes must reach the bridge
            // for the value to read back.
            Assert.True(comm.WriteReg(0x124, Value));
            Assert.True(comm.ReadReg(0x124, read, 4));
            comm.Disconnect();

            Assert.Equal(Value, read);
        }

        [Fact]
        public void SpiReadsMoreThanFourBytes()
        {
            IComm comm = new Cy_Spi();
            // Only the read opcode is set; the write and dump opcodes stay 0.
            Assert.True(comm.Connect(new DeviceConfiguration { ComPort = 3, SPIBitRateKhz = 1000, SPIReadOpcode = 0x0304 }));

            // Eight bytes is more than one 32-bit register, so ReadReg must return the whole
            // length asked for, not just the first four bytes.
            byte[] value = { 1, 2, 3, 4, 5, 6, 7, 8 };
            byte[] read = new byte[8];
            Assert.True(comm.WriteReg(0x40, value));
            Assert.True(comm.ReadReg(0x40, read, 8));
            comm.Disconnect();

            Assert.Equal(value, read);
        }

        [Fact]
        public void SpiConnectNeedsAPort()
        {
            // DeviceConfiguration.ComPort 0 means no bridge was found, so both SPI adapters must
            // return false.
            Assert.False(new Cy_Spi().Connect(new DeviceConfiguration { ComPort = 0, SPIBitRateKhz = 1000 }));
            Assert.False(new Cy_Spi_Vendor().Connect(new DeviceConfiguration { ComPort = 0, SPIBitRateKhz = 1000 }));
        }

        [Fact]
        public void SpiVendorConnectOpensTheBridge()
        {
            IComm comm = new Cy_Spi_Vendor();
            // Port 3 and 1000 kHz are all Cy_Spi_Vendor needs to connect; no register access
            // follows.
            Assert.True(comm.Connect(new DeviceConfiguration { ComPort = 3, SPIBitRateKhz = 1000 }));
            comm.Disconnect();
        }
    }
}
