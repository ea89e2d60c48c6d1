/*
 * Plain data types with no behaviour of their own. FreqListInfo groups a list of FreqInfo entries
 * with three InputFreqInfo lists, and each FreqInfo can carry a BlockFreqRange of two doubles.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Windows;

namespace EZXO
{
    public class InputFreqInfo
    {
        public bool IsBlockFreq { get; set; }
        public List<string> FreqMhz { get; set; }
    }

    public class FreqListInfo
    {
        /// <summary>
        /// This is a field, while InputFreqInfo uses a property of the same name, and nothing here
        /// ties the flags together.
        /// </summary>
        public bool IsBlockFreq;
        public List<FreqInfo> FreqOpCodeList { get; set; }
        public InputFreqInfo IxtalFreqListInfo { get; set; }
        public InputFreqInfo IacFreqListInfo { get; set; }
        public InputFreqInfo IdcFreqListInfo { get; set; }
    }

    public class FreqInfo
    {
        /// <summary>
        /// These values stay as strings, so nothing here parses or checks them.
        /// </summary>
        public string FreqMHz { get; set; }
        public BlockFreqRange FreqRange { get; set; }

        public string FREQ_GRP { get; set; }
        public string Denominator { get; set; }
        public string LC_AMP_SEL { get; set; }
        public string LC_CAP_TUNE { get; set; }
        public int CoreNumber { get; set; }
    }

    public class BlockFreqRange
    {
        /// <summary>
        /// Nothing here requires LowFreq to be at most HiFreq.
        /// </summary>
        public double LowFreq;
        public double HiFreq;
    }
}
