/*
 * Inspects four sides of a part with one vision job and returns Success, NG or a no-product code.
 * Light channel 4 is switched on through the serial light controller for the capture and switched
 * off straight after it. The presence tool gates everything else, and four OK/NG tools decide the
 * result. A CSV row, defect counters and an optional window snapshot follow, using a folder and
 * file name built here from the clock and RFID fields. The whole body sits in one try block, so
 * any exception anywhere returns NG, and steps already done before it stay done.
 */
using System;
using AutoMachineModel;
using AutoMachineDAL;
using HalconDotNet;

namespace AutoMachineBLL
{
    public class TweeterMesh位置度检测
    {
        private TweeterMesh位置度检测() { }
        /// <summary>
        /// A single shared instance is created once through the private constructor, so the
        /// delegate field is shared by all callers.
        /// </summary>
        public static TweeterMesh位置度检测 Instance { get; } = new TweeterMesh位置度检测();

        public delegate void DelTweeterMeshShow(double up,double down, double left, double right);
        /// <summary>
        /// Receives the four binarization areas in up, down, left, right order. The call is
        /// null-conditional, so it may stay unassigned.
        /// </summary>
        public DelTweeterMeshShow DelShowMeasureData;

        public int TweeterMesh位置度检测测试()
        {
            try
            {

                // Channel 4 is set to 255 and a 100 ms pause follows before the capture runs.
                SerialHandal.Instance.SerialSend(SerialDataHandal.GetSerialByName(ConfigManager.Instance.ConfigSerial, "光源控制器"), LightControllerHelper.SetLightPrame2(4, 255));
                System.Threading.Thread.Sleep(100);
                VisionJob job = ConfigVision.GetVisionJobByName("TweeterMesh位置度检测");
                VisionHandle.Instance.JobExe(job);    //执行拍照
                // Channel 4 returns to 0 right after the capture, before the presence check, so
                // the light is off on both the no-product and normal paths.
                SerialHandal.Instance.SerialSend(SerialDataHandal.GetSerialByName(ConfigManager.Instance.ConfigSerial, "光源控制器"), LightControllerHelper.SetLightPrame2(4, 0));
                bool JobSuccess = true;
                VisionTool VisyesnoJob = job.GetVisionToolByName("有无");
                if (VisyesnoJob.IsSuccess == false)
                {
                    // Returning here skips CSV, statistics, image and display.
                    return (int)ErrorCode.未收到产品;
                }

                #region 执行工具
                VisionTool Visup = job.GetVisionToolByName("上OKNG")
                    , Visdown = job.GetVisionToolByName("下OKNG")
                    , Visleft = job.GetVisionToolByName("左OKNG")
                    , Visright = job.GetVisionToolByName("右OKNG")
                    , Visupbin = job.GetVisionToolByName("上二值化")
                    , Visdownbin = job.GetVisionToolByName("下二值化")
                    , Visleftbin = job.GetVisionToolByName("左二值化")
                    , Visrightbin = job.GetVisionToolByName("右二值化");
                // Any one of the four side tools failing makes the part NG. The binarization tools
                // below feed only the display.
                if (Visup.IsSuccess == false || Visdown.IsSuccess == false || Visleft.IsSuccess == false || Visright.IsSuccess == false)
                {
                    JobSuccess = false;

                }
                #endregion

                #region 保存测量数据表格
                string[] Des = new string[] { "OK/NG", "FIXTURENO", "CAVENO", "CODE", "EVENTNO", "COILNO", "TIME", "area" };
                // Values pair with headers by position. The direction slot is filled with an empty
                // string.
                string[] Str = new string[7];
                if (JobSuccess == false)
                {
                    Str[0] = "NG";
                }
                else
                {
                    Str[0] = "OK";
                }
                Str[1] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "工装号").Value;
                Str[2] = CurrentInfo.Trigger.ToString();
                Str[3] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "序列号" + CurrentInfo.Trigger.ToString()).Value;
                Str[4] = "";
                Str[5] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "绕线机号").Value;
                Str[6] = DateTime.Now.ToString();
                SaveHandle.Instance.WriteCsv(Str, Des);
                #endregion

