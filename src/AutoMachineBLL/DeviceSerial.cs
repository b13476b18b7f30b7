/*
 * Manages a set of serial ports described by ConfigSerial. DoInit builds a SerialPort for each
 * active SerialItem and stores it both in Serials under the item's SerialName and in the item's
 * Tag. DoStart then subscribes the receive handler and opens each port, so DoInit must run first.
 * Incoming data is matched back to its SerialItem through Tag, read once the byte count stops
 * changing, formatted as hex or text into DataReceive, and handed asynchronously to SerialHandal.
 * SerialSend writes hex or text to the port looked up by name.
 */
using AutoMachineModel;
using System;
using System.Collections;
using System.ComponentModel;
using System.IO.Ports;
using System.Threading;
using System.Collections.Concurrent;
using System.Text;
using AutoMachineDAL;

namespace AutoMachineBLL
{
    public class DeviceSerial : Device
    {
        //存储多个材料解析设备端口
        public SortedList Serials = new SortedList();
        private delegate void delegate_serial_receive(SerialItem serialItem);
        /// <summary>
        /// Last byte count seen by ReadPort. Seria_DataReceived resets it to 0 before each read so
        /// a new message starts counting from zero.
        /// </summary>
        int uartRxFlag = 0;

        /// <summary>
        /// 集成多个材料解析端口实例
        /// </summary>
        /// <param name="config">端口配置实例</param>
        public DeviceSerial(ConfigSerial config)
        {
            this.Config = config;
        }

