/*
 * Adapts the virtual-COM-port Cypress driver to IComm for I2C, forwarding each call to a
 * CypressDllImport created in Connect with the configured slave address, COM port and bit rate.
 * Each method passes on the driver's boolean unchanged, and Connect has to run first so that
 * _cyDriver exists.
 */
namespace CommInterface.Cypress
{
    public class CY_I2c : IComm
    {
     

        CypressDllImport _cyDriver;
        public bool Connect(DeviceConfiguration devConfig)
        {

            _cyDriver = new CypressDllImport();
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
            

            if(!_cyDriver.Cy_I2cWrite(regAddr, wrData))
                return false;

            return true;
        }
    }
}
