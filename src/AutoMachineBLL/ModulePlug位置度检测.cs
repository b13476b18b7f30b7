/*
 * Runs the vision job named plug位置度检测, judges one result from its tools and records it. A failed
 * template match or plug-presence check returns the no-product code before any counting. Otherwise
 * the circle geometry is checked and the station's totals in BadStatistics are incremented. NG
 * counts and the alarm are updated only when In.安全光栅 is false. The window is then saved as an
 * image and a CSV row is written. Any exception in this sequence is logged as an early alarm and
 * returned as NG.
 */
using AutoMachineDAL;
using AutoMachineModel;
using System;
using System.IO;
using HalconDotNet;
namespace AutoMachineBLL
{
    public class ModulePlug位置度检测
    {
        private ModulePlug位置度检测() { }

        private static ModulePlug位置度检测 instance = new ModulePlug位置度检测();
        public delegate void DelModulePlugShow(string Size);
        /// <summary>
        /// Receives the centre distance, formatted to four decimals, after each completed run.
        /// </summary>
        public DelModulePlugShow DelShowMeasureData;
        public static ModulePlug位置度检测 Instance
        {
            get
            {
                return instance;
            }
        }

        public int ModulePlug位置度测试()
        {
            try
            {
                double PixelAccuracy = ConfigManager.Instance.ConfigSave.PixelAccuracy;
                // A single-element array holding the one inspection result; it starts as pass and
                // is only ever cleared.
                bool[] IsResultInspection = new bool[] { true};

                VisionJob ModulePlugJob = ConfigVision.GetVisionJobByName("plug位置度检测");
                VisionHandle.Instance.JobExe(ModulePlugJob);

                VisionTool ToolMatch = ConfigVision.GetVisionToolByName(ModulePlugJob, "匹配");
                VisionTool ToolPlugOut = ConfigVision.GetVisionToolByName(ModulePlugJob, "外圆");
                VisionTool ToolPlugIn = ConfigVision.GetVisionToolByName(ModulePlugJob, "内圆");
                VisionTool ToolPlugRow = ConfigVision.GetVisionToolByName(ModulePlugJob, "圆心距");
                VisionTool ToolPlug = ConfigVision.GetVisionToolByName(ModulePlugJob, "Plug有无");
                ModulePlugJob.hwim.DispImage(ModulePlugJob.hwim.Image);
                //模板匹配失败和plug有无不匹配
                if (!ToolMatch.IsSuccess ||  !ToolPlug.IsSuccess)
                {
                    // Returns before statistics, image and CSV, so a missing product is not
                    // counted.
                    return (int)ErrorCode.未收到产品;
                }
                //外径、内径和圆心距均匹配成功
                if (ToolPlugOut.IsSuccess && ToolPlugIn.IsSuccess && ToolPlugRow.IsSuccess)
                {
                    //外径圆心到内径圆心距离的2倍+工装误差0.25*2毫米，小于外径圆心加上圆心距，1个检测结果
                    if ((2.47 / PixelAccuracy) - ToolPlugIn.outRadius + 0.5 < ToolPlugRow.outSize)
                    {
                        // 2.47 / PixelAccuracy expresses that length in pixels, the units of
                        // outRadius and outSize. With PixelAccuracy 0.01 it is 247, so for an
                        // inner radius of 100 the check fails when the centre distance exceeds 247
                        // - 100 + 0.5 = 147.5.
                        IsResultInspection[0] = false;
                    }
                    HObject hObject;
                    //外径圆，测量外径
                    HOperatorSet.GenCircle(out hObject, ToolPlugOut.outRow, ToolPlugOut.outColumn, 2.47 / PixelAccuracy);
                    ModulePlugJob.hwim.DispObj(hObject, IsResultInspection[0] ? System.Drawing.Color.LimeGreen : System.Drawing.Color.Red);
                    hObject.Dispose();
                }
                else
                {
                    IsResultInspection[0] = false;
                }
                // The station index CurrentInfo.Trigger selects the BadStatistics entry, so it
                // must be a valid index there; these totals grow whatever the In.安全光栅 state.
                ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单节总数 += 1;
                ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数 += 1;
                if (!IsResultInspection[0])
                {
                    if (!IOBoardHandle.Instance.InPut[In.安全光栅])
                    {
                        //找到对应工位的对应类别
                        BadStatisticsData dataPlug = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[0].缺点别);
                        dataPlug.单班NG数 += 1;
                        dataPlug.单节NG数 += 1;
                        dataPlug.单班不良率 = dataPlug.单班NG数 / ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数;
                        if (dataPlug.单节NG数 > dataPlug.每节课水位)
                        {
                            LogHelper.WriteAlarmLog(ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[0].缺点别 + "单节水位超出");
                            if (ConfigManager.Instance.ConfigSave.SaveModel.AlarmActive)
                            {
                                // Switches the alarm output on once the per-session NG count
                                // exceeds its limit and alarms are enabled; the IN3 input switches
                                // it off again.
                                IOBoardHandle.Instance.SetOutPut((int)EquipmentOutPut.PROGRAM_BOARD_OUT1_Beta, true);
                            }
                        }
                    }
                }
                //保存图像

                string PathImageFile = GetSavePath.GetImageFile();
                string PathPictrueOK = GetSavePath.GetImagePath(PathImageFile, IsResultInspection[0]);
                if (PathImageFile != "")
                {
                    if (!Directory.Exists(PathImageFile))
                    {
                        Directory.CreateDirectory(PathImageFile);
                    }
                    // Saves the window with its result overlays, not the raw image, under the
                    // GetImagePath name with "2" appended.
                    HOperatorSet.DumpWindow(ModulePlugJob.hwim.HalconID, "jpg", PathPictrueOK + "2");
                }
                //保存csv文件
                //列名
                string[] csvColumns = { "OK/NG", "FIXTURENO", "CAVENO", "CODE", "Direction", "COILNO", "TIME","area"};
                //数据、
                string[] csvParameter = new string[7];
                csvParameter[0] = IsResultInspection[0] ? "OK" : "NG";
                csvParameter[1] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "工装号").Value;
                csvParameter[2] = CurrentInfo.Trigger.ToString();
                csvParameter[3] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "序列号" + CurrentInfo.Trigger.ToString()).Value; ;
                csvParameter[4] = ConfigManager.Instance.ConfigSave.LeftRight ? "R" : "L";
                csvParameter[5] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "绕线机号").Value;
                csvParameter[6] = DateTime.Now.ToString();
                SaveHandle.Instance.WriteCsv(csvParameter, csvColumns);

                // outSize.D is the centre distance in pixels; it is not converted by
                // PixelAccuracy.
                DelShowMeasureData?.Invoke(ToolPlugRow.outSize.D.ToString("0.0000"));

                return IsResultInspection[0] ? (int)ErrorCode.Success : (int)ErrorCode.NG;
            }
            catch
            {
                LogHelper.WriteEarlyAlarmLog("流程运行错误");
                return (int)ErrorCode.NG;
            }
        }

    }
}
