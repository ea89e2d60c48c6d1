/*
 * Pairs two public uint fields, Id and Val, both zero until set.
 */
namespace EZXO
{
    public class FOutCfgInfo
    {
        public uint Id;
        public uint Val;
    }
}
