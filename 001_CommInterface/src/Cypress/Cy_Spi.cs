/*
 * Drives register access over SPI through the virtual-COM-port Cypress driver. Connect rejects a
 * zero COM port, opens the port with 8-bit frames at the configured kHz rate and keeps the
 * configuration, whose opcodes then frame every transfer. A write is one transaction of opcode,
 * address and data. A read takes two: first the read opcode with the address, then a dump opcode
 * followed by filler bytes, whose clocked-in reply carries the register data.
 */
using System.Collections.Generic;
using System.Linq;

namespace CommInterface.Cypress
{
    public class Cy_Spi : IComm
    {
        DeviceConfiguration _devConfig = null;
        CypressDllImport _cyDriver = null;

        public bool Connect(DeviceConfiguration devConfig)
        {
            ushort comPort = devConfig.ComPort;

            _cyDriver = new CypressDllImport();

            if (comPort <= 0)           
                return false;


            uint spiBitRateKhz = devConfig.SPIBitRateKhz;

            if (!_cyDriver.Cy_ConnectSPI(comPort, spiBitRateKhz, 8))                   
                return false;


            _devConfig = devConfig;            
            return true;
        }
         
        //Disconnect
        public void Disconnect()
        {
            _cyDriver.Cy_Disconnect();
        }

        //spi register write
        public bool WriteReg(uint regAddr, byte[] wrData)
        {
            List<byte> wrBuffer = new List<byte>();

            // Opcode and address each go out as two bytes, high byte first, and only the low 16
            // bits of regAddr are used, so 0x1234 is sent as 0x12, 0x34.
            wrBuffer.Add((byte)((_devConfig.SPIWriteOpcode >> 8) & 0xFF));
            wrBuffer.Add((byte)((_devConfig.SPIWriteOpcode) & 0xFF));
            wrBuffer.Add((byte)((regAddr >> 8) & 0xFF));
            wrBuffer.Add((byte)((regAddr) & 0xFF));
            wrBuffer.AddRange(wrData.ToList());

            if (!_cyDriver.Cy_SPIWrite(wrBuffer.ToArray()))
                return false;

            return true;
        }

        //spi register read
        public bool ReadReg(uint regAddr, byte[] rdData, ushort numRdBytes)
        {
            List<byte> wrBuffer = new List<byte>();
            // At least four filler bytes are clocked, so a 2-byte read still sends 2 opcode bytes
            // plus 4 zeros and gets 6 bytes back.
            byte[] dummyBytes = new byte[System.Math.Max(4, (int)numRdBytes)];

            wrBuffer.Add((byte)((_devConfig.SPIReadOpcode >> 8) & 0xFF));
            wrBuffer.Add((byte)((_devConfig.SPIReadOpcode) & 0xFF));
            wrBuffer.Add((byte)((regAddr >> 8) & 0xFF));
            wrBuffer.Add((byte)((regAddr) & 0xFF));

            if (!_cyDriver.Cy_SPIWrite(wrBuffer.ToArray()))
            {
                rdData = new byte[4];
                return false;
            }


            wrBuffer.Clear();
            wrBuffer.Add((byte)((_devConfig.SPIDumpOpcode >> 8) & 0xFF));
            wrBuffer.Add((byte)((_devConfig.SPIDumpOpcode) & 0xFF));
            wrBuffer.AddRange(dummyBytes);


            if (!_cyDriver.Cy_SPIRead(wrBuffer.ToArray(), rdData, numRdBytes))
            {
                rdData = new byte[4];
                return false;
            }

            return true;
        }                 
    }
}
