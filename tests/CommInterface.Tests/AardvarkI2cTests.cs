using CommInterface.TotalPhase;
using Xunit;

namespace CommInterface.Tests
{
    // Runs against the USB adapter's stand-in in stubs/TotalPhase. Connect shows a message box, so
    // only the register calls run here.
    public class AardvarkI2cTests
    {
        [Fact]
        public void ReadFailsWhenTheAdapterReturnsAnError()
        {
            Assert.False(new TP_Aardvark_I2c().ReadReg(0x10, new byte[4], 4));
        }
    }
}
