/*
 * Drives a WPF window that programs a multi-core clock device over I2C. At construction it reads
 * an I2C address from EZXO.json and finds a frequency-list XML file in the shared config folder.
 * Decode rescales that file's numbers and groups its output entries by core, as ranges or as a
 * fixed list depending on the file's block flag, which also decides whether frequencies are typed
 * or picked. Connecting opens the link, may replay an initial register list, and reads a chip-type
 * register that chooses the Set_MPW5 or Set_MPW6 recipe. All register access adds a per-core base
 * to a register offset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Reflection;
using System.IO.Ports;
using System.IO;
using CommInterface;             //NOTE:  This .dll must also be present on the user's system.
using Microsoft.Win32;
using CommInterface.Cypress;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EZXO
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static event raised from Window_Closing before the device link is closed; being static,
        /// its subscribers are not tied to one window instance.
        /// </summary>
        public delegate void OnClosingMain();
        public static event OnClosingMain ClosingWindow;
        /// <summary>
        /// Fixed folder holding the frequency-list file and the EZXOInitCfg.xml initial register
        /// list; EZXO.json, by contrast, is read from the working directory.
        /// </summary>
        const string _cfgPath = @"C:\Users\Public\Documents\Mixed-Signal\Config";
        /// <summary>
        /// Open I2C link, null whenever no device is connected; the Set button and the init-config
        /// loader check it before touching hardware.
        /// </summary>
        private IComm _cyApi = null;
        private Config _cfg = null;
        /// <summary>
        /// Stays true until the constructor has finished loading the frequency list, so the
        /// frequency-group handler ignores selections made while the window is built or after
        /// loading stopped early.
        /// </summary>
        private bool _init = true;
        /// <summary>
        /// Text listing the valid output ranges, appended to out-of-range messages in Set_MPW5 and
        /// Set_MPW6 and rebuilt whenever the core changes.
        /// </summary>
        private string _rangeMsg = string.Empty;
        /// <summary>
        /// Initial register list kept by Connect so that a later core change can replay it on the
        /// newly selected core.
        /// </summary>
        private List<FOutCfgInfo> _foutCfgList = null;
        /// <summary>
        /// Set to true only after Connect succeeded and the connect handler found at least one live
        /// register value.
        /// </summary>
        private bool _isConnected = false;
        private FreqListInfo _freqListInfo;
        /// <summary>
        /// Block-form output entries grouped by CoreNumber; Decode appends to it, so it must be
        /// cleared before decoding a file again.
        /// </summary>
        private Dictionary<int, List<FreqInfo>> _blkFreqInfoByCore = new Dictionary<int, List<FreqInfo>>();
        /// <summary>
        /// Same grouping for the list form, where each entry is one frequency; a given Decode call
        /// fills only one of the two dictionaries, chosen by the file's block flag.
        /// </summary>
        private Dictionary<int, List<FreqInfo>> _freqListByCore = new Dictionary<int, List<FreqInfo>>();

        public string ComPort { get; set; }
        public bool SkipInitCfg { get; set; }
        /// <summary>
        /// Input frequency in MHz as text; both Set methods parse it and reject values outside 1 to
        /// 750.
        /// </summary>
        public string InputFrequency { get; set; } = "25.0";
        public ObservableCollection<string> OutputFreqListMhz { get { return _freqList; } set { _freqList = value; } }
        private ObservableCollection<string> _freqList = new ObservableCollection<string>();
        public InputFreqInfo IXtalFreqInfo { get; set; }
        public InputFreqInfo IACFreqInfo { get; set; }
        public InputFreqInfo IDCFreqInfo { get; set; }
        public ObservableCollection<string> InputFreqList { get; set; }
        /// <summary>
        /// Each get builds a fresh collection; the five names must match the cases of the
        /// InputClkSel switch in the Set methods, otherwise Set stops with a prompt to choose a
        /// clock.
        /// </summary>
        public ObservableCollection<string> InputClkSelList
        {
            get
            {
                return new ObservableCollection<string>() { "AC0", "AC1", "DC0", "DC1", "XTAL" };
            }
        }
        public ObservableCollection<string> CoreSelectList { get { return _coreSelList; } set { _coreSelList = value; } }
        private ObservableCollection<string> _coreSelList = new ObservableCollection<string>();

        public string InputClkSel { get; set; }
        public string OutputFrequency { get; set; }
        public string OutputDelay { get; set; }

        /// <summary>
        /// Chooses Set_MPW6 over Set_MPW5 in the Set handler; stays true until Connect reads the
        /// chip-type register.
        /// </summary>
        private bool _isMPW6 = true;
        public MainWindow()
        {
            _init = true;
            InitializeComponent();
            // Binding to the window itself lets the XAML reach the public properties declared
            // above.
            this.DataContext = this;
            // The manual COM port entry starts hidden and disabled; Connect treats a disabled
            // entry as a request to auto-detect the device.
            ComPortNum.IsEnabled = false;
            ComPortNum.Visibility = Visibility.Hidden;
            ComPortNumLabel.Visibility = Visibility.Hidden;

            _cfg = new Config();
            // Without a valid I2C address the constructor stops before the frequency list is read,
            // leaving _init true.
            if (!GetConfig(ref _cfg))
                return;
            
            DisplayVersion();

            // The file found here must exist for anything else to load; without it the window
            // stays usable only for connecting.
            string freqListFile = GetFreqListFile(_cfgPath);
            if (freqListFile == string.Empty)
            {
                MessageBox.Show(@"Missing EZXO frequency list EZXO_xx file in C:\Users\Public\Documents\Mixed-Signal\Config");
            }
            else
            {
                ComPort = "";
                int core = 0;
                if (File.Exists(freqListFile))
                {
                    try
                    {
                        // Cleared before decoding so the core list is built once from the freshly
                        // filled dictionaries.
                        CoreSelectList.Clear();
                        // Besides returning the rescaled data, Decode fills _blkFreqInfoByCore or
                        // _freqListByCore; the core loops below depend on that side effect.
                        FreqListInfo freqListInfo = Decode(freqListFile);
                        _freqListInfo = freqListInfo;
                        InputFreqInfo ixtalFreqInfo = _freqListInfo.IxtalFreqListInfo;
                        InputFreqInfo iacFreqInfo = _freqListInfo.IacFreqListInfo;
                        InputFreqInfo idcFreqInfo = _freqListInfo.IdcFreqListInfo;
                        IXtalFreqInfo = ixtalFreqInfo;
                        IACFreqInfo = iacFreqInfo;
                        IDCFreqInfo = idcFreqInfo;

                        // Only the crystal input list decides here whether the input frequency is
                        // typed against ranges or picked from a list.
                        if (ixtalFreqInfo.IsBlockFreq)
                        {
                            _inputFreqMhzComboBox.Visibility = Visibility.Hidden;
                            _inputFreqMhzComboBox.IsEnabled = false;

                            _inputFreqTextBox.Visibility = Visibility.Visible;
                            _inputFreqTextBox.IsEnabled = true;

                            string outCham = "Enter frequency within the block of ranges: ";
                            // Entries are already in the "lo:hi" text form Decode produces, so a
                            // range 24 to 26 appears as [24:26].
                            foreach (string range in IXtalFreqInfo.FreqMhz)
                            {
                                outCham += "[" + range + "],";
                            }
                            // Trim removes the trailing comma from the tooltip only; _rangeMsg
                            // keeps it.
                            _inputFreqTextBox.ToolTip = outCham.Trim(new char[] { ',' });
                            _rangeMsg = outCham;
                        }
                        else
                        {
                            _inputFreqMhzComboBox.Visibility = Visibility.Visible;
                            _inputFreqMhzComboBox.IsEnabled = true;

                            _inputFreqTextBox.Visibility = Visibility.Hidden;
                            _inputFreqTextBox.IsEnabled = false;

                            _inputFreqMhzComboBox.ItemsSource = null;
                            InputFreqList = new ObservableCollection<string>(IXtalFreqInfo.FreqMhz);
                            _inputFreqMhzComboBox.ItemsSource = InputFreqList;
                        }

                        // The file-level block flag, separate from the crystal list's own flag,
                        // decides how output frequencies are chosen.
                        if (freqListInfo.IsBlockFreq)
                        {
                            // Core numbers come from the keys of the block dictionary, and the
                            // first key listed becomes the initial selection.
                            foreach (int cr in _blkFreqInfoByCore.Keys)
                            {
                                CoreSelectList.Add(cr.ToString());
                            }
                            if (CoreSelectList.Count > 0)
                            {
                                core = int.Parse(CoreSelectList[0]);
                                _coreComboBox.SelectedIndex = 0;
                            }
                            else
                            {
                                // Returning here leaves _init true, so the frequency-group handler
                                // stays inactive.
                                MessageBox.Show(@"No core defined in the frequency list file.");
                                return;
                            }
                            
                            // Block form has no pick list: the output combo is cleared and hidden,
                            // and the text box takes typed values.
                            OutputFreqListMhz.Clear();
                            _outputFreqMhzComboBox.Visibility = Visibility.Hidden;
                            _outputFreqMhzComboBox.IsEnabled = false;

                            _outputFreqMhzTextBox.Visibility = Visibility.Visible;
                            _outputFreqMhzTextBox.IsEnabled = true;

                            string outCham = "Enter frequency within the block of ranges: ";
                            // HiFreq 0 marks a single frequency, shown as [lo]; others show
                            // [lo-hi]. Entries 10-20 and 50 build "[10-20], [50],".
                            foreach (FreqInfo freqInfo in _blkFreqInfoByCore[core])
                            {
                                if (freqInfo.FreqRange.HiFreq == 0)
                                {
                                    outCham += string.Format("[{0}],", freqInfo.FreqRange.LowFreq);
                                }
                                else
                                {
                                    outCham += string.Format("[{0}-{1}], ", freqInfo.FreqRange.LowFreq, freqInfo.FreqRange.HiFreq);
                                }
                            }
                            _outputFreqMhzTextBox.ToolTip = outCham.Trim(new char[] { ',' });
                            _rangeMsg = outCham;
                        }
                        else
                        {
                            foreach (int cr in _freqListByCore.Keys)
                            {
                                CoreSelectList.Add(cr.ToString());
                            }
                            // ItemsSource is detached and reattached so the combo box re-reads the
                            // refilled core list.
                            _coreComboBox.ItemsSource = null;
                            _coreComboBox.ItemsSource = CoreSelectList;
                            if (CoreSelectList.Count > 0)
                            {
                                core = int.Parse(CoreSelectList[0]);
                                _coreComboBox.SelectedIndex = 0;
                            }
                            else
                            {
                                MessageBox.Show(@"No core defined in the frequency list file.");
                                return;
                            }

                            _outputFreqMhzComboBox.Visibility = Visibility.Visible;
                            _outputFreqMhzComboBox.IsEnabled = true;

                            _outputFreqMhzTextBox.Visibility = Visibility.Hidden;
                            _outputFreqMhzTextBox.IsEnabled = false;

                            OutputFreqListMhz.Clear();

                            List<FreqInfo> freqList;
                            // The core was just taken from this dictionary's keys, so the lookup
                            // finds it; the check still stops construction with a message
                            // otherwise.
                            if (!_freqListByCore.TryGetValue(core, out freqList))
                            {
                                MessageBox.Show(string.Format("There is no frequency list for core {0}", core));
                                return;
                            }

                            // In list form FreqMHz already holds the rescaled value written by
                            // Decode, so the combo shows MHz values directly.
                            foreach (FreqInfo freqInfo in freqList)
                            {
                                OutputFreqListMhz.Add(freqInfo.FreqMHz);
                            }
                            _outputFreqMhzComboBox.ToolTip = "Select frequncy from the list.";
                            _outputFreqMhzComboBox.ItemsSource = null;
                            _outputFreqMhzComboBox.ItemsSource = OutputFreqListMhz;
                        }


                    }
                    catch
                    {
                        // Any exception during decoding or UI setup, such as a non-numeric field,
                        // ends construction here with _init still true.
                        MessageBox.Show("Error in file " + freqListFile);
                        return;
                    }
                }

                // Reached only when loading finished without an early return; from here on the
                // frequency-group handler reacts to selections.
                _init = false;
            }
        }

        private string GetFreqListFile(string path)
        {
            // Returns the first file whose path contains the name, in directory listing order, or
            // an empty string when the folder is missing.
            if (!Directory.Exists(path))
                return string.Empty;
            string[] files = Directory.GetFiles(path);
            foreach (string name in files)
            {
                // The match is on the whole path, so any file whose name contains EZXOFreqList
                // qualifies, whatever its extension.
                if (name.Contains("EZXOFreqList"))
                {
                    return name;
                }
            }

            return string.Empty;
        }

        public bool GetConfig(ref Config cfg)
        {
            string propDef = string.Empty;

            try
            {
                // A relative name, so the file is looked up in the process's current working
                // directory.
                using (System.IO.StreamReader reader = new System.IO.StreamReader("EZXO.json"))
                {
                    propDef = reader.ReadToEnd();
                }
            }
            catch
            {
                MessageBox.Show("Failed to open EZXO.json");
                return false;
            }
            try
            {
                // Deserialize
                dynamic array = JsonConvert.DeserializeObject(propDef);
                // The address is a hex string with an optional 0x prefix: "0x70" becomes "70" and
                // parses to 112. A value above 0xFF or a missing field throws and lands in the
                // catch below.
                cfg.I2CAddr = Convert.ToByte(((string)array.I2CAddr.Value).Replace("0x", string.Empty), 16);
            }
            catch
            {
                MessageBox.Show("Invalid address format in FoutCfg.json file.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads the frequency-list XML and rewrites its numeric text fields with one formula, (x /
        /// 555 - 555) / 100. For "1695525": 1695525 / 555 = 3055, minus 555 is 2500, divided by 100
        /// is 25. Returns the rewritten object.
        /// </summary>
        private FreqListInfo Decode(string fileName)
        {
            int scale = 555;
            FreqListInfo freqListInfo = new FreqListInfo();
            List<String> inFreqInfo = new List<string>();
            List<string> blkFreqInfo = new List<string>();
            List<string> inFreqInfo2 = new List<string>();

            // Deserialize replaces the object created above with the one read from the file.
            Deserialize<FreqListInfo>(ref freqListInfo, fileName);

            InputFreqInfo inFreq = freqListInfo.IxtalFreqListInfo;
            // Block entries are "a:b" or a single "a"; each becomes "lo:hi", a single value
            // turning into "lo:lo". List entries become one number each. The AC and DC lists below
            // go through the same steps.
            if (inFreq.IsBlockFreq)
            {
                foreach (string fRange in inFreq.FreqMhz)
                {
                    string[] vals = fRange.Split(new char[] { ':' });
                    if (vals.Length > 1)
                    {
                        double freqLo = (double.Parse(vals[0]) / scale - scale) / 100.0;
                        double freqHi = (double.Parse(vals[1]) / scale - scale) / 100.0;
                        inFreqInfo.Add(string.Format("{0}:{1}", freqLo, freqHi));
                    }
                    else
                    {
                        double freqLo = (double.Parse(vals[0]) / scale - scale) / 100.0;
                        inFreqInfo.Add(string.Format("{0}:{1}", freqLo, freqLo));
                    }
                }
            }
            else
            {
                foreach (string strFreq in inFreq.FreqMhz)
                {
                    double freq = (double.Parse(strFreq) / scale - scale) / 100.0;
                    inFreqInfo.Add(freq.ToString());
                }
            }
            // The rewritten list replaces the one read from the file, so FreqMhz holds converted
            // values from here on.
            freqListInfo.IxtalFreqListInfo.FreqMhz = inFreqInfo;

            InputFreqInfo inFreq2 = freqListInfo.IacFreqListInfo;
            if (inFreq2.IsBlockFreq)
            {
                foreach (string fRange in inFreq2.FreqMhz)
                {
                    string[] vals = fRange.Split(new char[] { ':' });
                    if (vals.Length > 1)
                    {
                        double freqLo = (double.Parse(vals[0]) / scale - scale) / 100.0;
                        double freqHi = (double.Parse(vals[1]) / scale - scale) / 100.0;
                        inFreqInfo2.Add(string.Format("{0}:{1}", freqLo, freqHi));
                    }
                    else
                    {
                        double freqLo = (double.Parse(vals[0]) / scale - scale) / 100.0;
                        inFreqInfo2.Add(string.Format("{0}:{1}", freqLo, freqLo));
                    }
                }
            }
            else
            {
                foreach (string strFreq in inFreq2.FreqMhz)
                {
                    double freq = (double.Parse(strFreq) / scale - scale) / 100.0;
                    inFreqInfo2.Add(freq.ToString());
                }
            }
            freqListInfo.IacFreqListInfo.FreqMhz = inFreqInfo2;

            InputFreqInfo inFreq3 = freqListInfo.IdcFreqListInfo;
            if (inFreq3.IsBlockFreq)
            {
                foreach (string fRange in inFreq3.FreqMhz)
                {
                    string[] vals = fRange.Split(new char[] { ':' });
                    if (vals.Length > 1)
                    {
                        double freqLo = (double.Parse(vals[0]) / scale - scale) / 100.0;
                        double freqHi = (double.Parse(vals[1]) / scale - scale) / 100.0;
                        blkFreqInfo.Add(string.Format("{0}:{1}", freqLo, freqHi));
                    }
                    else
                    {
                        double freqLo = (double.Parse(vals[0]) / scale - scale) / 100.0;
                        blkFreqInfo.Add(string.Format("{0}:{1}", freqLo, freqLo));
                    }
                }
            }
            else
            {
                foreach (string strFreq in inFreq3.FreqMhz)
                {
                    double freq = (double.Parse(strFreq) / scale - scale) / 100.0;
                    blkFreqInfo.Add(freq.ToString());
                }
            }
            freqListInfo.IdcFreqListInfo.FreqMhz = blkFreqInfo;

            // Block form builds a FreqRange per entry, HiFreq staying 0 when the text has no
            // second value; FreqMHz itself keeps its text as read.
            if (freqListInfo.IsBlockFreq)
            {
                foreach (FreqInfo fInfo in freqListInfo.FreqOpCodeList)
                {
                    BlockFreqRange freqRange = new BlockFreqRange();
                    string[] vals = fInfo.FreqMHz.Split(new char[] { ':' });
                    freqRange.LowFreq = (double.Parse(vals[0]) / scale - scale) / 100.0;
                    freqRange.HiFreq = 0;
                    if (vals.Length > 1)
                        freqRange.HiFreq = (double.Parse(vals[1]) / scale - scale) / 100.0;
                    // These three fields are later parsed as unsigned integers by Set_MPW6, so the
                    // formula must yield whole numbers for them. FREQ_GRP is left unconverted
                    // here.
                    fInfo.Denominator = ((double.Parse(fInfo.Denominator) / scale - scale) / 100.0).ToString();
                    fInfo.LC_AMP_SEL = ((double.Parse(fInfo.LC_AMP_SEL) / scale - scale) / 100.0).ToString();
                    fInfo.LC_CAP_TUNE = ((double.Parse(fInfo.LC_CAP_TUNE) / scale - scale) / 100.0).ToString();
                    fInfo.FreqRange = freqRange;

                    // Entries keep their file order within each core, which is the order in which
                    // Set_MPW6 searches them.
                    if (_blkFreqInfoByCore.ContainsKey(fInfo.CoreNumber))
                    {
                        _blkFreqInfoByCore[fInfo.CoreNumber].Add(fInfo);
                    }
                    else
                    {
                        _blkFreqInfoByCore.Add(fInfo.CoreNumber, new List<FreqInfo>() { fInfo });
                    }
                }
            }
            else
            {
                foreach (FreqInfo fInfo in freqListInfo.FreqOpCodeList)
                {
                    // List form converts FreqMHz in place, so the later lookups compare the typed
                    // frequency against converted values.
                    double freq = (double.Parse(fInfo.FreqMHz) / scale - scale) / 100.0;
                    fInfo.FreqMHz = freq.ToString();
                    fInfo.Denominator = ((double.Parse(fInfo.Denominator) / scale - scale) / 100.0).ToString();
                    fInfo.LC_AMP_SEL = ((double.Parse(fInfo.LC_AMP_SEL) / scale - scale) / 100.0).ToString();
                    fInfo.LC_CAP_TUNE = ((double.Parse(fInfo.LC_CAP_TUNE) / scale - scale) / 100.0).ToString();

                    if (_freqListByCore.ContainsKey(fInfo.CoreNumber))
                    {
                        _freqListByCore[fInfo.CoreNumber].Add(fInfo);
                    }
                    else
                    {
                        _freqListByCore.Add(fInfo.CoreNumber, new List<FreqInfo>() { fInfo });
                    }
                }
            }

            return freqListInfo;
        }

        /// <summary>
        /// Writes the object as XML, overwriting any existing file at fileName.
        /// </summary>
        private void SerializeObject<T>(T fInfo, string fileName)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            using (StreamWriter textWriter = new StreamWriter(fileName, false))
            {
                xmlSerializer.Serialize(textWriter, fInfo);
            }
        }

        /// <summary>
        /// Reads the XML file into a new T and hands it back through fInfo; read or format errors
        /// propagate to the caller.
        /// </summary>
        private void Deserialize<T>(ref T fInfo, string fileName)
        {
            XmlSerializer deserializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            
            using (FileStream myFileStream = System.IO.File.OpenRead(fileName))
            {
                fInfo = (T)deserializer.Deserialize(myFileStream);
            }
        }

        /// <summary>
        /// The caption doubles as the connection state: "Connect" starts a connection, any other
        /// caption disconnects.
        /// </summary>
        private void _connectButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabled while the attempt runs and enabled again on every path below.
            _connectButton.IsEnabled = false;
            if (_connectButton.Content.ToString() == "Connect")
            {
                if (!Connect())
                {
                    _connectButton.IsEnabled = true;
                    // A failed Connect has already shown its own message; this only resets the UI
                    // and state.
                    _outTextBlock.Text = "Disconnected";
                    _connectButton.Content = "Connect";
                    _connectButton.Background = Brushes.Maroon;
                    _cyApi = null;
                    _isConnected = false;
                }
                else
                {
                    //Verify connection
                    bool rtn = false;
                    // Reads the first 12 registers (addresses 0x00-0x2C). The connection counts as
                    // verified if any of them is nonzero. A failed read returns the 0xDEADBEEF
                    // marker, which does not count.
                    for (uint index = 0x0; index < 0xC * 4; index += 4)
                    {
                        uint regVal = Reg_Read(index);
                        if (regVal != 0 && regVal != 0xDEADBEEF)
                        {
                            rtn = true;
                            break;
                        }
                    }

                    // Only a verified connection sets _isConnected, which gates the init-list
                    // replay on core changes.
                    _isConnected = rtn;
                    if (rtn)
                    {
                        _outTextBlock.Text = "Connected";
                        _connectButton.Content = "Disconnect";
                        _connectButton.IsEnabled = true;
                        _connectButton.Background = Brushes.DarkGreen;
                    }
                    else
                    {
                        _connectButton.IsEnabled = true;
                        _outTextBlock.Text = "Disconnected";
                        _connectButton.Content = "Connect";
                        // A link that opens but returns no nonzero register reveals the manual COM
                        // port entry, so the next Connect uses the typed port instead of
                        // auto-detection.
                        ComPortNum.Visibility = Visibility.Visible;
                        ComPortNum.IsEnabled = true;
                        ComPortNumLabel.Visibility = Visibility.Visible;
                        _connectButton.Background = Brushes.Maroon;
                        _cyApi.Disconnect();
                        _cyApi = null;
                    }
                }
            }
            else //Disconnect
            {

                // Disconnecting does not reset _isMPW6 or _foutCfgList; the next Connect sets both
                // again.
                if (_cyApi != null)
                    _cyApi.Disconnect();
                _connectButton.Content = "Connect";
                _connectButton.IsEnabled = true;
                _outTextBlock.Text = "Disconnected";
                _connectButton.Background = Brushes.Maroon;
                _cyApi = null;
                _isConnected = false;
            }
        }

        //Attempt to connect to device automatically else based on provided Com Port number. Returns true if successful, otherwise false.
        public bool Connect()
        {
            int port = 0;
            CY_CHIP_MODE chipMode = CY_CHIP_MODE.UNK;
            try
            {
                // A disabled port entry means auto-detect: GetCyMode reports the chip mode and,
                // for serial mode, the port through its ref argument.
                if (!ComPortNum.IsEnabled)
                {
                    chipMode = Cy_Util.GetCyMode(ref port);
                    if (chipMode == CY_CHIP_MODE.UNK)
                    {
                        MessageBox.Show("Failed to auto detect Cypress device. Please use the device manager and manually check and enter COM Port number and reconnect,");
                        _cyApi = null;
                        return false;
                    }
                    else if (chipMode == CY_CHIP_MODE.SERIAL)
                    {
                        // Serial mode talks through the detected COM port; vendor mode below
                        // passes port 0 instead.
                        ComPort = port.ToString();
                        _cyApi = new CY_I2c();
                        DeviceConfiguration config = new DeviceConfiguration();
                        config.ComPort = (ushort)port;
                        config.I2CAddress = _cfg.I2CAddr;
                        // Every path uses the address from EZXO.json and a bit rate of 400.
                        config.BitRate = 400;
                        if (!_cyApi.Connect(config))
                        {
                            MessageBox.Show("Failed to connect. Make sure device is powered and in i2C serial mode.");
                            _cyApi = null;
                            return false;
                        }
                    }
                    else //vendor mode
                    {
                        _cyApi = new CY_I2c_Vendor();
                        DeviceConfiguration config = new DeviceConfiguration();
                        config.ComPort = 0;
                        config.I2CAddress = _cfg.I2CAddr;
                        config.BitRate = 400;
                        if (!_cyApi.Connect(config))
                        {
                            MessageBox.Show("Failed to connect. Make sure device is powered and in i2C vendor mode.");
                            _cyApi = null;
                            return false;
                        }
                    }
                }
                else
                {
                    if (ComPort == "Auto")
                    {
                        MessageBox.Show("Please enter valid ComPort number.");
                        return false;
                    }
                    // The port number comes from the typed text, not from the ComPort property;
                    // non-numeric text stops here.
                    try
                    {
                        port = int.Parse(ComPortNum.Text);
                    }
                    catch
                    {
                        MessageBox.Show("Invalid ComPort number");
                        return false;
                    }

                    _cyApi = new CY_I2c();
                    DeviceConfiguration config = new DeviceConfiguration();
                    config.ComPort = (ushort)port;
                    config.I2CAddress = _cfg.I2CAddr;
                    config.BitRate = 400;
                    if (!_cyApi.Connect(config))
                    {
                        MessageBox.Show("Failed to connect. Make sure device is powered and in i2C serial mode.");
                        _cyApi = null;
                        return false;
                    }
                }
            }
            catch
            {
                // Any exception from detection or from the link library ends here with false.
                MessageBox.Show("Failed to detect device.");
                return false;
            }

            string cfgFileName = string.Empty;

            cfgFileName = "EZXOInitCfg.xml";
            string initCfgFile = System.IO.Path.Combine(_cfgPath, cfgFileName);
            // Unless SkipInitCfg is set, an existing EZXOInitCfg.xml is written to the selected
            // core and kept in _foutCfgList for later core changes.
            if (!SkipInitCfg)
            {
                if (File.Exists(initCfgFile))
                {
                    List<FOutCfgInfo> cfgList = new List<FOutCfgInfo>();
                    Deserialize<List<FOutCfgInfo>>(ref cfgList, initCfgFile);
                    _foutCfgList = cfgList;
                    LoadInitCfg(cfgList);
                }
            }
            // Read through the selected core's register space, after any init list has been
            // applied.
            _isMPW6 = IsChipTypeMPW6();
            return true;
        }

        /// <summary>
        /// The low nibble of register 0xC8 on the selected core picks the recipe: 0x0, 0xA or 0xB
        /// select Set_MPW5, any other value Set_MPW6. A failed read returns 0xDEADBEEF, whose
        /// nibble 0xF selects Set_MPW6; an unknown core leaves rdVal 0 and selects Set_MPW5.
        /// </summary>
        private bool IsChipTypeMPW6()
        {
            uint regAddr = 0xC8;
            uint rdVal = 0;
            RegisterRead(regAddr, ref rdVal);
            uint chipType = rdVal & 0x0000000F;
            if (chipType == 0x0 || chipType == 0xA || chipType == 0xB)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Shows the first three parts of the executing assembly's version; the revision part is
        /// dropped.
        /// </summary>
        private void DisplayVersion()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            AssemblyName asmName = asm.GetName(false);
            if (asmName != null)
            {
                string asmString = string.Format("{0}.{1}.{2}", asmName.Version.Major, asmName.Version.Minor, asmName.Version.Build);
                _versionTextBlock.Text = "Version: " + asmString;
            }
        }

        /// <summary>
        /// Notifies the static subscribers first, then closes the device link if one is open.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (MainWindow.ClosingWindow != null)
            {
                ClosingWindow();
            }

            if (_cyApi != null)
                _cyApi.Disconnect();
        }

        /// <summary>
        /// Sends the 32-bit payload most significant byte first, so 0x12345678 goes out as 12 34 56
        /// 78. Needs an open link, as it calls through _cyApi, and returns the link's success flag.
        /// </summary>
        public bool Reg_Write(uint regAddr, uint payload)
        {
            System.Byte[] data = new System.Byte[4];
            data[0] = (byte)((payload >> 24) & 0xFF);
            data[1] = (byte)((payload >> 16) & 0xFF);
            data[2] = (byte)((payload >> 8) & 0xFF);
            data[3] = (byte)(payload & 0xFF);

            return _cyApi.WriteReg(regAddr, data);
        }

        /// <summary>
        /// Reads four bytes and reassembles them most significant first, the inverse of Reg_Write;
        /// on a failed read it returns the marker 0xDEADBEEF instead.
        /// </summary>
        public uint Reg_Read(uint regAddr)
        {
            System.Byte[] data = new System.Byte[4];

            if (!_cyApi.ReadReg(regAddr, data, 4))  // Failed to read register
                return 0xDEADBEEF;

            return (uint)((uint)(data[0] << 24) | (uint)(data[1] << 16) | (uint)(data[2] << 8) | data[3]);

        }

        /// <summary>
        /// Queries Windows Plug and Play devices through WMI for one whose DeviceID contains the
        /// given hardware ID and whose Name mentions a COM port, then takes the number from its
        /// Caption, so "... (COM7)" gives 7. Returns 0 when no device matches or the caption holds
        /// no COMn text.
        /// </summary>
        public int GetComPort()
        {
            int port = 0;
            var path = "Win32_PnPEntity";
            ManagementClass win32 = new ManagementClass(path);
            ManagementObjectCollection coll = win32.GetInstances();
            foreach (ManagementObject obj in coll)
            {
                object devid = obj.GetPropertyValue("DeviceID");
                object name = obj.GetPropertyValue("Name");
                if ((devid != null) && devid.ToString().Contains("VID_04B4&PID_0002&MI_00") && name.ToString().Contains("(COM"))
                {
                    string sCaption = obj.GetPropertyValue("Caption") as string ?? string.Empty;
                    if (sCaption != string.Empty)
                    {
                        // Match.ToString gives an empty string on no match, which the check below
                        // turns into a return of 0.
                        string comPort = Regex.Match(sCaption, @"COM\d+").ToString();

                        if (comPort == null || comPort.Trim() == string.Empty)
                            return port;

                        port = int.Parse(Regex.Match(comPort, @"\d+").ToString());
                        return port;
                    }
                }
            }
            return port;
        }

        /// <summary>
        /// Writes each register and value pair to the selected core in list order; a failing write
        /// shows a message and the loop continues. The closing read of register 0 is discarded.
        /// </summary>
        private void LoadInitCfg(List<FOutCfgInfo> cfgList)
        {
            foreach (FOutCfgInfo cfg in cfgList)
            {
                try
                {
                    RegisterWrite(cfg.Id, cfg.Val);
                }
                catch
                {
                    MessageBox.Show(string.Format("Failed register write Reg: 0x{0} value:{1}", cfg.Id, cfg.Val));
                }
            }

            uint tmp = 0;
            RegisterRead(0x00, ref tmp);
        }

        /// <summary>
        /// The core base, core * 0x100, is combined with the offset by OR, so offsets must stay
        /// below 0x100: offset 0x94 on core 3 becomes 0x394. Cores outside 0 to 7 show a message
        /// and leave rdVal unchanged.
        /// </summary>
        public void RegisterRead(uint regAddr, ref uint rdVal)
        {
            uint base_addr = 0x0;
            // Uses the selected core, which is already the new one inside SelectionChanged, and
            // throws if none is selected.
            int core = int.Parse(_coreComboBox.SelectedItem.ToString());
            switch (core)
            {
                case 0:
                    base_addr = 0x0;
                    break;
                case 1:
                    base_addr = 0x100;
                    break;
                case 2:
                    base_addr = 0x200;
                    break;
                case 3:
                    base_addr = 0x300;
                    break;
                case 4:
                    base_addr = 0x400;
                    break;
                case 5:
                    base_addr = 0x500;
                    break;
                case 6:
                    base_addr = 0x600;
                    break;
                case 7:
                    base_addr = 0x700;
                    break;
                default:
                    MessageBox.Show("Unknown core.");
                    return;
            }

            uint reg_addr = regAddr | base_addr;
            rdVal = Reg_Read(reg_addr);
        }

        /// <summary>
        /// Same mapping for an explicit core, used where a register belongs to a core other than
        /// the selected one.
        /// </summary>
        public void RegisterRead(int core, uint regAddr, ref uint rdVal)
        {
            uint base_addr = 0x0;
            switch (core)
            {
                case 0:
                    base_addr = 0x0;
                    break;
                case 1:
                    base_addr = 0x100;
                    break;
                case 2:
                    base_addr = 0x200;
                    break;
                case 3:
                    base_addr = 0x300;
                    break;
                case 4:
                    base_addr = 0x400;
                    break;
                case 5:
                    base_addr = 0x500;
                    break;
                case 6:
                    base_addr = 0x600;
                    break;
                case 7:
                    base_addr = 0x700;
                    break;
                default:
                    MessageBox.Show("Unknown core.");
                    return;
            }

            uint reg_addr = regAddr | base_addr;
            rdVal = Reg_Read(reg_addr);
        }

        /// <summary>
        /// Write counterpart using the selected core; returns false for an unknown core, otherwise
        /// the result of Reg_Write.
        /// </summary>
        public bool RegisterWrite(uint regAddr, uint payload)
        {
            uint base_addr = 0x0;
            int core = int.Parse(_coreComboBox.SelectedItem.ToString());
            switch (core)
            {
                case 0:
                    base_addr = 0x0;
                    break;
                case 1:
                    base_addr = 0x100;
                    break;
                case 2:
                    base_addr = 0x200;
                    break;
                case 3:
                    base_addr = 0x300;
                    break;
                case 4:
                    base_addr = 0x400;
                    break;
                case 5:
                    base_addr = 0x500;
                    break;
                case 6:
                    base_addr = 0x600;
                    break;
                case 7:
                    base_addr = 0x700;
                    break;
                default:
                    MessageBox.Show("Unknown core.");
                    return false;
            }

            uint reg_addr = regAddr | base_addr;
            return Reg_Write(reg_addr, payload);
        }

        /// <summary>
        /// Explicit-core write, used by Set_MPW6 for the register shared by each pair of cores.
        /// </summary>
        public bool RegisterWrite(int core, uint regAddr, uint payload)
        {
            uint base_addr = 0x0;

            switch (core)
            {
                case 0:
                    base_addr = 0x0;
                    break;
                case 1:
                    base_addr = 0x100;
                    break;
                case 2:
                    base_addr = 0x200;
                    break;
                case 3:
                    base_addr = 0x300;
                    break;
                case 4:
                    base_addr = 0x400;
                    break;
                case 5:
                    base_addr = 0x500;
                    break;
                case 6:
                    base_addr = 0x600;
                    break;
                case 7:
                    base_addr = 0x700;
                    break;
                default:
                    MessageBox.Show("Unknown core.");
                    return false;
            }

            uint reg_addr = regAddr | base_addr;
            return Reg_Write(reg_addr, payload);
        }

        /// <summary>
        /// Requires an open link; the recipe follows the chip type read at connect time.
        /// </summary>
        private void _setButton_Click(object sender, RoutedEventArgs e)
        {
            if (_cyApi == null)
            {
                MessageBox.Show("Device not initialized.");
                return;
            }

            if (_isMPW6)
            {
                Set_MPW6();
            }
            else
            {
                Set_MPW5();
            }
        }

        /// <summary>
        /// Programs the selected core for the chosen input clock, input frequency and output
        /// frequency. It reads the current registers, validates the inputs, computes new fields
        /// while keeping unrelated bits, writes ten registers, then pulses the go bit. Every early
        /// return comes before the first write, so a rejected input leaves the device untouched.
        /// </summary>
        private void Set_MPW5()
        {
            uint glbCfgAddr = 0x4;
            // Each reset mask clears only the field this method rewrites: glbCfg bits 0-3 and
            // 20-24, the syn registers' bits 0-3, divCfg bits 0-4.
            uint glbCfgReset = 0xFE0FFFF0;
            uint syn0CfgAddr = 0x10;
            uint syn0CfgReset = 0xFFFFFFF0;
            uint syn1CfgAddr = 0x14;
            uint syn1CfgReset = 0xFFFFFFF0;
            uint syn2CfgAddr = 0x18;
            uint syn2CfgReset = 0xFFFFFFF0;
            uint syn3CfgAddr = 0x1C;
            uint syn3CfgReset = 0xFFFFFFF0;
            uint divCfgAddr = 0x58;
            uint divCfgReset = 0xFFFFFFE0;
            uint synVcoCfgAddr = 0x8;
            uint dllCfgAddr = 0x5C;
            uint frsynCfgAddr = 0x80;
            uint afcCfg2Addr = 0x94;
            // Clears bits 17-18, where the output range code goes.
            uint afcCfg2Mask = 0xFFF9FFFF;

            uint glbCfg = 0x0;
            uint syn0Cfg = 0x0;
            uint syn1Cfg = 0x0;
            uint syn2Cfg = 0x0;
            uint syn3Cfg = 0x0;
            uint divCfg = 0x0;
            uint afcCfg2Val = 0x0;
            // The core taken from the combo text selects the frequency entries; the register calls
            // use SelectedItem.
            int core = int.Parse(_coreComboBox.Text);

            // Current values are read first so the bits outside the masks are written back
            // unchanged.
            RegisterRead(glbCfgAddr, ref glbCfg);
            RegisterRead(syn0CfgAddr, ref syn0Cfg);
            RegisterRead(syn1CfgAddr, ref syn1Cfg);
            RegisterRead(syn2CfgAddr, ref syn2Cfg);
            RegisterRead(syn3CfgAddr, ref syn3Cfg);
            RegisterRead(divCfgAddr, ref divCfg);
            double inputFreq = 0;
            double outputFreq = 0;

            try
            {
                inputFreq = double.Parse(InputFrequency);
                if (inputFreq < 1 || inputFreq > 750)
                {
                    MessageBox.Show("Input frequency out of range. Valid range: 1 - 750");
                    return;
                }
            }
            catch
            {
                MessageBox.Show("Invalid Input Frequency");
                return;
            }

            try
            {
                outputFreq = double.Parse(OutputFrequency);
            }
            catch
            {
                MessageBox.Show("Invalid Output Frequency");
                return;
            }

            bool isFound = false;
            // Only block lists are range-checked here; in list form any parsed output frequency is
            // accepted. An entry with HiFreq 0 accepts any frequency at or above LowFreq.
            if (_freqListInfo.IsBlockFreq)
            {
                foreach (FreqInfo fInfo in _blkFreqInfoByCore[core])
                {
                    if (outputFreq >= fInfo.FreqRange.LowFreq && (outputFreq <= fInfo.FreqRange.HiFreq || fInfo.FreqRange.HiFreq == 0))
                    {
                        isFound = true;
                        break;
                    }
                }
                if (!isFound)
                {
                    MessageBox.Show(@"Output Frequency not within range. " + _rangeMsg);
                    return;
                }
            }

            uint inClkSrcSel = 0;
            uint inClkSrcSelPipeSp = 0;

            // The one-hot select goes to bits 20-24 and its complement's low four bits to bits
            // 0-3, so AC0 (0x1) pairs with 0xE; XTAL, being 0x10, leaves all four low bits set.
            switch (InputClkSel)
            {
                case "AC0":
                    inClkSrcSel = 0x1;  // AC CLOCK 0
                    inClkSrcSelPipeSp = 0xE;
                    break;
                case "AC1":
                    inClkSrcSel = 0x2;  // AC CLOCK 1
                    inClkSrcSelPipeSp = 0xD;
                    break;
                case "DC0":
                    inClkSrcSel = 0x4;  // DC CLOCK 0
                    inClkSrcSelPipeSp = 0xB;
                    break;
                case "DC1":
                    inClkSrcSel = 0x8;  // DC CLOCK 1
                    inClkSrcSelPipeSp = 0x7;
                    break;
                case "XTAL":
                    inClkSrcSel = 0x10; // External Crystal Oscillator Clock
                    inClkSrcSelPipeSp = 0xF;
                    break;
                default:
                    MessageBox.Show("Please select Input Clk");
                    return;
            }

            // For AC1 this is (glbCfg & 0xFE0FFFF0) | 0x200000 | 0xD.
            glbCfg = (glbCfg & glbCfgReset) | (inClkSrcSel << 20) | inClkSrcSelPipeSp;

            // Input prescaler by band: up to 200 MHz divides by 1 (field 0), above 200 and below
            // 400 by 2 (field 1), from 400 by 4 (field 2); all four syn registers get the same
            // field.
            int lfInDivRatio = 0;
            if (inputFreq <= 200)
            {
                syn0Cfg = syn0Cfg & syn0CfgReset;
                syn1Cfg = syn1Cfg & syn1CfgReset;
                syn2Cfg = syn2Cfg & syn2CfgReset;
                syn3Cfg = syn3Cfg & syn3CfgReset;
                lfInDivRatio = (int)(Math.Pow(2, 0));
            }
            else if (inputFreq > 200 && inputFreq < 400)
            {
                syn0Cfg = (syn0Cfg & syn0CfgReset) | 0x1;
                syn1Cfg = (syn1Cfg & syn1CfgReset) | 0x1;
                syn2Cfg = (syn2Cfg & syn2CfgReset) | 0x1;
                syn3Cfg = (syn3Cfg & syn3CfgReset) | 0x1;
                lfInDivRatio = (int)(Math.Pow(2, 1));
            }
            else
            {
                syn0Cfg = (syn0Cfg & syn0CfgReset) | 0x2;
                syn1Cfg = (syn1Cfg & syn1CfgReset) | 0x2;
                syn2Cfg = (syn2Cfg & syn2CfgReset) | 0x2;
                syn3Cfg = (syn3Cfg & syn3CfgReset) | 0x2;
                lfInDivRatio = (int)(Math.Pow(2, 2));
            }

            // Largest exponent n keeping the prescaled input times 2^n at or below 500: 25 MHz
            // gives log2(20) = 4.32, so 4; 750 MHz divided by 4 gives log2(2.67), so 1. It fits
            // the five bits cleared in divCfg.
            uint synOutDiv = (uint)(Math.Floor(Math.Log((500 / (inputFreq / lfInDivRatio)), 2)));
            divCfg = divCfg & divCfgReset;
            divCfg = divCfg | synOutDiv;
            uint lfSynDcoCtrl;
            // Exactly 2 MHz falls through to the last value, since the middle case needs more than
            // 2.
            if (inputFreq < 2)
            {
                lfSynDcoCtrl = 0x18C028B3;
            }
            else if (inputFreq > 2 && inputFreq <= 5)
            {
                lfSynDcoCtrl = 0x38C028B3;
            }
            else
            {
                lfSynDcoCtrl = 0x48C038B3;
            }

            double clkOutFreq; // HF_LF_Syn_Clk_In_Freq
            try
            {
                // FREQ_GRP of the first list entry, which Decode leaves unconverted, is scaled by
                // 1e9, so 5 gives 5e9.
                clkOutFreq = double.Parse(_freqListInfo.FreqOpCodeList[0].FREQ_GRP) * 1e9;
            }
            catch
            {
                MessageBox.Show("Invalid Clock Frequency. Please verify valid value in the frequency list file.");
                return;
            }

            double FPLL_DIV1_postdiv = 8;
            double clkOutDivVal = Math.Pow(2, synOutDiv);
            // The fraction of one eighth of that clock, times 2^32: with FREQ_GRP 5, a 25 MHz
            // input and exponent 4, 25e6 * 16 / 625e6 = 0.64, giving 2748779069.
            uint synPrgmLatCfg1 = (uint)(Math.Round(inputFreq * 1e6 * clkOutDivVal / (clkOutFreq / FPLL_DIV1_postdiv) * Math.Pow(2, 32)));

            RegisterRead(afcCfg2Addr, ref afcCfg2Val);
            afcCfg2Val &= afcCfg2Mask;
            uint dspGen;
            // Output range code: below 250 MHz is 3, 250 up to 500 is 2, 500 up to 1000 is 1, 1000
            // and above 0; it also scales the frequency word by 2^code.
            if (outputFreq < 250)
            {
                dspGen = 0x3;
            }
            else if (outputFreq >= 250 && outputFreq < 500)
            {
                dspGen = 0x2;
            }
            else if (outputFreq >= 500 && outputFreq < 1000)
            {
                dspGen = 0x1;
            }
            else
            {
                dspGen = 0x0;
            }

            afcCfg2Val |= dspGen << 17;

            // With 100 MHz out, 25 MHz in, exponent 4 and code 3: 100e6 / 8 / 400e6 * 8 * 2^32 =
            // 1073741824.
            uint digAfcCfg2 = (uint)(Math.Round(outputFreq * 1e6 / FPLL_DIV1_postdiv / (inputFreq * 1e6 * clkOutDivVal) * Math.Pow(2, dspGen) * Math.Pow(2, 32)));

            RegisterWrite(glbCfgAddr, glbCfg);
            RegisterWrite(syn0CfgAddr, syn0Cfg);
            RegisterWrite(syn1CfgAddr, syn1Cfg);
            RegisterWrite(syn2CfgAddr, syn2Cfg);
            RegisterWrite(syn3CfgAddr, syn3Cfg);
            RegisterWrite(divCfgAddr, divCfg);
            RegisterWrite(synVcoCfgAddr, lfSynDcoCtrl);
            RegisterWrite(dllCfgAddr, synPrgmLatCfg1);
            RegisterWrite(afcCfg2Addr, afcCfg2Val);
            RegisterWrite(frsynCfgAddr, digAfcCfg2);

            //Processor GO bit

            uint stsReg = 0;
            // Bit 12 of register 0xC is the go bit. Both branches first write 0xFF to register 0;
            // a clear bit is then set, while a set bit is cleared and set again, so the bit always
            // ends high after being low.
            RegisterRead(0xC, ref stsReg);
            byte procGoStatus = (byte)((stsReg >> 12) & 0x1);
            if (procGoStatus == 0)
            {
                RegisterWrite(0x0, 0xFF);
                uint newGoBit = stsReg | 0x1000;
                RegisterWrite(0xC, newGoBit);
            }
            else
            {
                RegisterWrite(0x0, 0xFF);
                uint newGoBit = stsReg & (0xFFFFEFFF);
                RegisterWrite(0xC, newGoBit);

                newGoBit |= 0x1000;
                RegisterWrite(0xC, newGoBit);
            }

            // Register 0 then receives 0x1040 and is read back; the value read is discarded.
            RegisterWrite(0x0, 0x1040);
            _outTextBlock.Text = "Success: Set";
            uint tmp = 0;

            RegisterRead(0x00, ref tmp);
        }

        /// <summary>
        /// Follows the Set_MPW5 flow with three differences: the prescaler and divider rules depend
        /// on FREQ_GRP, the output divider comes from the matching list entry instead of frequency
        /// bands, and a CFG3 register shared by each pair of cores is updated too. Again nothing is
        /// written until every check passes.
        /// </summary>
        private void Set_MPW6()
        {
            // Global register
            uint glbCfgAddr = 0x4;
            uint glbCfgReset = 0xFE0FFFF0;

            // syn0 register
            uint syn0CfgAddr = 0x10;
            uint syn0CfgReset = 0xFFFFFFF0;

            // syn1 register
            uint syn1CfgAddr = 0x14;
            uint syn1CfgReset = 0xFFFFFFF0;

            // syn2 register
            uint syn2CfgAddr = 0x18;
            uint syn2CfgReset = 0xFFFFFFF0;

            // syn3 register
            uint syn3CfgAddr = 0x1C;
            uint syn3CfgReset = 0xFFFFFFF0;

            // division register
            uint divCfgAddr = 0x58;
            uint divCfgReset = 0xFFFFFFE0;

            uint synVcoCfgAddr = 0x8;

            uint dllCfgAddr = 0x5C;

            uint frsynCfgAddr = 0x80;

            // CFG2 register
            uint afcCfg2Addr = 0x94;
            // Clears bits 17-18, 21 and 28-29, the fields filled from the entry's divider below.
            uint afcCfg2Mask = 0xCFD9FFFF;

            uint glbCfg = 0x0;
            uint syn0Cfg = 0x0;
            uint syn1Cfg = 0x0;
            uint syn2Cfg = 0x0;
            uint syn3Cfg = 0x0;
            uint divCfg = 0x0;
            uint afcCfg2Val = 0x0;
            uint afcCfg3 = 0x0;
            uint afcCfg3Addr = 0x54;
            int core = int.Parse(_coreComboBox.Text);
            // Cores 2k and 2k+1 share one CFG3 register at the even core's base: core 3 uses
            // offset 0x54 of core 2, that is 0x254.
            int core2 = core;
            if (core % 2 != 0) // Cores 1, 3, 5, 7
            {
                core2 = core - 1;
            }

            RegisterRead(glbCfgAddr, ref glbCfg);
            RegisterRead(syn0CfgAddr, ref syn0Cfg);
            RegisterRead(syn1CfgAddr, ref syn1Cfg);
            RegisterRead(syn2CfgAddr, ref syn2Cfg);
            RegisterRead(syn3CfgAddr, ref syn3Cfg);
            RegisterRead(divCfgAddr, ref divCfg);
            RegisterRead(core2, afcCfg3Addr, ref afcCfg3);

            double inputFreq = 0;
            double outputFreq = 0;

            try
            {
                inputFreq = double.Parse(InputFrequency);
                if (inputFreq < 1 || inputFreq > 750)
                {
                    MessageBox.Show("Input frequency out of range. Valid range: 1 - 750");
                    return;
                }
            }
            catch
            {
                MessageBox.Show("Invalid Input Frequency");
                return;
            }

            try
            {
                outputFreq = double.Parse(OutputFrequency);
            }
            catch
            {
                MessageBox.Show("Invalid Output Frequency");
                return;
            }

            bool isFound = false;
            if (_freqListInfo.IsBlockFreq)
            {
                foreach (FreqInfo fInfo in _blkFreqInfoByCore[core])
                {
                    if (outputFreq >= fInfo.FreqRange.LowFreq && (outputFreq <= fInfo.FreqRange.HiFreq || fInfo.FreqRange.HiFreq == 0))
                    {
                        isFound = true;
                        break;
                    }
                }
                if (!isFound)
                {
                    MessageBox.Show(@"Output Frequency not within range. " + _rangeMsg);
                    return;
                }
            }

            uint inClkSrcSel = 0;
            uint inClkSrcSelPipeSp = 0;

            switch (InputClkSel)
            {
                case "AC0":
                    inClkSrcSel = 0x1;  // AC CLOCK 0
                    inClkSrcSelPipeSp = 0xE;
                    break;
                case "AC1":
                    inClkSrcSel = 0x2;  // AC CLOCK 1
                    inClkSrcSelPipeSp = 0xD;
                    break;
                case "DC0":
                    inClkSrcSel = 0x4;  // DC CLOCK 0
                    inClkSrcSelPipeSp = 0xB;
                    break;
                case "DC1":
                    inClkSrcSel = 0x8;  // DC CLOCK 1
                    inClkSrcSelPipeSp = 0x7;
                    break;
                case "XTAL":
                    inClkSrcSel = 0x10; // External Crystal Oscillator Clock
                    inClkSrcSelPipeSp = 0xF;
                    break;
                default:
                    MessageBox.Show("Please select Input Clk");
                    return;
            }

            glbCfg = (glbCfg & glbCfgReset) | (inClkSrcSel << 20) | inClkSrcSelPipeSp;

            int lfInDivRatio = 0;
            // FREQ_GRP values other than 5, 5.4, 2.5 and 2.7 match no branch, leaving the syn
            // fields as read, lfInDivRatio 0 and synOutDiv 0.
            double startFreqLimit = double.Parse(_freqListInfo.FreqOpCodeList[0].FREQ_GRP);
            // Groups 5 and 5.4 use the same bands as Set_MPW5.
            if (startFreqLimit == 5 || startFreqLimit == 5.4)
            {
                if (inputFreq <= 200)
                {
                    syn0Cfg = syn0Cfg & syn0CfgReset;
                    syn1Cfg = syn1Cfg & syn1CfgReset;
                    syn2Cfg = syn2Cfg & syn2CfgReset;
                    syn3Cfg = syn3Cfg & syn3CfgReset;
                    lfInDivRatio = (int)(Math.Pow(2, 0));
                }
                else if (inputFreq > 200 && inputFreq < 400)
                {
                    syn0Cfg = (syn0Cfg & syn0CfgReset) | 0x1;
                    syn1Cfg = (syn1Cfg & syn1CfgReset) | 0x1;
                    syn2Cfg = (syn2Cfg & syn2CfgReset) | 0x1;
                    syn3Cfg = (syn3Cfg & syn3CfgReset) | 0x1;
                    lfInDivRatio = (int)(Math.Pow(2, 1));
                }
                else
                {
                    syn0Cfg = (syn0Cfg & syn0CfgReset) | 0x2;
                    syn1Cfg = (syn1Cfg & syn1CfgReset) | 0x2;
                    syn2Cfg = (syn2Cfg & syn2CfgReset) | 0x2;
                    syn3Cfg = (syn3Cfg & syn3CfgReset) | 0x2;
                    lfInDivRatio = (int)(Math.Pow(2, 2));
                }
            }
            else if (startFreqLimit == 2.5 || startFreqLimit == 2.7)
            {
                // Groups 2.5 and 2.7 have four bands: up to 100 MHz divides by 1, up to 200 by 2,
                // below 400 by 4, otherwise by 8.
                if (inputFreq <= 100)
                {
                    syn0Cfg = syn0Cfg & syn0CfgReset;
                    syn1Cfg = syn1Cfg & syn1CfgReset;
                    syn2Cfg = syn2Cfg & syn2CfgReset;
                    syn3Cfg = syn3Cfg & syn3CfgReset;
                    lfInDivRatio = (int)(Math.Pow(2, 0));
                }
                else if (inputFreq > 100 && inputFreq <= 200)
                {
                    syn0Cfg = (syn0Cfg & syn0CfgReset) | 0x1;
                    syn1Cfg = (syn1Cfg & syn1CfgReset) | 0x1;
                    syn2Cfg = (syn2Cfg & syn2CfgReset) | 0x1;
                    syn3Cfg = (syn3Cfg & syn3CfgReset) | 0x1;
                    lfInDivRatio = (int)(Math.Pow(2, 1));
                }
                else if (inputFreq > 200 && inputFreq < 400)
                {
                    syn0Cfg = (syn0Cfg & syn0CfgReset) | 0x2;
                    syn1Cfg = (syn1Cfg & syn1CfgReset) | 0x2;
                    syn2Cfg = (syn2Cfg & syn2CfgReset) | 0x2;
                    syn3Cfg = (syn3Cfg & syn3CfgReset) | 0x2;
                    lfInDivRatio = (int)(Math.Pow(2, 2));
                }
                else
                {
                    syn0Cfg = (syn0Cfg & syn0CfgReset) | 0x3;
                    syn1Cfg = (syn1Cfg & syn1CfgReset) | 0x3;
                    syn2Cfg = (syn2Cfg & syn2CfgReset) | 0x3;
                    syn3Cfg = (syn3Cfg & syn3CfgReset) | 0x3;
                    lfInDivRatio = (int)(Math.Pow(2, 3));
                }
            }

            uint synOutDiv = 0;
            if (startFreqLimit == 5 || startFreqLimit == 5.4)
            {
                synOutDiv = (uint)(Math.Floor(Math.Log((500 / (inputFreq / lfInDivRatio)), 2)));
            }
            else if (startFreqLimit == 2.5 || startFreqLimit == 2.7)
            {
                // The lower groups aim at 200 instead of 500: a 150 MHz input prescaled by 2 to 75
                // gives log2(2.67), so 1.
                synOutDiv = (uint)(Math.Floor(Math.Log((200 / (inputFreq / lfInDivRatio)), 2)));
            }

            divCfg = divCfg & divCfgReset;
            divCfg = divCfg | synOutDiv;
            uint lfSynDcoCtrl;
            if (inputFreq < 2)
            {
                lfSynDcoCtrl = 0x18C028B3;
            }
            else if (inputFreq > 2 && inputFreq <= 5)
            {
                lfSynDcoCtrl = 0x38C028B3;
            }
            else
            {
                lfSynDcoCtrl = 0x48C038B3;
            }

            double clkOutFreq; // HF_LF_Syn_Clk_In_Freq
            try
            {
                clkOutFreq = double.Parse(_freqListInfo.FreqOpCodeList[0].FREQ_GRP) * 1e9;
            }
            catch
            {
                MessageBox.Show("Invalid Clock Frequency. Please verify valid value in the frequency list file.");
                return;
            }

            double FPLL_DIV1_postdiv = 8;
            double clkOutDivVal = Math.Pow(2, synOutDiv);
            uint synPrgmLatCfg1 = (uint)(Math.Round(inputFreq * 1e6 * clkOutDivVal / (clkOutFreq / FPLL_DIV1_postdiv) * Math.Pow(2, 32)));

            RegisterRead(afcCfg2Addr, ref afcCfg2Val);
            afcCfg2Val &= afcCfg2Mask;

            uint Conditional_Sampling_Enable = 0;
            uint Disable_CL_FF_Synch = 0;
            uint Digital_AFC_Divider_LS_3bits = 0;
            uint Digital_AFC_Divider_MS_2bits = 0;
            uint divider = 0;

            // Finds the entry for the output frequency to get three control values: Denominator
            // gives divider = Denominator - 1, LC_AMP_SEL the CFG3 sync bit, LC_CAP_TUNE the CFG3
            // field. A value that is not an unsigned integer ends Set with a message.
            isFound = false;
            if (_freqListInfo.IsBlockFreq)
            {
                List<FreqInfo> freqInfos = _blkFreqInfoByCore[core];
                foreach (FreqInfo info in freqInfos)
                {
                    // Unlike the range check above, an entry with HiFreq 0 matches here only when
                    // the output equals LowFreq exactly.
                    double hiFreq = info.FreqRange.HiFreq;
                    double lowFreq = info.FreqRange.LowFreq;
                    try
                    {
                        // Takes the first matching entry.
                        if ((hiFreq == 0 && outputFreq == lowFreq) || (outputFreq >= lowFreq && outputFreq <= hiFreq))
                        {
                            isFound = true;
                            Conditional_Sampling_Enable = uint.Parse(info.Denominator);
                            Disable_CL_FF_Synch = uint.Parse(info.LC_AMP_SEL);
                            Digital_AFC_Divider_MS_2bits = uint.Parse(info.LC_CAP_TUNE);

                            // A denominator of 1 keeps bit 21 clear; any other value sets it.
                            if (Conditional_Sampling_Enable == 1)
                            {
                                Digital_AFC_Divider_LS_3bits = 0x0;
                            }
                            else
                            {
                                Digital_AFC_Divider_LS_3bits = 0x1;
                            }

                            divider = Conditional_Sampling_Enable - 1;
                            break;
                        }
                    }
                    catch
                    {
                        MessageBox.Show("Invalid value detected in freq block " + info.FreqMHz + ". Verify denuminator, LC_AMP_SEL or LC_CAP_TUNE have valid values.");
                        return;
                    }
                }
            }
            else
            {
                List<FreqInfo> freqInfos = _freqListByCore[core];
                foreach (FreqInfo info in freqInfos)
                {
                    double freq = double.Parse(info.FreqMHz);
                    try
                    {
                        // List form needs an exact double match between the typed value and the
                        // converted entry.
                        if (freq == outputFreq)
                        {
                            isFound = true;
                            Conditional_Sampling_Enable = uint.Parse(info.Denominator);
                            Disable_CL_FF_Synch = uint.Parse(info.LC_AMP_SEL);
                            Digital_AFC_Divider_MS_2bits = uint.Parse(info.LC_CAP_TUNE);

                            if (Conditional_Sampling_Enable == 1)
                            {
                                Digital_AFC_Divider_LS_3bits = 0x0;
                            }
                            else
                            {
                                Digital_AFC_Divider_LS_3bits = 0x1;
                            }

                            divider = Conditional_Sampling_Enable - 1;
                            break;
                        }
                    }
                    catch
                    {
                        MessageBox.Show("Invalid value detected in freq block " + info.FreqMHz + ". Verify denuminator, LC_AMP_SEL or LC_CAP_TUNE have valid values.");
                        return;
                    }
                }
            }

            // Also catches a list-form frequency that is not in the core's list, which the earlier
            // check does not cover.
            if (!isFound)
            {
                MessageBox.Show(@"Output Frequency not within range. " + _rangeMsg);
                return;
            }

            // The divider splits into two 2-bit fields: Denominator 6 gives divider 5, so bits
            // 17-18 get 1 and bits 28-29 get 1, and bit 21 is set because the denominator is not
            // 1.
            uint Digital_AFC_Divider_LS_3bits_BF = divider & 3;
            uint Digital_AFC_Divider_MS_2bits_BF = (divider >> 2) & 3;

            afcCfg2Val |= Digital_AFC_Divider_LS_3bits_BF << 17;
            afcCfg2Val |= Digital_AFC_Divider_MS_2bits_BF << 28;

            if (Digital_AFC_Divider_LS_3bits == 1)
                afcCfg2Val |= Digital_AFC_Divider_LS_3bits << 21;

            // Frequency-control word: output frequency over one eighth of the reference times the
            // output divider, multiplied by (divider + 1) and 2^32.
            uint digAfcCfg2 = (uint)(Math.Round(outputFreq * 1e6 / FPLL_DIV1_postdiv / (inputFreq * 1e6 * clkOutDivVal) * (divider + 1) * Math.Pow(2, 32)));

            // Even cores use bits 8-11 of the shared register and odd cores bits 12-15; the sync
            // bit takes the lowest bit of the nibble and LC_CAP_TUNE the three above, so it must
            // stay below 8 to keep out of the partner core's nibble.
            if (core % 2 == 0) // cores 0, 2, 4, 6
            {
                afcCfg3 &= 0xFFFFF0FF;
                afcCfg3 |= (Disable_CL_FF_Synch << 8);
                afcCfg3 |= (Digital_AFC_Divider_MS_2bits << 9);
            }
            else // cores 1, 3, 5, 7
            {
                afcCfg3 &= 0xFFFF0FFF;
                afcCfg3 |= (Disable_CL_FF_Synch << 12);
                afcCfg3 |= (Digital_AFC_Divider_MS_2bits << 13);
            }

            // Same ten writes as Set_MPW5, with the shared CFG3 register written afterwards
            // through the even core.
            RegisterWrite(glbCfgAddr, glbCfg);
            RegisterWrite(syn0CfgAddr, syn0Cfg);
            RegisterWrite(syn1CfgAddr, syn1Cfg);
            RegisterWrite(syn2CfgAddr, syn2Cfg);
            RegisterWrite(syn3CfgAddr, syn3Cfg);
            RegisterWrite(divCfgAddr, divCfg);
            RegisterWrite(synVcoCfgAddr, lfSynDcoCtrl);
            RegisterWrite(dllCfgAddr, synPrgmLatCfg1);
            RegisterWrite(afcCfg2Addr, afcCfg2Val);
            RegisterWrite(frsynCfgAddr, digAfcCfg2);

            //Core_Clk_Sync/CFG3 register
            RegisterWrite(core2, afcCfg3Addr, afcCfg3);

            // Same go-bit sequence as Set_MPW5, ending with 0x1040 written to register 0.
            uint stsReg = 0;
            RegisterRead(0xC, ref stsReg);
            byte procGoStatus = (byte)((stsReg >> 12) & 0x1);
            if (procGoStatus == 0)
            {
                RegisterWrite(0x0, 0xFF);
                uint newGoBit = stsReg | 0x1000;
                RegisterWrite(0xC, newGoBit);
            }
            else
            {
                RegisterWrite(0x0, 0xFF);
                uint newGoBit = stsReg & (0xFFFFEFFF);
                RegisterWrite(0xC, newGoBit);
                newGoBit |= 0x1000;
                RegisterWrite(0xC, newGoBit);
            }

            RegisterWrite(0x00, 0x1040);
            _outTextBlock.Text = "Success: Set";

            uint tmp = 0;
            RegisterRead(0x00, ref tmp);
        }

        private void _ezXOAbout_Click(object sender, RoutedEventArgs e)
        {
            // Opened modelessly, so the main window stays usable.
            About about = new About();
            about.Show();
        }

        /// <summary>
        /// Reloads the fixed EZXOFreqList.xml in the config folder, fills the output list with the
        /// entries whose CoreNumber matches the core text, then replays EZXOInitCfg.xml on the
        /// selected core.
        /// </summary>
        private void _freqGrpComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_init)
                return;

            string freqOpCodeFileName = string.Empty;
            string initCfgFileName = string.Empty;

            freqOpCodeFileName = System.IO.Path.Combine(_cfgPath, "EZXOFreqList.xml");
            initCfgFileName = System.IO.Path.Combine(_cfgPath, "EZXOInitCfg.xml");

            if (File.Exists(freqOpCodeFileName))
            {
                try
                {
                    // Decode appends to the per-core dictionaries, so they are cleared first.
                    _freqListByCore.Clear();
                    _blkFreqInfoByCore.Clear();
                    FreqListInfo freqOpInfo = Decode(freqOpCodeFileName);
                    _freqListInfo = freqOpInfo;
                    OutputFreqListMhz.Clear();
                    foreach (FreqInfo info in freqOpInfo.FreqOpCodeList)
                    {
                        if (info.CoreNumber.ToString() == _coreComboBox.Text)
                            OutputFreqListMhz.Add(info.FreqMHz);
                    }
                    // Asks the ItemsSource binding to read OutputFreqListMhz again.
                    _outputFreqMhzComboBox.GetBindingExpression(ComboBox.ItemsSourceProperty).UpdateTarget();
                }
                catch
                {
                    MessageBox.Show("Error in file " + freqOpCodeFileName);
                    return;
                }
            }
            else
            {
                MessageBox.Show("Missing file: " + freqOpCodeFileName);
                return;
            }

            // The replayed list goes to whichever core is selected when this handler runs.
            if (File.Exists(initCfgFileName))
            {
                List<FOutCfgInfo> cfgList = new List<FOutCfgInfo>();
                Deserialize<List<FOutCfgInfo>>(ref cfgList, initCfgFileName);
                LoadInitCfg(cfgList);
            }
            else
            {
                MessageBox.Show("Missing file: " + initCfgFileName);
            }
        }

        /// <summary>
        /// Replays EZXOInitCfg.xml on the selected core; the status reports failure only when that
        /// file is missing.
        /// </summary>
        private void _defaultButton_Click(object sender, RoutedEventArgs e)
        {
            string cfgFile = string.Empty;
      
            cfgFile = System.IO.Path.Combine(_cfgPath, "EZXOInitCfg.xml");
            if (File.Exists(cfgFile))
            {
                List<FOutCfgInfo> cfgList = new List<FOutCfgInfo>();
                Deserialize<List<FOutCfgInfo>>(ref cfgList, cfgFile);
                LoadInitCfg(cfgList);
                _outTextBlock.Text = "Success: Set Default Config";
            }
            else
                _outTextBlock.Text = "Failed: Set Default Config";
        }

        /// <summary>
        /// Lets the user pick an XML register list, starting in InitImageFiles under the working
        /// directory when it exists, and writes it to the selected core. Cancel returns silently; a
        /// file that fails to load reports failure, while failed single writes are reported by
        /// LoadInitCfg and still end with the success text.
        /// </summary>
        private void _loadInitCfg_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_cyApi == null)
                {
                    MessageBox.Show("Must be connected before loading the initial configuration.");
                    _outTextBlock.Text = "Load Init. Config: Failed";
                    return;
                }

                string path = System.IO.Directory.GetCurrentDirectory();
                string temp = System.IO.Path.Combine(path, "InitImageFiles");

                // Configure open file dialog box
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.InitialDirectory = System.IO.Directory.Exists(temp) ? temp : "C:\\";
                openFileDialog.Filter = "xml files(*.xml)|*.xml";

                bool? result = openFileDialog.ShowDialog();

                if (result == false)
                    return;

                string fileName = openFileDialog.FileName;

                //Read in file
                List<FOutCfgInfo> cfgList = new List<FOutCfgInfo>();
                Deserialize<List<FOutCfgInfo>>(ref cfgList, fileName);

                LoadInitCfg(cfgList);
            }
            catch
            {
                MessageBox.Show("Failed to open file.");
                _outTextBlock.Text = "Load Init. Config: Failed";
                return;
            }

            _outTextBlock.Text = "Success: Config loaded";
        }

        /// <summary>
        /// Parses a comma-separated register map: a row whose first column is "Name" is a header,
        /// rows with an empty second or third column are skipped, and the others give register and
        /// value in hex, as in "X, 1C, FFFFFFF0". The list is saved as FoutInitCfg.xml in the
        /// config folder, then written to the selected core.
        /// </summary>
        private bool ParseRegMapFileAndLoad(string fileName)
        {
            Dictionary<uint, uint> dict = new Dictionary<uint, uint>();
            StreamReader reader = null;
            List<FOutCfgInfo> cfgList = new List<FOutCfgInfo>();
            try
            {
                reader = new StreamReader(fileName);
                string line = string.Empty;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] tokens = line.Split(new char[] { ',' });
                    if (tokens[0].Trim() == "Name")
                    {
                        continue;
                    }
                    uint id = 0;
                    uint val = 0;
                    try
                    {
                        // A row with fewer than three columns or a non-hex value throws here and
                        // returns false before any register is written.
                        if (tokens[1].Trim() == string.Empty || tokens[2].Trim() == string.Empty)
                        {
                            continue;
                        }

                        id = Convert.ToUInt32(tokens[1].Trim(), 16);
                        val = Convert.ToUInt32(tokens[2].Trim(), 16);
                        FOutCfgInfo cfg = new FOutCfgInfo();
                        cfg.Id = id;
                        cfg.Val = val;
                        cfgList.Add(cfg);
                    }
                    catch
                    {
                        MessageBox.Show("Invalid Init config content. ");
                        return false;
                    }
                }

                string initCfgFileName = "FoutInitCfg.xml";
                string initCfgFile = System.IO.Path.Combine(_cfgPath, initCfgFileName);
                SerializeObject<List<FOutCfgInfo>>(cfgList, initCfgFile);

                reader.Close();
            }
            catch
            {
                MessageBox.Show("Failed to open file " + fileName + ".");
                if (reader != null)
                    reader.Close();
                return false;
            }

            // Failed writes are reported one by one without stopping the loop, as in LoadInitCfg.
            foreach (FOutCfgInfo cfg in cfgList)
            {
                try
                {
                    RegisterWrite(cfg.Id, cfg.Val);
                }
                catch
                {
                    MessageBox.Show(string.Format("Failed register write Reg: 0x{0:X4} value: 0x{1:X8}", cfg.Id, cfg.Val));
                }
            }

            uint tmp = 0;
            RegisterRead(0x00, ref tmp);

            return true;
        }

        /// <summary>
        /// When connected with a remembered init list and SkipInitCfg off, the list is replayed on
        /// the new core, which RegisterWrite already sees as selected. The range tooltip or output
        /// list is then rebuilt from that core's entries; a core missing from the dictionary in use
        /// throws KeyNotFoundException.
        /// </summary>
        private void _coreComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int core = int.Parse(_coreComboBox.SelectedItem.ToString());

            if(_isConnected && _foutCfgList != null)
            {
                if (!SkipInitCfg)
                {
                    LoadInitCfg(_foutCfgList);
                }
            }

            if (_freqListInfo.IsBlockFreq)
            {
                string outCham = string.Empty;
                foreach (FreqInfo freqInfo in _blkFreqInfoByCore[core])
                {
                    if (freqInfo.FreqRange.HiFreq == 0)
                    {
                        outCham += string.Format("[{0}],", freqInfo.FreqRange.LowFreq);
                    }
                    else
                    {
                        outCham += string.Format("[{0}-{1}], ", freqInfo.FreqRange.LowFreq, freqInfo.FreqRange.HiFreq);
                    }
                }
                _outputFreqMhzTextBox.ToolTip = outCham.Trim(new char[] { ',' });
                _rangeMsg = outCham;
            }
            else
            {
                // ItemsSource is detached while the shared collection is refilled, then reattached
                // so the combo shows the new core's list.
                _outputFreqMhzComboBox.ItemsSource = null;
                OutputFreqListMhz.Clear();
                foreach (FreqInfo freqInfo in _freqListByCore[core])
                {
                    OutputFreqListMhz.Add(freqInfo.FreqMHz);
                }
                _outputFreqMhzComboBox.ItemsSource = OutputFreqListMhz;
            }
        }
    }
}
