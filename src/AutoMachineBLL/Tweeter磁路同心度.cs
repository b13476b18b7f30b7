/*
 * Runs the vision job named Tweeter磁路同心度 and judges three pairs, A/C, B/D and E/F, which must each
 * differ by at most 0.12 mm. Each value is the distance from the midpoint of one segment to a
 * second line, converted to millimetres by PixelAccuracy and shifted by a fixed offset. The method
 * then draws the results, updates ConfigSave's defect statistics, appends a CSV row, dumps the
 * window to an image and passes the three differences to DelShowMeasureData.
 */
using System;
using System.Drawing;
using AutoMachineDAL;

using HalconDotNet;
using AutoMachineModel;

namespace AutoMachineBLL
{
    public class Tweeter磁路同心度
    {
        /// <summary>
        /// Receives the three absolute differences in millimetres; it is called only if assigned,
        /// and not on the early return.
        /// </summary>
        public delegate void DelShowMeasure(double AC, double BD, double EF);
        public DelShowMeasure DelShowMeasureData;

        //COIL BOBBIN COIL BOBBIN COIL BOBBIN
        //AB1       CD1       EF1
        //AB        CD        EF
        private Tweeter磁路同心度()
        { }

        public static Tweeter磁路同心度 Instance { get; } = new Tweeter磁路同心度();
        /// <summary>
        /// Returns an ErrorCode as int: 未收到产品 when the job fails to run, Success when all pairs
        /// pass, and NG otherwise.
        /// </summary>
        public int Tweeter磁路同心度测试()
        {
            // Trigger is always 1 here; it selects BadStatistics[1], fills CAVENO and forms the
            // RFID key 序列号1.
            CurrentInfo.Trigger = 1;
            double PixelAccuracy = ConfigManager.Instance.ConfigSave.PixelAccuracy;
            bool isOk = true;
            // Indexes 0, 1 and 2 are A/C, B/D and E/F; the statistics loop pairs them with
            // BadStatistic[0..2] in that order.
            bool[] b = new bool[] { true, true, true }; //A/C, B/D, E/F
            double AC = 0, BD = 0, EF = 0, distanceAB = 0, distanceCD = 0, distanceEF = 0, AA1 = 0, BB1 = 0, CC1 = 0, DD1 = 0, EE1 = 0, FF1 = 0;

            VisionJob visionJob = ConfigVision.GetVisionJobByName("Tweeter磁路同心度");
            // Clearing first keeps earlier drawings out from under this run's messages.
            HOperatorSet.ClearWindow(visionJob.hwim.HalconID);
            if (!VisionHandle.Instance.JobExe(visionJob))
            {
                // Returning here skips drawing, statistics, the CSV row, the image and the
                // callback.
                return (int)ErrorCode.未收到产品;
            }

            VisionTool A = ConfigVision.GetVisionToolByName(visionJob, "A");
            VisionTool A1 = ConfigVision.GetVisionToolByName(visionJob, "A1");
            VisionTool C = ConfigVision.GetVisionToolByName(visionJob, "C");
            VisionTool C1 = ConfigVision.GetVisionToolByName(visionJob, "C1");
            VisionTool B = ConfigVision.GetVisionToolByName(visionJob, "B");
            VisionTool B1 = ConfigVision.GetVisionToolByName(visionJob, "B1");
            VisionTool D = ConfigVision.GetVisionToolByName(visionJob, "D");
            VisionTool D1 = ConfigVision.GetVisionToolByName(visionJob, "D1");
            VisionTool E = ConfigVision.GetVisionToolByName(visionJob, "E");
            VisionTool E1 = ConfigVision.GetVisionToolByName(visionJob, "E1");
            VisionTool F = ConfigVision.GetVisionToolByName(visionJob, "F");
            VisionTool F1 = ConfigVision.GetVisionToolByName(visionJob, "F1");
            try
            {
                HTuple distance;
                // Distance in pixels from the midpoint of segment A to the line through A1's two
                // end points.
                HOperatorSet.DistancePl((A.outRow + A.outRow2) / 2, (A.outColumn + A.outColumn2) / 2, A1.outRow, A1.outColumn, A1.outRow2, A1.outColumn2, out distance);
                distanceAB = distance;//点在线上的最小距离）单位为像素
                distanceAB *= PixelAccuracy;//转换成mm
                HOperatorSet.DistancePl((C.outRow + C.outRow2) / 2, (C.outColumn + C.outColumn2) / 2, C1.outRow, C1.outColumn, C1.outRow2, C1.outColumn2, out distance);
                distanceCD = distance;//点在线上的最小距离）单位为像素
                distanceCD *= PixelAccuracy;//转换成mm
                // Example: 100 px at PixelAccuracy 0.005 gives 0.5 mm, so AA1 = 0.528. If CC1 =
                // 0.475 + 0.046 = 0.521, then AC = 0.007, a pass.
                AA1 = Math.Round(distanceAB + 0.028, 3);
                CC1 = Math.Round(distanceCD + 0.046, 3);
                AC = AA1 - CC1;
                AC = Math.Round(AC, 3);
                AC = Math.Abs(AC);
                // The limit is strict, so exactly 0.12 mm still passes.
                if (AC > 0.12)
                {
                    isOk = false;
                    b[0] = false;
                }
            }
            catch
            {
                // Any exception fails only pair A/C; AC keeps its initial 0, which is then shown
                // in red.
                isOk = false;
                b[0] = false;
            }

            try
            {
                HTuple distance1;
                // B/D uses the same steps with offsets 0.011 and 0.039, and reuses distanceAB and
                // distanceCD as scratch values.
                HOperatorSet.DistancePl((B.outRow + B.outRow2) / 2, (B.outColumn + B.outColumn2) / 2, B1.outRow, B1.outColumn, B1.outRow2, B1.outColumn2, out distance1);
                distanceAB = distance1;//点在线上的最小距离）单位为像素
                distanceAB *= PixelAccuracy;//转换成mm
                HOperatorSet.DistancePl((D.outRow + D.outRow2) / 2, (D.outColumn + D.outColumn2) / 2, D1.outRow, D1.outColumn, D1.outRow2, D1.outColumn2, out distance1);
                distanceCD = distance1;//点在线上的最小距离）单位为像素
                distanceCD *= PixelAccuracy;//转换成mm
                BB1 = Math.Round(distanceAB + 0.011, 3);
                DD1 = Math.Round(distanceCD + 0.039, 3);
                BD = BB1 - DD1;
                BD = Math.Round(BD, 3);
                BD = Math.Abs(BD);
                if (BD > 0.12)
                {
                    isOk = false;
                    b[1] = false;
                }
            }
            catch
            {
                isOk = false;
                b[1] = false;
            }


            try
            {
                HTuple distance2;
                // E/F uses the same steps with offsets 0.019 and 0.005.
                HOperatorSet.DistancePl((E.outRow + E.outRow2) / 2, (E.outColumn + E.outColumn2) / 2, E1.outRow, E1.outColumn, E1.outRow2, E1.outColumn2, out distance2);
                distanceAB = distance2;//点在线上的最小距离）单位为像素
                distanceAB *= PixelAccuracy;//转换成mm
                HOperatorSet.DistancePl((F.outRow + F.outRow2) / 2, (F.outColumn + F.outColumn2) / 2, F1.outRow, F1.outColumn, F1.outRow2, F1.outColumn2, out distance2);
                distanceCD = distance2;//点在线上的最小距离）单位为像素
                distanceCD *= PixelAccuracy;//转换成mm

                EE1 = Math.Round(distanceAB + 0.019, 3);
                FF1 = Math.Round(distanceCD + 0.005, 3);
                EF = EE1 - FF1;
                EF = Math.Round(EF, 3);
                EF = Math.Abs(EF);
                if (EF > 0.12)
                {
                    isOk = false;
                    b[2] = false;
                }
            }
            catch
            {
                isOk = false;
                b[2] = false;
            }

            // Pair results are green on pass and red on fail, while the six single values are
            // always green; all positions are fixed window coordinates.
            visionJob.hwim.DispMessage("AA1 - CC1:" + AC, 300, 2500, 20, b[0] ? Color.Green : Color.Red, false);
            visionJob.hwim.DispMessage("BB1 - DD1:" + BD, 500, 2500, 20, b[1] ? Color.Green : Color.Red, false);
            visionJob.hwim.DispMessage("EE1 - FF1:" + EF, 700, 2500, 20, b[2] ? Color.Green : Color.Red, false);
            visionJob.hwim.DispMessage("AA1:" + AA1, 1526, 1211, 20, Color.Green, false);
            visionJob.hwim.DispMessage("BB1:" + BB1, 1589, 4501, 20, Color.Green, false);
            visionJob.hwim.DispMessage("CC1:" + CC1, 3224, 1211, 20, Color.Green, false);
            visionJob.hwim.DispMessage("DD1:" + DD1, 3230, 4507, 20, Color.Green, false);
            visionJob.hwim.DispMessage("EE1:" + EE1, 2397, 1386, 20, Color.Green, false);
            visionJob.hwim.DispMessage("FF1:" + FF1, 2435, 4046, 20, Color.Green, false);
            visionJob.hwim.resetWindowImage();

            //统计产量缺点率
            try
            {
                // Statistics count only while the 安全光栅 input is off; the CSV row and the image are
                // written either way.
                if (!IOBoardHandle.Instance.InPut[In.安全光栅])
                {
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单节总数++;
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数++;
                    // Total takes at most one NG per run, however many pairs failed.
                    BadStatisticsData badstatisticsdataTotal = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, "Total");
                    if (!isOk)
                    {
                        badstatisticsdataTotal.单班NG数++;
                        badstatisticsdataTotal.单节NG数++;
                    }
                    for (int i = 0; i < b.Length; i++)
                    {
                        // BadStatistic[i] supplies the defect name for b[i]. Fewer than three
                        // entries throws into the catch below, after the totals were already
                        // incremented.
                        BadStatisticsData badstatisticsdata = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别);
                        if (!b[i]) //AC
                        {
                            badstatisticsdata.单班NG数++;
                            badstatisticsdata.单节NG数++;
                            // Shift defect rate is this defect's shift NG count over the shift
                            // total, rounded to 4 decimals.
                            badstatisticsdata.单班不良率 = Math.Round((badstatisticsdata.单班NG数 / ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数), 4);
                            // The alarm repeats on every further failure while the section NG
                            // count stays above 每节课水位.
                            if (badstatisticsdata.单节NG数 > badstatisticsdata.每节课水位)
                            {
                                LogHelper.WriteAlarmLog(ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别 + "单节水位超出");
                                if (ConfigManager.Instance.ConfigSave.SaveModel.AlarmActive)
                                {
                                    // The output is only ever switched on here; with AlarmActive
                                    // off, the alarm is logged but not signalled.
                                    IOBoardHandle.Instance.SetOutPut(Out.PLC报警, true);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }


            try
            {
                // headers and values are parallel arrays of 16. Columns A to F carry AA1 to FF1,
                // and EVENTNO is always "N".
                string[] headers = { "OK/NG", "FIXTURENO", "CAVENO", "CODE", "EVENTNO", "COILNO", "TIME", "AA1-CC1", "BB1-DD1", "EE1-FF1", "A", "B", "C", "D", "E", "F" };
                // RFID values come from the fields last parsed into the RFID configuration.
                string[] values = { isOk ? "OK" : "NG", RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "工装号").Value, CurrentInfo.Trigger.ToString(),
                                    RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "序列号"+CurrentInfo.Trigger.ToString()).Value,"N",
                                    RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "绕线机号").Value,   DateTime.Now.ToString(),
                                    AC.ToString(), BD.ToString(), EF.ToString(), AA1.ToString(), BB1.ToString(), CC1.ToString(), DD1.ToString(), EE1.ToString(), FF1.ToString()};
                SaveHandle.Instance.WriteCsv(values, headers);
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }

            // Image-saving failures are swallowed, so the result is still reported and returned.
            try
            {
                // An empty folder name skips the directory check, but the image path is still
                // built from it.
                string filename = GetSavePath.GetImageFile();
                if (filename != "")
                {
                    if (!System.IO.Directory.Exists(filename))
                    {
                        System.IO.Directory.CreateDirectory(filename);
                    }
                }
                string file = GetSavePath.GetImagePath(filename, isOk);
                // The saved JPEG is a dump of the window, so it includes the drawn messages.
                HOperatorSet.DumpWindow(visionJob.hwim.HalconID, "jpg", file);
            }
            catch
            {

            }
            DelShowMeasureData?.Invoke(AC, BD, EF);
            return isOk ? (int)ErrorCode.Success : (int)ErrorCode.NG;
        }
    }
}
