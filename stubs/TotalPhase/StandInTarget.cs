// Part of the stand-in for the adapter vendor's .NET bindings: the one target that each stand-in
// adapter has on its bus, in place of the chip. It keeps bytes by 16-bit register address.
using System;
using System.Collections.Generic;

namespace CommInterface.TotalPhase
{
    internal class StandInTarget
    {
        private readonly Dictionary<int, byte> _regs = new Dictionary<int, byte>();
        private int _i2cPointer;
        private int? _spiReadAddr;

        private static int Address(byte[] frame, int at)
        {
            return (frame[at] << 8) | frame[at + 1];
        }

        private void Store(int addr, byte[] data, int from, int count)
        {
            for (int i = 0; i < count; i++)
                _regs[(addr + i) & 0xFFFF] = data[from + i];
        }

        private void Load(int addr, byte[] to, int at, int count)
        {
            for (int i = 0; i < count; i++)
            {
                byte b;
                _regs.TryGetValue((addr + i) & 0xFFFF, out b);
                to[at + i] = b;
            }
        }

        /// <summary>
        /// An I2C write: the register address, then the bytes to store there. Returns the count taken.
        /// </summary>
        public int I2cWrite(byte[] data, int count)
        {
            count = Math.Min(count, data.Length);
            if (count < 2)
                return 0;
            _i2cPointer = Address(data, 0);
            Store(_i2cPointer, data, 2, count - 2);
            return count;
        }

        /// <summary>
        /// An I2C read from the register address last written.
        /// </summary>
        public void I2cRead(byte[] to, int count)
        {
            Load(_i2cPointer, to, 0, Math.Min(count, to.Length));
        }

        /// <summary>
        /// One SPI frame: two opcode bytes, a 16-bit address, then data to write. A 4-byte frame is
        /// a read command; the frame after it is the dump, answered with two bytes during its
        /// opcode and then the register's bytes. Returns the bytes clocked back.
        /// </summary>
        public byte[] SpiFrame(byte[] frame, int count)
        {
            count = Math.Min(count, frame.Length);
            byte[] reply = new byte[count];
            if (_spiReadAddr.HasValue)
            {
                if (count > 2)
                    Load(_spiReadAddr.Value, reply, 2, count - 2);
                _spiReadAddr = null;
            }
            else if (count == 4)
            {
                _spiReadAddr = Address(frame, 2);
            }
            else if (count > 4)
            {
                Store(Address(frame, 2), frame, 4, count - 4);
            }
            return reply;
        }
    }
}
