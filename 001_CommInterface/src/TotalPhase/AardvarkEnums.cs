/*
 * Lists the named constants of the Aardvark adapter interface: configuration modes, GPIO pin
 * masks, I2C flags and bus status, SPI bit order, clock phase and polarity, slave-select polarity,
 * and the status codes its calls return.
 */
namespace CommInterface.TotalPhase
{
    /// <summary>
    /// AA_CONFIG_SPI_I2C is the bitwise OR of the SPI and I2C modes: 0x01 | 0x02 = 0x03.
    /// </summary>
    public enum AardvarkConfig
    {
        AA_CONFIG_GPIO_ONLY = 0x00,
        AA_CONFIG_SPI_GPIO = 0x01,
        AA_CONFIG_GPIO_I2C = 0x02,
        AA_CONFIG_SPI_I2C = 0x03,
        AA_CONFIG_QUERY = 0x80,
    }

    /// <summary>
    /// Each pin is its own bit, so pins combine into a mask; SCL and SDA together give 0x03.
    /// </summary>
    public enum AardvarkGpioBits
    {
        AA_GPIO_SCL = 0x01,
        AA_GPIO_SDA = 0x02,
        AA_GPIO_MISO = 0x04,
        AA_GPIO_SCK = 0x08,
        AA_GPIO_MOSI = 0x10,
        AA_GPIO_SS = 0x20,
    }

    /// <summary>
    /// Apart from AA_I2C_NO_FLAGS, each flag is a distinct bit and flags can be ORed, so a 10-bit
    /// address with no stop is 0x05.
    /// </summary>
    public enum AardvarkI2cFlags
    {
        AA_I2C_NO_FLAGS = 0x00,
        AA_I2C_10_BIT_ADDR = 0x01,
        AA_I2C_COMBINED_FMT = 0x02,
        AA_I2C_NO_STOP = 0x04,
        AA_I2C_SIZED_READ = 0x10,
        AA_I2C_SIZED_READ_EXTRA1 = 0x20,
    }

    public enum AardvarkI2cStatus
    {
        AA_I2C_STATUS_OK = 0,
        AA_I2C_STATUS_BUS_ERROR = 1,
        AA_I2C_STATUS_SLA_ACK = 2,
        AA_I2C_STATUS_SLA_NACK = 3,
        AA_I2C_STATUS_DATA_NACK = 4,
        AA_I2C_STATUS_ARB_LOST = 5,
        AA_I2C_STATUS_BUS_LOCKED = 6,
        AA_I2C_STATUS_LAST_DATA_ACK = 7,
    }

    public enum AardvarkSpiBitorder
    {
        AA_SPI_BITORDER_MSB = 0,
        AA_SPI_BITORDER_LSB = 1,
    }

    public enum AardvarkSpiPhase
    {
        AA_SPI_PHASE_SAMPLE_SETUP = 0,
        AA_SPI_PHASE_SETUP_SAMPLE = 1,
    }

    public enum AardvarkSpiPolarity
    {
        AA_SPI_POL_RISING_FALLING = 0,
        AA_SPI_POL_FALLING_RISING = 1,
    }

    public enum AardvarkSpiSSPolarity
    {
        AA_SPI_SS_ACTIVE_LOW = 0,
        AA_SPI_SS_ACTIVE_HIGH = 1,
    }

    /// <summary>
    /// Zero means success and failures are negative, grouped by range: -1 to -10 general, the -100s
    /// I2C, the -200s SPI, -400 GPIO, and the -500s I2C monitor.
    /// </summary>
    public enum AardvarkStatus
    {
        AA_OK = 0,
        AA_UNABLE_TO_LOAD_LIBRARY = -1,
        AA_UNABLE_TO_LOAD_DRIVER = -2,
        AA_UNABLE_TO_LOAD_FUNCTION = -3,
        AA_INCOMPATIBLE_LIBRARY = -4,
        AA_INCOMPATIBLE_DEVICE = -5,
        AA_COMMUNICATION_ERROR = -6,
        AA_UNABLE_TO_OPEN = -7,
        AA_UNABLE_TO_CLOSE = -8,
        AA_INVALID_HANDLE = -9,
        AA_CONFIG_ERROR = -10,
        AA_I2C_NOT_AVAILABLE = -100,
        AA_I2C_NOT_ENABLED = -101,
        AA_I2C_READ_ERROR = -102,
        AA_I2C_WRITE_ERROR = -103,
        AA_I2C_SLAVE_BAD_CONFIG = -104,
        AA_I2C_SLAVE_READ_ERROR = -105,
        AA_I2C_SLAVE_TIMEOUT = -106,
        AA_I2C_DROPPED_EXCESS_BYTES = -107,
        AA_I2C_BUS_ALREADY_FREE = -108,
        AA_SPI_NOT_AVAILABLE = -200,
        AA_SPI_NOT_ENABLED = -201,
        AA_SPI_WRITE_ERROR = -202,
        AA_SPI_SLAVE_READ_ERROR = -203,
        AA_SPI_SLAVE_TIMEOUT = -204,
        AA_SPI_DROPPED_EXCESS_BYTES = -205,
        AA_GPIO_NOT_AVAILABLE = -400,
        AA_I2C_MONITOR_NOT_AVAILABLE = -500,
        AA_I2C_MONITOR_NOT_ENABLED = -501,
    }
}
