/*
 * Serial port list bound to the UI; Save writes it to Config/ConfigSerial.xml, and with no file
 * the list starts empty.
 */
using System.ComponentModel;
using AutoMachineModel;

namespace AutoMachineDAL
{
    /// <summary>
    /// 串口配置
    /// </summary>
    public class ConfigSerial
    {
        public BindingList<SerialItem> SerialItems { get; set; } = new BindingList<SerialItem>();

        public void Save() { ConfigManager.Save(this); }
    }
}
