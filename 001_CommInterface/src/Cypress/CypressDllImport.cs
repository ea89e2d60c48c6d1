/*
 * Wraps the Cypress virtual-COM-port DLL for I2C and SPI register transfers. The structs mirror
 * the native layouts passed by reference. CypressDllImport keeps one static handle and slave
 * address, which Cy_ConnectI2C or Cy_ConnectSPI set and every later transfer and Cy_Disconnect
 * use. Each transfer copies managed bytes into unmanaged memory from AllocHGlobal, calls the
 * native routine with a timeout argument of 5000, copies any reply back, and frees the memory on
 * both the success and failure paths.
 */
using System;
using System.Runtime.InteropServices;

namespace CommInterface.Cypress
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct CY_VCP_SPI_CONFIG
    {
        public uint frequency;   /* operation frequency */
        public byte dataWidth;    /* 4-8, 16 */
    };

    /* Data transfer structure */
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct CY_VCP_DATA_BUFFER
    {
        public IntPtr buffer;     /* pointer to the data buffer */
        public uint length;      /* length of the data buffer */
        public uint transferCount;    /* bytes transferred */
    };


    /// <summary>
    /// Names the target slave plus the register address and its length in bytes, which the read and
    /// write helpers below always set to 2.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct CY_VCP_I2C_DATA_CONFIG
    {
        public byte slaveAddress;     /* target slave address */
        public uint internalAddress;
        public byte internalAddressLength;
    };

   public  class CypressDllImport
   {
        /// <summary>
        /// Static, so every instance shares one open port: a second connect overwrites the handle,
        /// and Cy_Disconnect closes only the latest one.
        /// </summary>
        static IntPtr CY_HANDLE;
        /// <summary>
        /// Set by Cy_ConnectI2C and placed in every I2C data config after that.
        /// </summary>
        static byte I2C_ADDR;
        /// <summary>
        /// Size of the unmanaged read buffer, so an I2C read can return at most this many bytes.
        /// </summary>
        const int BUFFER_SIZE = 64;

        /// <summary>
        /// Native entry points; the wrappers below treat a return of 0 as success and any other
        /// value as failure.
        /// </summary>
        [DllImport(@"CyUSBSerialVCP.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CyOpenVCP(ushort vcpNumber, out IntPtr handle);

        [DllImport(@"CyUSBSerialVCP.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CyCloseVCP(IntPtr handle);

        [DllImport(@"CyUSBSerialVCP.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CySetI2cFreq_VCP(IntPtr handle, uint i2cFreqHz);

        [DllImport(@"CyUSBSerialVCP.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CyGetI2cFreq_VCP(IntPtr handle, ref uint i2cFreqHz);

        [DllImport(@"CyUSBSerialVCP.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CyI2cRead_VCP(IntPtr handle, ref CY_VCP_I2C_DATA_CONFIG dataConfig, ref CY_VCP_DATA_BUFFER readBuffer, uint timeout);

        [DllImport(@"CyUSBSerialVCP.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CyI2cWrite_VCP(IntPtr handle, ref CY_VCP_I2C_DATA_CONFIG dataConfig, ref CY_VCP_DATA_BUFFER readBuffer, bool bIsI2CRestartedNeeded, uint timeout);

        [DllImport(@"CyUSBSerialVCP.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CyGetSpiConfig_VCP(IntPtr handle, ref CY_VCP_SPI_CONFIG spiConfig);

        [DllImport(@"CyUSBSerialVCP.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CySetSpiConfig_VCP(IntPtr handle, ref CY_VCP_SPI_CONFIG spiConfig);

        [DllImport(@"CyUSBSerialVCP.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CySpiReadWrite_VCP(IntPtr handle, ref CY_VCP_DATA_BUFFER rdBuffer, ref CY_VCP_DATA_BUFFER wrBuffer, uint timeout);


        /// <summary>
        /// Opens the COM port and then sets the I2C clock, converting kHz to Hz, so 400 becomes
        /// 400000. The slave address is stored before the open, so it changes even when the
        /// connection then fails.
        /// </summary>
        public bool Cy_ConnectI2C(byte i2cAddr, ushort comPort, uint bitRateKhz)
        {
            int ret = 0;
            I2C_ADDR = (byte)i2cAddr;

            // Only the open is wrapped, so a DLL that fails to load or lacks the entry point
            // yields false instead of an exception.
            try
            {
                
                ret = CyOpenVCP(comPort, out CY_HANDLE);

                if (ret != 0)
                    return false;
            }
            catch (Exception)
            {

                return false;
            }

            uint clock = bitRateKhz * 1000;

            // If setting the frequency fails, the port opened above is closed.
            ret = CySetI2cFreq_VCP(CY_HANDLE, clock);

            if (ret != 0)
            {
                CyCloseVCP(CY_HANDLE);
                return false;
            }

            return true;
            
        }

        /// <summary>
        /// Opens the COM port and applies the SPI clock (kHz × 1000) and frame width. A failed
        /// configuration closes the port again so no handle stays open. Unlike the I2C path,
        /// exceptions from the native call propagate.
        /// </summary>
        public bool Cy_ConnectSPI(ushort comPort, uint bitRateKhz, byte dataWidth)
        {
            int ret = 0;            
            ret = CyOpenVCP(comPort, out CY_HANDLE);

            if (ret != 0)
                return false;

            uint clock = bitRateKhz * 1000;

            /* Setup the parameters */
            CY_VCP_SPI_CONFIG spiConfig = new CY_VCP_SPI_CONFIG
            {
                frequency = clock,
                dataWidth = dataWidth
            };

            ret = CySetSpiConfig_VCP(CY_HANDLE, ref spiConfig );

            if (ret != 0)
            {                
                CyCloseVCP(CY_HANDLE);
                return false;
            }

                        
            return true;
        }


        /// <summary>
        /// Fills i2cFreqKhz from the native query on the shared handle and turns its status into a
        /// boolean.
        /// </summary>
        public bool Cy_GetI2cFreq_VCP(ref uint i2cFreqKhz)
        {
           
            if (CyGetI2cFreq_VCP(CY_HANDLE, ref i2cFreqKhz) != 0)
                return false;

            return true;

        }
        //Disconnect
        public void Cy_Disconnect()
        {
            // Closes the shared handle, whichever connect call opened it last.
            CyCloseVCP(CY_HANDLE);
        }

        //i2c reg read
        public bool Cy_I2cRead(uint regAddr, ref byte[] rdData, ushort numBytes)
        {
            // Reads from regAddr, sent as a 2-byte internal address, into a 64-byte unmanaged
            // buffer, then copies the first numBytes bytes into the caller's existing rdData
            // array. numBytes must therefore not exceed 64 or rdData's length.
            int ret = 0;
            CY_VCP_I2C_DATA_CONFIG i2cConfig = new CY_VCP_I2C_DATA_CONFIG
            {
                internalAddress = regAddr,
                internalAddressLength = 2,
                slaveAddress = I2C_ADDR,
            };


            // Allocate data buffer and store pointer in I2C structure
            CY_VCP_DATA_BUFFER rdBuffer = new CY_VCP_DATA_BUFFER
            {
                buffer = Marshal.AllocHGlobal(BUFFER_SIZE),
                length = 64,
            };


            ret = CyI2cRead_VCP(CY_HANDLE, ref i2cConfig, ref rdBuffer, 5000);
            // On failure the buffer is freed and rdData is left as it was.
            if (ret != 0)
            {
                Marshal.FreeHGlobal(rdBuffer.buffer);
                return false;
            }

            Marshal.Copy(rdBuffer.buffer, rdData, 0, numBytes);
            Marshal.FreeHGlobal(rdBuffer.buffer);

            return true;
        }

        //I2c reg write
        public bool Cy_I2cWrite(uint regAddr, byte[] wrData)
        {

            // Writes wrData to regAddr, sent as a 2-byte internal address, in one transfer with no
            // I2C restart; the unmanaged buffer matches wrData's length exactly.
            int ret = 0;
            CY_VCP_I2C_DATA_CONFIG i2cConfig = new CY_VCP_I2C_DATA_CONFIG
            {
                internalAddress = regAddr,
                internalAddressLength = 2,
                slaveAddress = I2C_ADDR,
            };


            // Allocate data buffer and store pointer in I2C structure
            CY_VCP_DATA_BUFFER rdBuffer = new CY_VCP_DATA_BUFFER
            {
                buffer = Marshal.AllocHGlobal(wrData.Length)
            };

            Marshal.Copy(wrData, 0, rdBuffer.buffer, wrData.Length);
            rdBuffer.length = (uint)wrData.Length;

            ret = CyI2cWrite_VCP(CY_HANDLE, ref i2cConfig, ref rdBuffer, false,  5000);
            if (ret != 0)
            {
                Marshal.FreeHGlobal(rdBuffer.buffer);
                return false;
            }

            Marshal.FreeHGlobal(rdBuffer.buffer);
            return true;
        }

        //spi register write
        public bool Cy_SPIWrite(byte[] data)
        {
            // Sends data as one full-duplex transaction of data.Length bytes; the bytes clocked in
            // land in a receive buffer of the same size and are dropped when it is freed.
            int ret = 0;
                      

            CY_VCP_DATA_BUFFER wrBuffer = new CY_VCP_DATA_BUFFER
            {
                buffer = Marshal.AllocHGlobal(data.Length),
                length = (uint)data.Length
            };

            Marshal.Copy(data, 0, wrBuffer.buffer, data.Length);

            CY_VCP_DATA_BUFFER rdBuffer = new CY_VCP_DATA_BUFFER
            {
                buffer = Marshal.AllocHGlobal(data.Length),
                length = (uint)data.Length
            };

            

            // The native call takes the receive buffer first and the transmit buffer second.
            ret = CySpiReadWrite_VCP(CY_HANDLE, ref rdBuffer, ref wrBuffer, 5000);
            if (ret != 0)
            {
                Marshal.FreeHGlobal(wrBuffer.buffer);
                Marshal.FreeHGlobal(rdBuffer.buffer);
                return false;
            }

            Marshal.FreeHGlobal(wrBuffer.buffer);
            Marshal.FreeHGlobal(rdBuffer.buffer);
            return true;
        }


        //spi register read
        public  bool Cy_SPIRead(byte[] cmd, byte[] rdData, ushort numRdBytes)
        {
            // Clocks out cmd and receives the same number of bytes, then copies numRdBytes of them
            // into rdData, skipping the first two, which arrive while the two opcode bytes go out.
            // With the 6-byte command Cy_Spi builds for a 4-byte read, reply bytes 2 to 5 land in
            // rdData[0] to rdData[3].
            int ret = 0;


            CY_VCP_DATA_BUFFER rdBuffer = new CY_VCP_DATA_BUFFER
            {
                buffer = Marshal.AllocHGlobal(cmd.Length),
                length = (uint)cmd.Length
            };

            CY_VCP_DATA_BUFFER wrBuffer = new CY_VCP_DATA_BUFFER
            {
                buffer = Marshal.AllocHGlobal(cmd.Length),
                length = (uint)cmd.Length               
            };

            Marshal.Copy(cmd, 0, wrBuffer.buffer, cmd.Length);


            ret = CySpiReadWrite_VCP(CY_HANDLE, ref rdBuffer, ref wrBuffer, 5000);

            if (ret != 0)
            {
                Marshal.FreeHGlobal(wrBuffer.buffer);
                Marshal.FreeHGlobal(rdBuffer.buffer);
                return false;
            }

            // Only transferCount bytes are copied out, so the Array.Copy below needs transferCount
            // to be at least numRdBytes + 2.
            byte[] rdBytes = new byte[rdBuffer.transferCount];
            Marshal.Copy(rdBuffer.buffer, rdBytes, 0, (int)rdBuffer.transferCount);
            
            Marshal.FreeHGlobal(wrBuffer.buffer);
            Marshal.FreeHGlobal(rdBuffer.buffer);
           
            Array.Copy(rdBytes, 2, rdData, 0, numRdBytes);

            return true;
        }
    }
}
