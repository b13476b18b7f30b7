using System;
using AutoMachineModel;

namespace AutoMachineDAL
{
    /// <summary>
    /// 串口帮助：发送委托由 SerialHandal 绑定
    /// </summary>
    public class SerialHelper
    {
        public static SerialHelper Instance { get; } = new SerialHelper();
        private SerialHelper() { }

        /// <summary>
        /// 串口发送（串口项，发送内容）
        /// </summary>
        public Action<SerialItem, string> DelSerialSend;
    }
}
