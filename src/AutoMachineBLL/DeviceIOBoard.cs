/*
 * Opens and closes the IOC0640 IO board through its library and holds 16-entry input and output
 * state arrays for other code to read and write; start and stop do nothing.
 */
using System;
using AutoMachineDAL;
using csIOC0640;

namespace AutoMachineBLL
{
    /// <summary>
    /// IO卡（雷赛 IOC0640）
    /// </summary>
    public class DeviceIOBoard : Device
    {
        /// <summary>输入状态（IOBoardHandle 轮询时更新）</summary>
        public bool[] InPut { get; set; } = new bool[16];
        public bool[] Output { get; set; } = new bool[16];

        public override void DoInit()
        {
            try
            {
                // A return of zero or less counts as failure, but it is only logged, so DoInit
                // returns normally and the caller is not told.
                if (IOC0640.ioc_board_init() <= 0)
                    LogHelper.WriteErrorLog(new Exception("IO卡初始化失败"));
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }
        }
        public override void DoStart() { }
        public override void DoStop() { }
        public override void DoRelease()
        {
            try
            {
                IOC0640.ioc_board_close();
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }
        }

        public override string DeviceType
        {
            get { return "DeviceIOBoard"; }
        }
        public override string ToString()
        {
            return DeviceType;
        }
    }
}
