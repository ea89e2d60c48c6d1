/*
 * Declares the selectable adapter-and-bus kinds and IComm, the connect, disconnect and register
 * read/write contract that the bus adapter classes implement.
 */
namespace CommInterface
{
    public enum CommInterfaces
    {
        I2C_TP_Promira,
        SPI_TP_Promira,
        I2C_TP_Aardvark,
        SPI_TP_Aardvark,
        CY_I2C,
        CY_SPI,
        CY_I2C_Vendor,
        CY_SPI_Vendor,
        CY_I2C_Auto,
    }

    public interface IComm
    {
        bool Connect(DeviceConfiguration devConfig);

        void Disconnect();

        bool WriteReg(uint regAddr, byte[] wrData);

        bool ReadReg(uint regAddr, byte[] rdData, ushort numBytes);
    }
}
