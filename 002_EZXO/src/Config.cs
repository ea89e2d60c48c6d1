/*
 * Holds one settable byte, I2CAddr, which is zero until assigned.
 */
namespace EZXO
{
    public class Config
    {
        public byte I2CAddr { get; set; }
    }
}
