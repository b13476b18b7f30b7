/*
 * Wraps a SiemensPlcHelper client as a Device, so that the device lifecycle (init, start, stop,
 * release) drives the PLC connections listed in the ConfigPlcSiemens passed to the constructor.
 * DoInit hands the configured PLC list to the client and subscribes to its value-change event,
 * which passes each changed PlcItem on to SiemensPLCHandle.Instance. DoStart then starts the same
 * list. Each lifecycle step catches its exceptions and writes them to the error log instead of
 * rethrowing, so callers get no failure signal.
 */
using AutoMachineDAL;
using AutoMachineModel;
using System;
using System.Runtime.Remoting.Messaging;
using HalconDotNet;

namespace AutoMachineBLL
{
    /// <summary>
    /// 西门子PLC
    /// </summary>
    public class DevicePlcSiemens : Device
    {
        /// <summary>
        /// PLC配置文件
        /// </summary>
        private ConfigPlcSiemens ConfigSiemens { get; set; }

        /// <summary>
        /// plc客户端对象
        /// </summary>
        public SiemensPlcHelper SiemensPlcClient = new SiemensPlcHelper();

        /// <summary>
        /// 关闭属性
        /// </summary>
        private bool IsClose { set; get; }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="config">PLC配置</param>
        public DevicePlcSiemens(ConfigPlcSiemens config)
        {
            ConfigSiemens = config;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public override void DoInit()
        {
            try
            {
                // If the client's DoInit throws, the subscription below is skipped and changes
                // never reach SiemensPLCHandle. Each successful call adds one more subscription to
                // the event.
                SiemensPlcClient.DoInit(ConfigSiemens.AllSimensPLC);
                SiemensPlcClient.PLC_ValueChanged += PlcClient_PlcValueChanged;
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// plc值发生改变
        /// </summary>
        private void PlcClient_PlcValueChanged(PlcItem plc, object value)
        {
            // Only the item is passed on; the new value supplied by the event is dropped here.
            SiemensPLCHandle.Instance.PlcValueChange(plc);
        }

        /// <summary>
        /// 开始
        /// </summary>
        public override void DoStart()
        {
            try
            {
                SiemensPlcClient.DoStart(ConfigSiemens.AllSimensPLC);
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }
        }

		/// <summary>
		/// 停止
		/// </summary>
		public override void DoStop()
		{
            try
            {
                SiemensPlcClient.DoStop();
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }
		}

		/// <summary>
		/// 释放
		/// </summary>
		public override void DoRelease()
		{
            try
            {
                SiemensPlcClient.DoRelease();
                // Set only after the client's DoRelease returns without throwing.
                IsClose = true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }
		}

        public override string DeviceType
        {
            get { return "DevicePLC"; }
        }

        public override string ToString()
        {
            return DeviceType;
        }

    }
}
