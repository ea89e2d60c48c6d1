/*
 * Stand-in for the USB-serial bridge's native driver libraries, CyUSBSerialVCP.dll (serial mode)
 * and cyusbserial.dll (vendor mode), for machines that have neither the bridge nor its drivers.
 * Built as libCyUSBSerialVCP.so and libcyusbserial.so, it holds only the functions that
 * CypressDllImport and CypressVendorModeDllImport call, with their structs as the C# declares them.
 * Behind the bridge it plays one plain target: 64 KiB of byte registers, by address.
 * Returns 0 on success and STANDIN_ERROR otherwise.
 */
#include <stdint.h>
#include <string.h>

#define STANDIN_ERROR 1

typedef struct { unsigned int frequency; unsigned char dataWidth; } CY_VCP_SPI_CONFIG;
typedef struct { unsigned char *buffer; unsigned int length; unsigned int transferCount; } CY_DATA_BUFFER;
typedef struct { unsigned char slaveAddress; unsigned int internalAddress; unsigned char internalAddressLength; } CY_VCP_I2C_DATA_CONFIG;
typedef struct { unsigned int frequency; unsigned char slaveAddress; int isMaster; int isClockStretch; } CY_I2C_CONFIG;
typedef struct { unsigned char slaveAddress; int isStopBit; int isNakBit; } CY_I2C_DATA_CONFIG;
typedef struct {
    unsigned int frequency; unsigned char dataWidth; int protocol; int isMsbFirst; int isMaster;
    int isContinuousMode; int isSelectPrecede; int isCpha; int isCpol;
} CY_SPI_CONFIG;

static unsigned char regs[0x10000];
static int opened;                 /* the handle handed out is &opened */
static unsigned int i2c_freq_hz;
static unsigned int i2c_pointer;   /* vendor mode: register address last written */
static int spi_read_pending;       /* a 4-byte read command was seen; the next frame is its dump */
static unsigned int spi_read_addr;

static int valid(void *handle) { return opened && handle == &opened; }

static void copy_out(unsigned int addr, unsigned char *to, unsigned int n)
{
    for (unsigned int i = 0; i < n; i++)
        to[i] = regs[(addr + i) & 0xFFFF];
}

static void copy_in(unsigned int addr, const unsigned char *from, unsigned int n)
{
    for (unsigned int i = 0; i < n; i++)
        regs[(addr + i) & 0xFFFF] = from[i];
}

static int open_device(void **handle)
{
    opened = 1;
    spi_read_pending = 0;
    *handle = &opened;
    return 0;
}

static int close_device(void *handle)
{
    if (!valid(handle))
        return STANDIN_ERROR;
    opened = 0;
    return 0;
}

/* Serial mode */

int CyOpenVCP(unsigned short vcpNumber, void **handle)
{
    *handle = NULL;
    if (vcpNumber == 0)
        return STANDIN_ERROR;
    return open_device(handle);
}

int CyCloseVCP(void *handle) { return close_device(handle); }

int CySetI2cFreq_VCP(void *handle, unsigned int i2cFreqHz)
{
    if (!valid(handle))
        return STANDIN_ERROR;
    i2c_freq_hz = i2cFreqHz;
    return 0;
}

int CyGetI2cFreq_VCP(void *handle, unsigned int *i2cFreqHz)
{
    if (!valid(handle))
        return STANDIN_ERROR;
    *i2cFreqHz = i2c_freq_hz;
    return 0;
}

int CyI2cRead_VCP(void *handle, CY_VCP_I2C_DATA_CONFIG *dataConfig, CY_DATA_BUFFER *readBuffer, unsigned int timeout)
{
    if (!valid(handle))
        return STANDIN_ERROR;
    copy_out(dataConfig->internalAddress, readBuffer->buffer, readBuffer->length);
    readBuffer->transferCount = readBuffer->length;
    return 0;
}

int CyI2cWrite_VCP(void *handle, CY_VCP_I2C_DATA_CONFIG *dataConfig, CY_DATA_BUFFER *writeBuffer, int restart, unsigned int timeout)
{
    if (!valid(handle))
        return STANDIN_ERROR;
    copy_in(dataConfig->internalAddress, writeBuffer->buffer, writeBuffer->length);
    writeBuffer->transferCount = writeBuffer->length;
    return 0;
}

int CySetSpiConfig_VCP(void *handle, CY_VCP_SPI_CONFIG *spiConfig)
{
    return valid(handle) ? 0 : STANDIN_ERROR;
}

/*
 * One SPI frame: two opcode bytes, a 16-bit address, then data to write. A 4-byte frame is a read
 * command; the frame after it is the dump, answered with two bytes during its opcode and then the
 * register's bytes.
 */
int CySpiReadWrite_VCP(void *handle, CY_DATA_BUFFER *readBuffer, CY_DATA_BUFFER *writeBuffer, unsigned int timeout)
{
    if (!valid(handle))
        return STANDIN_ERROR;
    const unsigned char *frame = writeBuffer->buffer;
    unsigned int n = writeBuffer->length;
    unsigned int back = readBuffer->length < n ? readBuffer->length : n;

    memset(readBuffer->buffer, 0, readBuffer->length);
    if (spi_read_pending) {
        spi_read_pending = 0;
        if (back > 2)
            copy_out(spi_read_addr, readBuffer->buffer + 2, back - 2);
    } else if (n == 4) {
        spi_read_pending = 1;
        spi_read_addr = (frame[2] << 8) | frame[3];
    } else if (n > 4) {
        copy_in((frame[2] << 8) | frame[3], frame + 4, n - 4);
    }
    writeBuffer->transferCount = n;
    readBuffer->transferCount = back;
    return 0;
}

/* Vendor mode: one bridge, device 0 */

int CyOpen(unsigned char deviceNumber, unsigned char interfaceNum, void **handle)
{
    *handle = NULL;
    if (deviceNumber != 0)
        return STANDIN_ERROR;
    return open_device(handle);
}

int CyClose(void *handle) { return close_device(handle); }

int CySetI2cConfig(void *handle, CY_I2C_CONFIG *i2cConfig)
{
    if (!valid(handle))
        return STANDIN_ERROR;
    i2c_freq_hz = i2cConfig->frequency;
    return 0;
}

/* A write's first byte is the register address, the rest is data. */
int CyI2cWrite(void *handle, CY_I2C_DATA_CONFIG *dataConfig, CY_DATA_BUFFER *writeBuffer, unsigned int timeout)
{
    if (!valid(handle) || writeBuffer->length == 0)
        return STANDIN_ERROR;
    i2c_pointer = writeBuffer->buffer[0];
    copy_in(i2c_pointer, writeBuffer->buffer + 1, writeBuffer->length - 1);
    writeBuffer->transferCount = writeBuffer->length;
    return 0;
}

/* A read returns the bytes from the register address last written. */
int CyI2cRead(void *handle, CY_I2C_DATA_CONFIG *dataConfig, CY_DATA_BUFFER *readBuffer, unsigned int timeout)
{
    if (!valid(handle))
        return STANDIN_ERROR;
    copy_out(i2c_pointer, readBuffer->buffer, readBuffer->length);
    readBuffer->transferCount = readBuffer->length;
    return 0;
}

int CySetSpiConfig(void *handle, CY_SPI_CONFIG *spiConfig)
{
    return valid(handle) ? 0 : STANDIN_ERROR;
}
