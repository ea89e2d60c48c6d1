using CommInterface.TotalPhase;
using Xunit;

namespace CommInterface.Tests
{
    // Runs against the network adapter's stand-in in stubs/TotalPhase.
    public class PromiraI2cTests
    {
        [Fact]
        public void WrittenRegisterReadsBack()
        {
            IComm comm = new TP_Promira_I2c();
            Assert.True(comm.Connect(new DeviceConfiguration { I2CAddress = 0x2C, BitRate = 400, LevelShifter = 3.3f }));

            byte[] value = { 0x12, 0x34, 0x56, 0x78 };
            byte[] read = new byte[4];
            Assert.True(comm.WriteReg(0x10, value));
            Assert.True(comm.ReadReg(0x10, read, 4));
            comm.Disconnect();

            Assert.Equal(value, read);
        }

        [Fact]
        public void ReadIntoBufferLongerThanTheResponse()
        {
            IComm comm = new TP_Promira_I2c();
            Assert.True(comm.Connect(new DeviceConfiguration { I2CAddress = 0x2C, BitRate = 400, LevelShifter = 3.3f }));

            byte[] value = { 1, 2, 3, 4, 5, 6 };
            byte[] read = new byte[8];
            Assert.True(comm.WriteReg(0x20, value));
            Assert.True(comm.ReadReg(0x20, read, 8));
            comm.Disconnect();

            // Only six bytes were written, so the last two of the eight read must come back as 0.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 0, 0 }, read);
        }

        [Fact]
        public void WriteOnChannelNeverOpenedFails()
        {
            // With no Connect, no channel is open, so WriteReg must report failure.
            Assert.False(new TP_Promira_I2c().WriteReg(0x10, new byte[] { 1, 2, 3, 4 }));
        }
    }
}
