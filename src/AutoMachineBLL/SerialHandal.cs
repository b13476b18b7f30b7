/*
 * Routes serial traffic. Received data is announced through Evt_SerialReceive and then dispatched
 * by machine name and port name. Outgoing data is forwarded to DeviceManager's serial device. The
 * constructor subscribes SerialSend to SerialHelper's DelSerialSend, so sends requested there
 * reach the device layer. For the charge box test, a port named 充电盒 that receives text containing
 * 开始测试 runs vision job "2".
 */
using AutoMachineDAL;
using AutoMachineModel;
using System;
using System.Linq;

namespace AutoMachineBLL
{
    public class SerialHandal
    {
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        private SerialHandal()
        {
            //绑定串口事件
            SerialHelper.Instance.DelSerialSend += SerialSend;
        }
        #endregion

        #region COM口信息
        /// <summary>
        /// 获取COM口配置对象
        /// </summary>
        public ConfigSerial Config
        {
            get { return ConfigManager.Instance.ConfigSerial; }
        }

        #endregion

        #region 全局可变对象及委托定义
        public static SerialHandal Instance { get; } = new SerialHandal();

        #endregion

        #region 通讯相关业务操作
        #region 接收数据事件及触发
        /// <summary>
        /// 接收数据事件
        /// </summary>
        public delegate void DelSerialReceive(string SerialName);
        /// <summary>
        /// 接收数据事件
        /// </summary>
        public event DelSerialReceive Evt_SerialReceive;

        /// <summary>
        /// 触发接收数据事件，进行相关判断后执行
        /// </summary>
        /// <param name="serialItem"></param>
        public void SerialReceive(SerialItem serialItem)
        {
            // Null or empty payloads are dropped before the event fires.
            if (string.IsNullOrEmpty(serialItem.DataReceive)) return;

            // The event text joins port, name and payload, e.g. "COM3 充电盒   接收：开始测试".
            Evt_SerialReceive.Invoke(serialItem.ComePort + " " + serialItem.SerialName + "   接收：" + serialItem.DataReceive);

            // Only machine 充电盒测试 has a handler; other machine names are announced but not acted
            // on.
            switch (serialItem.MachineName)
            {
                case "充电盒测试":
                    ChargeBoxSerialReceive(serialItem);
                    break;
            }
        }

        #endregion

        #region 自动上下料机

        #region 电池模组充电盒测试
        public void ChargeBoxSerialReceive(SerialItem serialItem)
        {
            switch (serialItem.SerialName)
            {
                case "充电盒":
                    // A substring match, so any payload containing 开始测试 starts the vision job.
                    if (serialItem.DataReceive.Contains("开始测试"))
                    {
                        VisionHandle.Instance.VisionTest(ConfigVision.GetVisionJobByName("2"));
                    }
                    break;
            }
        }
        #endregion
        

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="serialItem"></param>
        /// <param name="sendStr"></param>
        public void SerialSend(SerialItem serialItem, string sendStr)
        {
            // Calls from SerialHelper's DelSerialSend arrive here through the constructor
            // subscription.
            DeviceManager.Instance.DeviceSerial.SerialSend(serialItem, sendStr);
        }
        #endregion
        #endregion
    }
}
