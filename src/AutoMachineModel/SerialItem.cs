/*
 * Holds one serial port's configuration and runtime state, and raises PropertyChanged on every
 * property set so that bound views refresh. Settings round-trip through XML serialization.
 * Connection state, received data and the bound port object are marked XmlIgnore, so they exist
 * only while the program runs.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace AutoMachineModel
{
    /// <summary>
    /// COM口配置
    /// </summary>
    public class SerialItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Assigns and notifies without comparing old and new values, so setting the same value
        /// still raises the event; CallerMemberName supplies the property name, so it must be
        /// called directly from the property setter.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private string serialName = "";
        private string comePort = "COM1";
        private int baudRate = 9600;
        /// <summary>
        /// Stop bits and parity are stored as text and not as enum types; the defaults describe a
        /// port at 9600 baud with 8 data bits, one stop bit and no parity.
        /// </summary>
        private string stopBits = "1";
        private string parity = "None";
        private int dataBits = 8;
        private int receivedBytesThreshold = 1;
        private int readTimeout = 500;
        private int writeTimeout = 500;
        private bool isActive;
        private bool isConnected;
        /// <summary>
        /// callReceive starts true, while isActive, isConnected and isHex start false.
        /// </summary>
        private bool callReceive = true;
        private bool isHex;
        private string dataReceive = "";
        private string machineName = "";

        public string SerialName { get => serialName; set => Set(ref serialName, value); }
        public string ComePort { get => comePort; set => Set(ref comePort, value); }
        public int BaudRate { get => baudRate; set => Set(ref baudRate, value); }
        /// <summary>停止位（StopBits 枚举的数值，如 "1"）</summary>
        public string StopBits { get => stopBits; set => Set(ref stopBits, value); }
        /// <summary>校验（Parity 枚举名，如 "None"）</summary>
        public string Parity { get => parity; set => Set(ref parity, value); }
        public int DataBits { get => dataBits; set => Set(ref dataBits, value); }
        public int ReceivedBytesThreshold { get => receivedBytesThreshold; set => Set(ref receivedBytesThreshold, value); }
        public int ReadTimeout { get => readTimeout; set => Set(ref readTimeout, value); }
        public int WriteTimeout { get => writeTimeout; set => Set(ref writeTimeout, value); }
        public bool IsActive { get => isActive; set => Set(ref isActive, value); }
        public bool CallReceive { get => callReceive; set => Set(ref callReceive, value); }
        public bool IsHex { get => isHex; set => Set(ref isHex, value); }
        public string MachineName { get => machineName; set => Set(ref machineName, value); }

        /// <summary>
        /// Excluded from XML, so a configuration loaded from file starts with IsConnected at its
        /// default of false.
        /// </summary>
        [XmlIgnore]
        public bool IsConnected { get => isConnected; set => Set(ref isConnected, value); }
        [XmlIgnore]
        public string DataReceive { get => dataReceive; set => Set(ref dataReceive, value); }
        /// <summary>运行时绑定的 SerialPort</summary>
        [XmlIgnore]
        public object Tag { get; set; }
    }
}
