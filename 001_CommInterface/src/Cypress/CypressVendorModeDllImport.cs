/*
 * Wraps the Cypress vendor-mode USB-serial DLL for I2C and SPI. The structs and enums mirror the
 * native layouts and codes. CypressVendorModeDllImport opens device 0, interface 0 into one static
 * handle that all transfers and Cy_Disconnect share. An I2C read is a one-byte register-address
 * write without a stop, followed by a read with a stop. A write puts that address byte in front of
 * the data. All buffers come from AllocHGlobal and are freed on every exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.InteropServices;
using System.Windows;

namespace CommInterface.Cypress
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct CY_VID_PID
    {
        public ushort vid;
        public ushort pid;
    };

    /// <summary>
    /// Values match the USB interface class codes, so a native class byte maps directly onto a
    /// member.
    /// </summary>
    public  enum CY_DEVICE_CLASS
    {
        CY_CLASS_DISABLED = 0x00,
        CY_CLASS_CDC = 0x02,
        CY_CLASS_PHDC = 0x0F,
        CY_CLASS_VENDOR = 0xFF,
    }

    public enum CY_DEVICE_TYPE
    {
        CY_TYPE_DISABLED = 0x00,
        CY_TYPE_UART = 0x01,
        CY_TYPE_SPI = 0x02,
        CY_TYPE_I2C = 0x03,
        CY_TYPE_JTAG = 0x04,
        CY_TYPE_MFG = 0x05,
    }


    public enum CY_DEVICE_SERIAL_BLOCK
    {
        SerialBlock_SCB0,
        SerialBlock_SCB1,
        SerialBlock_MFG
    }

    /// <summary>
    /// The strings are marshalled as fixed 256-element inline arrays, and the type and class arrays
    /// hold exactly four entries inline, so the managed layout matches the fixed-size native
    /// struct.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]

    public struct CY_DEVICE_INFO
    {
        public CY_VID_PID vidPid;
        public byte numInterfaces;

        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.I1, SizeConst = 256)]
        public string manufacturerName;

        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.I1, SizeConst = 256)]
        public string productName;
        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.I1, SizeConst = 256)]
        public string serialNum;

        [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.I1, SizeConst = 256)]
        public string deviceFriendlyName;

        [MarshalAs(UnmanagedType.ByValArray,SizeConst = 4)]
        public CY_DEVICE_TYPE[] deviceType;

        [MarshalAs(UnmanagedType.ByValArray,SizeConst = 4)]
        public CY_DEVICE_CLASS[] deviceClass;

        public CY_DEVICE_SERIAL_BLOCK deviceBlock;
    };

    /// <summary>
    /// Returned by Cy_Util.GetCyMode: VENDOR when the vendor interface is found, SERIAL when a COM
    /// port is found, UNK otherwise.
    /// </summary>
    public enum CY_CHIP_MODE
    {
        SERIAL,
        VENDOR,
        UNK
    };

    public enum CY_SPI_PROTOCOL
    {
        CY_SPI_MOTOROLA,  /* Motorola mode */
        CY_SPI_TI,        /* Texas Instruments mode */
        CY_SPI_NS         /* National semiconductor mode */
    };

    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct CY_I2C_CONFIG
    {
        public uint frequency;       /* operation frequency (50kHz - 3.4MHz) */
        public byte slaveAddress;		/* lower 7-bits of slave target address */
        public int isMaster;				/* 1 = MASTER, 0 = SLAVE */
        public int isClockStretch;		/* 1 = Enable, 0 = Disable */
    };

    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct CY_I2C_DATA_CONFIG
    {
        public byte slaveAddress;		/* target slave address */
        public int isStopBit;			/* 1 = STOP, 0 = NO_STOP */
        public int isNakBit;				/* 1 = send  NACK, 0 = send ACK */
    };

    /// <summary>
    /// Fields not set by Cy_ConnectSPI, such as isCpha and isCpol, stay at their default of 0.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct CY_SPI_CONFIG
    {
        public uint frequency;			/* operation frequency */
        public byte dataWidth;			/* data width */
        public CY_SPI_PROTOCOL protocol;		/* protocol */
        public int isMsbFirst;			/* shift direction: 1=MSB, 0=LSB */
        public int isMaster;				/* 1=MASTER, 0=SLAVE */
        public int isContinuousMode;		/* 1=Enable, 0=Disable */
        public int isSelectPrecede;		/* 1=Precedes 0=Follows */
        public int isCpha;				/* 1=Active 0=Inactive */
        public int isCpol;				/* 1=Active 0=Inactive */
    };

    /* Data transfer structure */
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct CY_DATA_BUFFER
    {
        public IntPtr buffer;			/* pointer to data buffer */
        public uint length;			/* number of bytes to read,
                                                       buffer length */
        public uint transferCount;		/* actual number of bytes transfered (optional) */
    };

    public class CypressVendorModeDllImport
    {
        /// <summary>
        /// Static, so all instances share one open device: each connect replaces the handle, and
        /// Cy_Disconnect closes the latest one.
        /// </summary>
        static IntPtr CY_HANDLE;
        /// <summary>
        /// Set by Cy_ConnectI2C and used as the slave address in each I2C transfer.
        /// </summary>
        static byte I2C_ADDR;
        /// <summary>
        /// Read buffer size; a register read can return at most 64 bytes.
        /// </summary>
        const int BUFFER_SIZE = 64;

        //I2C Config
        [DllImport(@"cyusbserial.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CyOpen(byte deviceNumber, byte interfaceNum, out IntPtr handle);

        [DllImport(@"cyusbserial.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CyClose(IntPtr handle);

        /// <summary>
        /// As with CyOpen and CyClose above, the wrappers treat a return of 0 as success and any
        /// other value as failure, except for the one read case noted below.
        /// </summary>
        [DllImport(@"cyusbserial.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CySetI2cConfig(IntPtr handle, ref CY_I2C_CONFIG i2cConfig);

        [DllImport(@"cyusbserial.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CyGetI2cConfig(IntPtr handle, ref CY_I2C_CONFIG i2cConfig);

        [DllImport(@"cyusbserial.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CyI2cRead(IntPtr handle, ref CY_I2C_DATA_CONFIG dataConfig, ref CY_DATA_BUFFER readBuffer, uint timeout);

        [DllImport(@"cyusbserial.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CyI2cWrite(IntPtr handle, ref CY_I2C_DATA_CONFIG dataConfig, ref CY_DATA_BUFFER readBuffer, uint timeout);

        [DllImport(@"cyusbserial.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CyI2cReset(IntPtr handle, int resetMode);

        //SPI Functions
        [DllImport(@"cyusbserial.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CyGetSpiConfig(IntPtr handle, ref CY_SPI_CONFIG spiConfig);

        [DllImport(@"cyusbserial.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CySetSpiConfig(IntPtr handle, ref CY_SPI_CONFIG spiConfig);

        [DllImport(@"cyusbserial.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CySpiReadWrite(IntPtr handle, ref CY_DATA_BUFFER rdBuffer, ref CY_DATA_BUFFER wrBuffer, uint timeout);


        /// <summary>
        /// Opens device 0, interface 0 (comport is not used) and configures it as I2C master at
        /// bitRateKhz × 1000 Hz with clock stretching off, so 100 kHz gives 100000. The slave
        /// address goes into both the stored field and the config.
        /// </summary>
        public bool Cy_ConnectI2C(byte i2cAddr, ushort comport, uint bitRateKhz)
        {
            int ret = 0;
            I2C_ADDR = (byte)i2cAddr;

            try
            {
                ret = CyOpen(0, 0, out CY_HANDLE);

                if (ret != 0)
                    return false;
            }
            catch (Exception ex)
            {
                // Failures while calling into the DLL, such as the library not loading, are shown
                // in a message box and reported as false.
                MessageBox.Show("Failed to connect. " + ex.Message);
                return false;
            }

            CY_I2C_CONFIG i2cConfig = new CY_I2C_CONFIG
            {
                frequency = bitRateKhz * 1000,
                isClockStretch = 0,
                isMaster = 1,							/* MASTER */
                slaveAddress = i2cAddr,
            };

            ret = CySetI2cConfig(CY_HANDLE, ref i2cConfig);

            // A failed configuration closes the device so no handle is left open.
            if (ret != 0)
            {
                CyClose(CY_HANDLE);
                return false;
            }

            return true;
            
        }

        /// <summary>
        /// Opens device 0, interface 0 and sets up an SPI master at bitRateKhz × 1000 Hz with the
        /// given frame width: Motorola protocol, MSB first, continuous mode and select following.
        /// comPort is not used here.
        /// </summary>
        public bool Cy_ConnectSPI(ushort comPort, uint bitRateKhz, byte dataWidth)
        {
            int ret = 0;            
            ret = CyOpen(0, 0, out CY_HANDLE);

            if (ret != 0)
                return false;

            /* Setup the parameters */
            CY_SPI_CONFIG spiConfig = new CY_SPI_CONFIG
            {
                frequency = bitRateKhz*1000,
                dataWidth = dataWidth,
                protocol = CY_SPI_PROTOCOL.CY_SPI_MOTOROLA,
                isContinuousMode = 1,
                isMsbFirst = 1,
                isMaster = 1,
                isSelectPrecede = 0,
            };

            ret = CySetSpiConfig(CY_HANDLE, ref spiConfig);

            if (ret != 0)
            {                
                CyClose(CY_HANDLE);
                return false;
            }

            return true;
        }

        //Disconnect
        public void Cy_Disconnect()
        {
            CyClose(CY_HANDLE);
        }

        //i2c reg read
        public bool Cy_I2cRead(uint regAddr, ref byte[] rdData, ushort numBytes)
        {
            // First sends only the low byte of regAddr with no stop bit, so 0x1234 addresses
            // register 0x34. It then reads into a 64-byte buffer with stop and NAK set and copies
            // numBytes into rdData, so numBytes must not exceed 64 or rdData's length.
            int ret = 0;
            CY_I2C_DATA_CONFIG i2cConfig = new CY_I2C_DATA_CONFIG
            {
                slaveAddress = I2C_ADDR,
                isStopBit = 0,
                isNakBit = 0,
            };

            
            CY_DATA_BUFFER wrBuffer = new CY_DATA_BUFFER
            {
                buffer = Marshal.AllocHGlobal(1),
            };

            Marshal.Copy(new byte[1] { (byte)regAddr }, 0, wrBuffer.buffer, 1);
            wrBuffer.length = 1;

            ret = CyI2cWrite(CY_HANDLE, ref i2cConfig, ref wrBuffer, 5000);
            if (ret != 0)
            {
                Marshal.FreeHGlobal(wrBuffer.buffer);
                return false;
            }

            // The address buffer is released before the read buffer is allocated, so only one
            // unmanaged block is held at a time.
            Marshal.FreeHGlobal(wrBuffer.buffer);

            CY_DATA_BUFFER rdBuffer = new CY_DATA_BUFFER
            {
                buffer = Marshal.AllocHGlobal(BUFFER_SIZE),
                length = 64,
                transferCount = 0
            };

            // The read phase ends the transaction: a stop after the last byte, and a NAK so the
            // target stops sending.
            i2cConfig.isStopBit = 1;
            i2cConfig.isNakBit = 1;
            i2cConfig.slaveAddress = I2C_ADDR;


            ret = CyI2cRead(CY_HANDLE, ref i2cConfig, ref rdBuffer, 5000);
            if (ret != 0)
            {
                // A return of 17 is let through as success, and the buffer is still copied into
                // rdData.
                if (ret != 17)
                {
                    Marshal.FreeHGlobal(rdBuffer.buffer);
                    return false;
                }
            }

            Marshal.Copy(rdBuffer.buffer, rdData, 0, numBytes);
            Marshal.FreeHGlobal(rdBuffer.buffer);

            return true;
        }

        //I2c reg write
        public bool Cy_I2cWrite(uint regAddr, byte[] wrData)
        {

            // Builds one payload of the low byte of regAddr followed by wrData, so register 0x05
            // with data {0xAA, 0xBB} sends 0x05, 0xAA, 0xBB in a single write ending with a stop.
            int ret = 0;

            List<byte> payload = new List<byte>();
            payload.Add((byte)regAddr);
            payload.AddRange(wrData.ToList());

            CY_I2C_DATA_CONFIG i2cConfig = new CY_I2C_DATA_CONFIG
            {
                isStopBit = 1,
                isNakBit = 1,
                slaveAddress = I2C_ADDR,
            };


            // Sized wrData.Length + 1, which equals payload.Count.
            CY_DATA_BUFFER wrBuffer = new CY_DATA_BUFFER
            {
                buffer = Marshal.AllocHGlobal(wrData.Length+1)
            };

            Marshal.Copy(payload.ToArray(), 0, wrBuffer.buffer, payload.Count);
            wrBuffer.length = (uint)payload.Count;

            ret = CyI2cWrite(CY_HANDLE, ref i2cConfig, ref wrBuffer, 5000);
            if (ret != 0)
            {
                Marshal.FreeHGlobal(wrBuffer.buffer);
                return false;
            }

            Marshal.FreeHGlobal(wrBuffer.buffer);
            return true;
        }
    }
}