                #region 保存文件绝对路径
                // Formatting the four-digit year with 00 leaves it at four digits, so Substring(2,
                // 2) takes its last two for the folder level.
                string Year = DateTime.Now.Year.ToString("00");
                string Year2 = Year.Substring(2, 2);
                string Month = DateTime.Now.Month.ToString("00");
                string Day = DateTime.Now.Day.ToString("00");
                string Hour = DateTime.Now.Hour.ToString("00");
                string Minute = DateTime.Now.Minute.ToString("00");
                string Second = DateTime.Now.Second.ToString("00");
                string Boad = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "工装号").Value;
                string CaveNO = CurrentInfo.Trigger.ToString();
                string Code = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "序列号" + CurrentInfo.Trigger.ToString()).Value;
                string LineNO = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "线号").Value;
                string StationNO = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "站号").Value;
                string SaveImagePath = "";  //保存图像文件夹路径
                // With the light curtain active the dummy folder is used only if DummySaveActive
                // is set. Otherwise the normal folder is used only if SaveActive is set. In every
                // other case the path stays empty and no image is saved.
                if (IOBoardHandle.Instance.InPut[In.安全光栅])
                {
                    if (ConfigManager.Instance.ConfigSave.DummySaveActive)
                    {
                        // Folder layout is base\yy\MM\dd\HH, so each hour gets its own folder.
                        SaveImagePath = ConfigManager.Instance.ConfigSave.DummySavePath + @"\" + Year2 + @"\" + Month + @"\" + Day + @"\" + Hour;
                    }
                }
                else
                {
                    if (ConfigManager.Instance.ConfigSave.SaveActive)
                    {
                        SaveImagePath = ConfigManager.Instance.ConfigSave.SavePath + @"\" + Year2 + @"\" + Month + @"\" + Day + @"\" + Hour;
                    }
                }
                #endregion

                #region 缺陷统计
                #region MD统计
                // Totals and NG counts change only while the light curtain input is false.
                if (IOBoardHandle.Instance.InPut[In.安全光栅] == false)
                {
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单节总数 = ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单节总数 + 1;
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数 = ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数 + 1;
                    if (JobSuccess == false)
                    {
                        // This inspection charges every NG to the Total entry, as there is one
                        // pass/fail result rather than per-defect flags.
                        BadStatisticsData TotalData = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, "Total");
                        TotalData.单班NG数 = TotalData.单班NG数+1;
                        TotalData.单节NG数 = TotalData.单节NG数+1;
                        TotalData.单班不良率 = TotalData.单班NG数 / ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数;
                        // The alarm is logged when the section NG count exceeds its limit, and the
                        // PLC output is set only when AlarmActive is on.
                        if (TotalData.单节NG数 > TotalData.每节课水位)
                        {
                            AutoMachineDAL.LogHelper.WriteAlarmLog("area单节水位超出");
                            if (AutoMachineDAL.ConfigManager.Instance.ConfigSave.SaveModel.AlarmActive)
                            {
                                IOBoardHandle.Instance.SetOutPut(Out.PLC报警, true);
                            }
                        }
                    }
                }
                #endregion
                #endregion

                #region 判断是否保存图片
                string SaveImageFilePath;  //保存图片绝对路径
                // The name starts with True or False from the bool, followed by fixture, cavity,
                // code, line and station, then yyyyMMddHHmmss and .jpg. It is built even when the
                // folder is empty but only used when it is not.
                SaveImageFilePath = SaveImagePath + @"\" + JobSuccess.ToString() + "_" + Boad + "_" + CaveNO + "_" + Code + "_" + LineNO + "_" + StationNO
                + "_" + Year + Month + Day + Hour + Minute + Second + ".jpg";
                if (SaveImagePath != "")
                {
                    if (!System.IO.Directory.Exists(SaveImagePath))
                    {
                        System.IO.Directory.CreateDirectory(SaveImagePath);
                    }
                }
                if (SaveImagePath != "")
                {
                    // The window dump keeps any overlays drawn by the job in the saved picture.
                    HOperatorSet.DumpWindow(job.hwim.HalconID, "jpg", SaveImageFilePath);
                }
                #endregion

                #region 显示数据

                // The areas come from the binarization tools, not from the OK/NG tools that
                // decided the result.
                double up = Visupbin.outArea, down = Visdownbin.outArea
                    , left = Visleftbin.outArea, right = Visrightbin.outArea;
                DelShowMeasureData?.Invoke(up, down, left, right);
                #endregion

                if (JobSuccess)
                {
                    return (int)ErrorCode.Success;
                }
                else
                {
                    return (int)ErrorCode.NG;
                }
            }
            catch (Exception ex)
            {
                // Any exception in the method is only written to the console and reported as NG,
                // even if the CSV or counters were already updated.
                System.Console.WriteLine(ex.ToString());
                return (int)ErrorCode.NG;
            }
           
        }
    }
}
