/*
 * Opens the vendor-mode Cypress driver for SPI with the configured bit rate and 8-bit frames,
 * after rejecting a zero COM port, and keeps the configuration for later calls. Disconnect closes
 * whatever handle that driver holds.
 */
namespace CommInterface.Cypress
{
    public class Cy_Spi_Vendor : IComm
    {
        DeviceConfiguration _devConfig = null;
        CypressVendorModeDllImport _cyDriver = null;

        public bool Connect(DeviceConfiguration devConfig)
        {
            ushort comPort = devConfig.ComPort;

            _cyDriver = new CypressVendorModeDllImport();

            if (comPort <=0)           
                return false;


            uint spiBitRateKhz = devConfig.SPIBitRateKhz;

            // The COM port is passed on, but the vendor driver opens device 0, interface 0
            // whatever its value.
            if (!_cyDriver.Cy_ConnectSPI(comPort, spiBitRateKhz,8))                   
                return false;

            _devConfig = devConfig;            
            return true;
        }
         
        //Disconnect
        public void Disconnect()
        {
            _cyDriver.Cy_Disconnect();
        }

        public bool WriteReg(uint regAddr, byte[] wrData)
        {
            return true;
        }

        //spi register read
        public bool ReadReg(uint regAddr, byte[] rdData, ushort numRdBytes)
        {
            return true;
        }
    }
}
