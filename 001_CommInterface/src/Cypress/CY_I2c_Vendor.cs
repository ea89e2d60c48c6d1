/*
 * Adapts the vendor-mode Cypress driver to IComm for I2C. Connect creates a
 * CypressVendorModeDllImport and opens it with the configured address, port and bit rate, and the
 * read, write and disconnect calls pass straight through to it. Connect has to run before any
 * other call, since _cyDriver is set only there.
 */
namespace CommInterface.Cypress
{
    public class CY_I2c_Vendor : IComm
    {


        CypressVendorModeDllImport _cyDriver;
        public bool Connect(DeviceConfiguration devConfig)
        {

            _cyDriver = new CypressVendorModeDllImport();
            if (!_cyDriver.Cy_ConnectI2C(devConfig.I2CAddress, devConfig.ComPort, devConfig.BitRate))
                return false;


            return true;
        }



        //Disconnect
        public void Disconnect()
        {
            _cyDriver.Cy_Disconnect();
        }

        //i2c reg read
        public bool ReadReg(uint regAddr, byte[] rdData, ushort numBytes)
        {

            if (!_cyDriver.Cy_I2cRead(regAddr, ref rdData, numBytes))
                return false;

            return true;
        }

        //I2c reg write
        public bool WriteReg(uint regAddr, byte[] wrData)
        {


            if (!_cyDriver.Cy_I2cWrite(regAddr, wrData))
                return false;

            return true;
        }
    }
}
