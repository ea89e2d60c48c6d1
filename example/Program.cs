// Example of the CommInterface library: connects CY_I2c on the COM port given, writes the value
// given to the register given, reads it back and prints it.
// Usage: CyI2cExample COMPORT REGISTER VALUE (register and value in hex), as CyI2cExample 3 0x10 0x12345678
using System;
using CommInterface;
using CommInterface.Cypress;

namespace CyI2cExample
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Usage: CyI2cExample COMPORT REGISTER VALUE (register and value in hex)");
                return 2;
            }

            DeviceConfiguration config = new DeviceConfiguration();
            config.ComPort = ushort.Parse(args[0]);
            config.I2CAddress = 0x2C;
            config.BitRate = 400;
            uint regAddr = Convert.ToUInt32(args[1], 16);
            uint value = Convert.ToUInt32(args[2], 16);

            IComm comm = new CY_I2c();
            if (!comm.Connect(config))
            {
                Console.Error.WriteLine("Failed to connect on COM" + config.ComPort);
                return 1;
            }

            // Register values go out most significant byte first, as EZXO sends them.
            byte[] wrData = { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
            byte[] rdData = new byte[4];
            bool ok = comm.WriteReg(regAddr, wrData) && comm.ReadReg(regAddr, rdData, 4);
            comm.Disconnect();
            if (!ok)
            {
                Console.Error.WriteLine("Register access failed");
                return 1;
            }

            Console.WriteLine("Register 0x{0:X4} reads 0x{1:X2}{2:X2}{3:X2}{4:X2}", regAddr, rdData[0], rdData[1], rdData[2], rdData[3]);
            return 0;
        }
    }
}