        private ConfigSerial Config { get; set; }
        public override void DoInit()
        {
            try
            {
                // Clearing first lets DoInit be repeated without a duplicate-key exception from
                // Add. Ports already in the list are not closed here.
                Serials.Clear();
                foreach (var item in Config.SerialItems)
                {
                    if (!item.IsActive) continue;
                    SerialPort serial = new SerialPort();
                    {
                        serial.PortName = item.ComePort;
                        serial.BaudRate = item.BaudRate;
                        // StopBits is stored as text holding the enum's numeric value, so "1"
                        // gives StopBits.One. Parity is parsed by enum name, for example "None". A
                        // bad value throws, and the catch then stops creating the remaining ports.
                        serial.StopBits = (StopBits)int.Parse(item.StopBits);
                        serial.Parity = (Parity)Enum.Parse(typeof(Parity), item.Parity);
                        serial.DataBits = item.DataBits;
                        serial.ReceivedBytesThreshold = item.ReceivedBytesThreshold;
                        serial.ReadTimeout = item.ReadTimeout;
                        serial.WriteTimeout = item.WriteTimeout;
                    }
                    item.PropertyChanged += Item_PropertyChanged;
                    item.Tag = serial;
                    // A duplicate SerialName makes Add throw, which also ends the loop for the
                    // items after it.
                    Serials.Add(item.SerialName, serial);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }
        }
        public override void DoStart()
        {
            try
            {
                // Ports open in sorted SerialName order. If one Open throws, for example because
                // the port is busy, the ports after it stay closed and are not marked connected.
                IDictionaryEnumerator readenum = Serials.GetEnumerator();
                while (readenum.MoveNext())
                {
                    SerialPort serial = readenum.Value as SerialPort;
                    serial.DataReceived += Seria_DataReceived;
                    serial.Open();
                    // Finds the SerialItem that owns this port through the Tag set in DoInit and
                    // marks it connected.
                    foreach (var item in Config.SerialItems)
                    {
                        if (item.Tag == serial)
                        {
                            if (serial == (SerialPort)item.Tag) { item.IsConnected = true; }
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }
        }
        public override void DoStop()
        {
            try
            {
                IDictionaryEnumerator readenum = Serials.GetEnumerator();

                while (readenum.MoveNext())
                {
                    SerialPort serial = readenum.Value as SerialPort;
                    // Unsubscribing before Close means a later DoStart attaches the handler again
                    // only once, not twice.
                    serial.DataReceived -= Seria_DataReceived;
                    serial.Close();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }
        }
        public override void DoRelease()
        {
            try
            {
                IDictionaryEnumerator readenum = Serials.GetEnumerator();

                while (readenum.MoveNext())
                {
                    SerialPort serial = readenum.Value as SerialPort;
                    // Ports are disposed but left in Serials. A later DoInit clears the list and
                    // builds new ones.
                    serial.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }
        }
        public override string DeviceType
        {
            get
            {
                return "DeviceSerial";
            }
        }
        public override string ToString()
        {
            return DeviceType;
        }

        private void Seria_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // DataReceived can fire on different threads for different ports. The lock makes
            // handlers run one at a time and protects the shared uartRxFlag.
            lock (this)
            {
                SerialPort sp = (SerialPort)sender;
                byte[] recBuffer = null;

                foreach (var item in Config.SerialItems)
                {
                    uartRxFlag = 0;
                    //如果材料解析不活跃
                    if (!item.IsActive)
                        continue;
                    // Only the item whose Tag is this port is handled. The break ends the search
                    // whether or not CallReceive was set.
                    if (item.Tag == sp)
                    {
                        if (item.CallReceive)
                        {
                            item.DataReceive = string.Empty;

                            // ReadPort polls until the byte count is the same across a 100 ms
                            // wait, so a message arriving in pieces is read as one block. A count
                            // of 0 means there is nothing to read.
                            int bytes = ReadPort(sp);
                            if (bytes == 0)
                                continue;
                            uartRxFlag = 0;
                            recBuffer = new byte[bytes];
                            sp.Read(recBuffer, 0, recBuffer.Length);

                            // Hex mode turns bytes 0x0A 0xFF into "0A FF ". Text mode decodes with
                            // Encoding.Default. Either way DataReceive ends with CR LF.
                            if (item.IsHex)
                            {
                                //依次读取串口数据
                                foreach (byte b in recBuffer)
                                {
                                    //把串口数据转换为十六进制字符串数据
                                    item.DataReceive += b.ToString("X2") + " ";
                                }
                                item.DataReceive += "\r\n";
                            }
                            else
                            {
                                item.DataReceive += Encoding.Default.GetString(recBuffer, 0, recBuffer.Length);
                                item.DataReceive += "\r\n";
                            }                         
                            Async_SerialReceive(item);
                        }
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Example: with uartRxFlag 0, the first call sees 5 bytes, stores 5 and waits. The
        /// recursive call sees 8, stores 8 and waits. The next call sees 8 again and stops, so the
        /// result is 8. The value comes back through uartRxFlag, which each nested call updates,
        /// not through the recursive return value.
        /// </summary>
        private int ReadPort(SerialPort port)
        {
            int bytes = port.BytesToRead;
            if (bytes != uartRxFlag)
            {
                uartRxFlag = bytes;
                Thread.Sleep(100);
                ReadPort(port);
            }
            return uartRxFlag;


        }

        public void Async_SerialReceive(SerialItem serialItem)
        {
            // BeginInvoke runs SerialHandal.Instance.SerialReceive on a thread-pool thread, so the
            // port handler returns without waiting for it.
            delegate_serial_receive dev = new delegate_serial_receive(SerialHandal.Instance.SerialReceive);
            dev.BeginInvoke(serialItem, null, dev);
        }
       
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        public void SerialSend(SerialItem serialItem, string sendStr)
        {
            // Ports exist only for items that were active when DoInit ran. The port is looked up
            // by SerialName.
            SerialPort serial = (SerialPort)Serials[serialItem.SerialName];
            if (!serial.IsOpen) return;

            // Both buffers are cleared before each send, so unread incoming bytes are dropped.
            serial.DiscardInBuffer();
            serial.DiscardOutBuffer();
            if (serialItem.IsHex)
            {
                // Hex mode turns "01 A2" into the bytes 0x01 0xA2. A null result from an invalid
                // hex digit means nothing is sent.
                byte[] @sbyte = new byte[sendStr.Length / 2];
                @sbyte = HexStringToByteArray(sendStr);
                if (@sbyte != null)
                    serial.Write(@sbyte, 0, @sbyte.Length); ;
            }
            else
            {
                byte[] @sbyte = new byte[sendStr.Length];
                @sbyte = Encoding.Default.GetBytes(sendStr);
                serial.Write(@sbyte, 0, @sbyte.Length);
            }
        }
        /// <summary>
        /// 字符串数组转换为十六进制
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        private byte[] HexStringToByteArray(string hexString)
        {
            try
            {
                // Spaces are removed, and an odd length gets a trailing space so the last pair
                // holds a single digit. For example "ABC" becomes "ABC ", giving the pairs "AB"
                // and "C ", which yield 0xAB and 0x0C. An invalid digit throws; the exception is
                // logged and null is returned.
                hexString = hexString.Replace(" ", "");
                if ((hexString.Length % 2) != 0)
                    hexString += " ";
                byte[] returnBytes = new byte[hexString.Length / 2];
                for (int i = 0; i < returnBytes.Length; i++)
                    returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2).Replace(" ", ""), 16);
                return returnBytes;

            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
                return null;
            }

        }
    }
}
