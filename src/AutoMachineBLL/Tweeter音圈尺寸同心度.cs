/*
 * Runs a two-capture vision inspection of a tweeter voice coil and returns a pass, NG or
 * no-product code. The first vision job runs, output 6 and input 6 act as a handshake, then the
 * second job runs. Line contours A–F from both images are reduced to centroids and rotated into
 * the product's own frame. Distances are then taken along one axis and compared in pairs (A/C,
 * B/D, E/F) against a 0.1 tolerance. After the verdict the code draws results, saves window
 * images, updates defect statistics, appends a CSV row and raises the optional display callback,
 * in that order.
 */
using AutoMachineDAL;
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Drawing;
using AutoMachineModel;
using System.Threading;
using System.IO;

namespace AutoMachineBLL
{
    /// <summary>
    /// 音圈尺寸同心度检测 6个点ABCDEF 左到右
    /// </summary>
    public class Tweeter音圈尺寸同心度
    {
        /// <summary>
        /// Single shared instance; the constructor is private, so a callback assigned to
        /// DelShowMeasureData here serves every caller of the inspection.
        /// </summary>
        public static Tweeter音圈尺寸同心度 Instance { get; } = new Tweeter音圈尺寸同心度();

        /// <summary>
        /// Receives the three rounded pair differences as text in the order AC, BD, EF, plus the
        /// pass flag of each pair in that same order.
        /// </summary>
        public delegate void DelTweeter音圈尺寸同心度Show(string AC, string BD, string EF,bool[] m_res);

        /// <summary>
        /// Optional subscriber; it is invoked at the end of each inspection that gets past the
        /// product and alignment checks, and any exception it throws is swallowed.
        /// </summary>
        public DelTweeter音圈尺寸同心度Show DelShowMeasureData;

        private Tweeter音圈尺寸同心度()
        { }

        /// <summary>
        ///  音圈尺寸同心度检测
        /// </summary>
        /// <returns></returns>
        public  int Tweeter音圈尺寸同心度检测()
        {
            // Offsets are reloaded on every call, so edited values apply to the next part; the
            // keys AA11 to FF11 are read later inside each pair's try block, so a missing key
            // marks only that pair NG.
            ConfigManager.Instance.ConfigOffset =ConfigOffset.Load();
            Dictionary<string, double> offsets = ConfigManager.Instance.ConfigOffset.Dic;
            string FilePath = GetSavePath.GetImageFile();

            // An empty path skips folder creation, but the image paths below are still built from
            // it.
            if (FilePath != "")
            {
                if (!Directory.Exists(FilePath))
                {
                    Directory.CreateDirectory(FilePath);
                }
            }
            // Pixel-to-unit factor; for example a 10 px difference times 0.01 gives 0.1, which is
            // exactly at the limit and still passes.
            double AcFa = ConfigManager.Instance.ConfigSave.PixelAccuracy;

            HTuple Homat2D = new HTuple();
            bool isAllOk = true;
            // Index 0 is AC, 1 is BD, 2 is EF; the statistics loop pairs these with BadStatistic
            // entries 0 to 2, and the callback receives the array in the same order.
            bool[] res = new bool[] { true, true, true };
            double AC = 0, BD = 0, EF = 0,AA1=0,BB1=0,CC1=0,DD1=0,EE1=0,FF1=0;


            // Output 6 is dropped before the first capture so that raising it afterwards gives a
            // fresh signal that the first image is taken.
            IOBoardHandle.Instance.SetOutPut(6, false);
            VisionJob visionJob = ConfigVision.GetVisionJobByName("Tweeter音圈尺寸同心度1");
            VisionJob visionJob1 = ConfigVision.GetVisionJobByName("Tweeter音圈尺寸同心度2");
            try
            {
               
                // The success flag of the first job only chooses where its window image is saved;
                // the result is judged later from the individual tools.
                bool isSuccess = VisionHandle.Instance.JobExe(visionJob);
                try
                {
                    string picPath = GetSavePath.GetImagePath(FilePath,isSuccess);
                    HOperatorSet.DumpWindow(visionJob.hwim.HalconID, "jpg", picPath + "1");
                }
                catch (Exception ex)
                {
                    LogHelper.WriteErrorLog(ex);
                }
                IOBoardHandle.Instance.SetOutPut(6, true);
                // Waits for input 6 by polling up to 200 times at 10 ms, about 2 seconds; if the
                // input never rises the loop just ends and the second job runs anyway.
                for (int i = 0; i < 200; i++)
                {
                    if (!IOBoardHandle.Instance.ReadInPut(6))
                    {
                        Thread.Sleep(10);
                    }
                    else
                    {
                        break;
                    }
                }
                VisionHandle.Instance.JobExe(visionJob1);

                VisionTool visionTool有无 = ConfigVision.GetVisionToolByName(visionJob, "有无");
                // Presence is checked only after both captures; a missing product returns at once,
                // so no drawing, statistics, CSV row or callback happens. An exception in this
                // block is logged and processing carries on.
                if (!visionTool有无.IsSuccess)
                {
                    return (int)ErrorCode.未收到产品;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }

            VisionTool visionTool中心点 = ConfigVision.GetVisionToolByName(visionJob, "中心点");
            VisionTool visionTool基准角度 = ConfigVision.GetVisionToolByName(visionJob, "基准角度");
            if (visionTool中心点.IsSuccess && visionTool基准角度.IsSuccess)
            {
                // Builds a rotation about the found center point from the reference angle to angle
                // 0, so after transforming, row and column differences run along the product's own
                // axes rather than the camera's.
                HOperatorSet.VectorAngleToRigid(visionTool中心点.outRow, visionTool中心点.outColumn,
                 visionTool基准角度.outAngle, visionTool中心点.outRow, visionTool中心点.outColumn, 0, out Homat2D);
            }
            else
            {
                // Without a center and reference angle nothing can be aligned, so the method
                // returns NG before any statistics or CSV output.
                return (int)ErrorCode.NG;
            }

            VisionTool visionTool左下到右上 = ConfigVision.GetVisionToolByName(visionJob, "左下到右上");
            VisionTool visionTool左上到右下 = ConfigVision.GetVisionToolByName(visionJob, "左上到右下");
            VisionTool visionToolA1 = ConfigVision.GetVisionToolByName(visionJob, "A1");
            VisionTool visionToolB1 = ConfigVision.GetVisionToolByName(visionJob, "B1");
            VisionTool visionToolC1 = ConfigVision.GetVisionToolByName(visionJob, "C1");
            VisionTool visionToolD1 = ConfigVision.GetVisionToolByName(visionJob, "D1");
            VisionTool visionToolE1 = ConfigVision.GetVisionToolByName(visionJob, "E1");
            VisionTool visionToolF1 = ConfigVision.GetVisionToolByName(visionJob, "F1");

            VisionTool visionToolA1_2 = ConfigVision.GetVisionToolByName(visionJob1, "A1");
            VisionTool visionToolB1_2 = ConfigVision.GetVisionToolByName(visionJob1, "B1");
            VisionTool visionToolC1_2 = ConfigVision.GetVisionToolByName(visionJob1, "C1");
            VisionTool visionToolD1_2 = ConfigVision.GetVisionToolByName(visionJob1, "D1");
            VisionTool visionToolE1_2 = ConfigVision.GetVisionToolByName(visionJob1, "E1");
            VisionTool visionToolF1_2 = ConfigVision.GetVisionToolByName(visionJob1, "F1");


            try
            {
                // Each pair needs the same tool to succeed in both images; if any of the four
                // fails, the pair is marked NG and its values stay 0 in the CSV and display.
                if (visionToolA1.IsSuccess && visionToolA1_2.IsSuccess && visionToolC1.IsSuccess && visionToolC1_2.IsSuccess)
                {

                    HOperatorSet.DistancePl((visionToolA1.outRow + visionToolA1.outRow2) / 2, (visionToolA1.outColumn + visionToolA1.outColumn2) / 2, visionToolA1_2.outRow, visionToolA1_2.outColumn, visionToolA1_2.outRow2, visionToolA1_2.outColumn2, out HTuple dist1);
                    HOperatorSet.DistancePl((visionToolC1.outRow + visionToolC1.outRow2) / 2, (visionToolC1.outColumn + visionToolC1.outColumn2) / 2, visionToolC1_2.outRow, visionToolC1_2.outColumn, visionToolC1_2.outRow2, visionToolC1_2.outColumn2, out HTuple dist3);

                    // Passing true makes DistanceLL return the row difference of the two aligned
                    // centroids, i.e. how far the same edge moved vertically between the two
                    // images.
                    dist1 = DistanceLL(visionToolA1.outLine, visionToolA1_2.outLine, Homat2D, true);
                    dist3 = DistanceLL(visionToolC1.outLine, visionToolC1_2.outLine, Homat2D, true);

                    // The per-point values include the configured offsets and are only reported;
                    // the pass test below uses the raw difference. Example: 52 px and 40 px with
                    // factor 0.01 gives AC = 0.12, which exceeds 0.1 and fails pair 0.
                    AA1 = Math.Round(dist1.D * AcFa, 3) + offsets["AA11"];
                    CC1=Math.Round(dist3.D * AcFa, 3) + offsets["CC11"];

                    AC = (dist1 - dist3) * AcFa;
                    AC = Math.Abs(AC);
                    AC = Math.Round(AC, 3);
                    if (AC > 0.1)
                    {
                        res[0] = false;
                        isAllOk = false;
                    }
                }
                else
                {
                    isAllOk = false;
                    res[0] = false;
                }
            }
            catch
            {
                isAllOk = false;
                res[0] = false;
            }


            try
            {
                if (visionToolB1.IsSuccess && visionToolB1_2.IsSuccess && visionToolD1.IsSuccess && visionToolD1_2.IsSuccess)
                {
                    HOperatorSet.DistancePl((visionToolB1.outRow + visionToolB1.outRow2) / 2, (visionToolB1.outColumn + visionToolB1.outColumn2) / 2, visionToolB1_2.outRow, visionToolB1_2.outColumn, visionToolB1_2.outRow2, visionToolB1_2.outColumn2, out HTuple dist1);
                    HOperatorSet.DistancePl((visionToolD1.outRow + visionToolD1.outRow2) / 2, (visionToolD1.outColumn + visionToolD1.outColumn2) / 2, visionToolD1_2.outRow, visionToolD1_2.outColumn, visionToolD1_2.outRow2, visionToolD1_2.outColumn2, out HTuple dist3);

                    dist1 = DistanceLL(visionToolB1.outLine, visionToolB1_2.outLine, Homat2D, true);
                    dist3 = DistanceLL(visionToolD1.outLine, visionToolD1_2.outLine, Homat2D, true);

                    BB1 = Math.Round(dist1.D * AcFa, 3) + offsets["BB11"];
                    DD1 = Math.Round(dist3.D * AcFa, 3) + offsets["DD11"];

                    BD = (dist1 - dist3) * AcFa;
                    BD = Math.Abs(BD);
                    BD = Math.Round(BD, 3);
                    if (BD > 0.1)
                    {
                        res[1] = false;
                        isAllOk = false;
                    }
                }
                else
                {
                    isAllOk = false;
                    res[1] = false;
                }
            }
            catch
            {
                isAllOk = false;
                res[1] = false;
            }

            try
            {
                if (visionToolE1.IsSuccess && visionToolE1_2.IsSuccess && visionToolF1.IsSuccess && visionToolF1_2.IsSuccess)
                {
                    HOperatorSet.DistancePl((visionToolE1.outRow + visionToolE1.outRow2) / 2, (visionToolE1.outColumn + visionToolE1.outColumn2) / 2, visionToolE1_2.outRow, visionToolE1_2.outColumn, visionToolE1_2.outRow2, visionToolE1_2.outColumn2, out HTuple dist1);
                    HOperatorSet.DistancePl((visionToolF1.outRow + visionToolF1.outRow2) / 2, (visionToolF1.outColumn + visionToolF1.outColumn2) / 2, visionToolF1_2.outRow, visionToolF1_2.outColumn, visionToolF1_2.outRow2, visionToolF1_2.outColumn2, out HTuple dist3);

                    // E and F pass false, so for this pair the column difference of the aligned
                    // centroids is used instead of the row difference.
                    dist1 = DistanceLL(visionToolE1.outLine, visionToolE1_2.outLine, Homat2D, false);
                    dist3 = DistanceLL(visionToolF1.outLine, visionToolF1_2.outLine, Homat2D, false);

                    EE1 = Math.Round(dist1.D * AcFa, 3) + offsets["EE11"];
                    FF1 = Math.Round(dist3.D * AcFa, 3) + offsets["FF11"];

                    EF = (dist1 - dist3) * AcFa;
                    EF = Math.Abs(EF);
                    EF = Math.Round(EF, 3);
                    if (EF > 0.1)
                    {
                        res[2] = false;
                        isAllOk = false;
                    }
                }
                else
                {
                    isAllOk = false;
                    res[2] = false;
                }
            }
            catch
            {
                isAllOk = false;
                res[2] = false;
            }
            try
            {
                // First-image lines and their letters are drawn on the second job's window at each
                // tool's center; tools that failed are skipped.
                VisionTool[] stationsCs = new VisionTool[]
                {
                visionToolA1, visionToolB1, visionToolC1, visionToolD1 , visionToolE1 ,visionToolF1 };
                string[] strA = new string[] { "A", "B", "C", "D", "E", "F" };

                for (int i = 0; i < stationsCs.Length; i++)
                {
                    if (stationsCs[i].IsSuccess)
                    {
                        visionJob1.hwim.DispObj(stationsCs[i].outLine, Color.Orange);
                        visionJob1.hwim.DispMessage(strA[i], stationsCs[i].outCenterRow, stationsCs[i].outCenterColumn, 20, Color.LimeGreen, false);
                    }
                }

                // Pair results appear at fixed window positions, green when the pair passed and
                // red when it failed.
                visionJob1.hwim.DispMessage("AA1 - CC1:" + AC, 500, 2500, 20, res[0] ? Color.LimeGreen : Color.Red, false);
                visionJob1.hwim.DispMessage("BB1 - DD1:" + BD, 600, 2500, 20, res[1] ? Color.LimeGreen : Color.Red, false);
                visionJob1.hwim.DispMessage("EE1 - FF1:" + EF, 700, 2500, 20, res[2] ? Color.LimeGreen : Color.Red, false);

                visionJob1.hwim.DispObj(visionTool左下到右上.outLine, Color.Blue);

                visionJob1.hwim.DispObj(visionTool左下到右上.outLine, Color.Blue);

                visionJob1.hwim.DispObj(visionTool左下到右上.outLine, Color.Blue);

                visionJob1.hwim.DispObj(visionTool左上到右下.outLine, Color.Blue);


                // The second image goes to the folder chosen by the overall verdict with suffix
                // "2"; errors while drawing or saving are ignored so they cannot change the
                // result.
                string picPath = GetSavePath.GetImagePath(FilePath,isAllOk);

                HOperatorSet.DumpWindow(visionJob.hwim.HalconID, "jpg", picPath + "2");
            }
            catch
            {
            }

            try
            {
                // Counting is skipped while the safety light curtain input is set; all counters
                // are kept per trigger station.
                if (!IOBoardHandle.Instance.InPut[In.安全光栅])
                {
                    // The totals grow on every counted inspection, pass or fail, and serve as the
                    // denominator for the reject rate below.
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单节总数 += 1;
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数 += 1;


                    BadStatisticsData TotalStatisticsData = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, "Total");
                    if (!isAllOk)
                    {
                        TotalStatisticsData.单班NG数 += 1;
                        TotalStatisticsData.单节NG数 += 1;
                    }
                    for (int i = 0; i < res.Length; i++)
                    {
                        // Looks up the statistics record by the defect name at the same index as
                        // res, so BadStatistic must list the three pairs in AC, BD, EF order.
                        BadStatisticsData StatisticsData = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别);
                        if (!res[i])
                        {
                            StatisticsData.单班NG数 += 1;
                            StatisticsData.单节NG数 += 1;

                            // The reject rate is the pair's shift NG count over the shift total,
                            // rounded to four decimals.
                            StatisticsData.单班不良率 = Math.Round(StatisticsData.单班NG数 / ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数, 4);
                            // When the section NG count passes its limit, an alarm is logged and,
                            // if alarms are enabled, the PLC alarm output is raised; it is not
                            // cleared here.
                            if (StatisticsData.单节NG数 > StatisticsData.每节课水位)
                            {

                                LogHelper.WriteAlarmLog(ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别  + "单节水位超出" );
                                if (ConfigManager.Instance.ConfigSave.SaveModel.AlarmActive)
                                {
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


                string[] strHead = new string[]{
                "OK/NG", "FIXTURENO", "CAVENO", "CODE", "Direction", "COILNO", "TIME", "AA1-CC1", "BB1-DD1", "EE1-FF1","AA11",
                " BB11"," CC11", " DD11", " EE11", " FF11", "AC", "BD", "EF","GH"
              };
                // Station, serial, fixture and winder numbers come from the RFID configuration;
                // the serial key is built from the trigger number, and Direction is written as
                // "N".
                string[] strV = new string[]
                        {
                 isAllOk?"OK":"NG",RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid,"工装号").Value, CurrentInfo.Trigger.ToString(),RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "序列号" + CurrentInfo.Trigger.ToString()).Value
                       , "N", RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "绕线机号").Value ,System.DateTime.Now.ToString(),  AC.ToString(), BD.ToString(), EF.ToString(),
                        AA1.ToString(), BB1.ToString(), CC1.ToString(),DD1.ToString(),EE1.ToString(),FF1.ToString()
                        };
                SaveHandle.Instance.WriteCsv(strV, strHead);
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }

            try
            {
                // Runs after the CSV row is written, so the display shows values already recorded;
                // res is passed as the same array used above.
                DelShowMeasureData?.Invoke(AC.ToString(), BD.ToString(), EF.ToString(),res);
                
            }
            catch
            { }

            // Success needs all three pairs within tolerance; everything else after the alignment
            // check returns NG.
            return isAllOk ? (int)ErrorCode.Success : (int)ErrorCode.NG;
        }




        /// <summary>
        /// 距离计算
        /// </summary>
        /// <param name="line1">直线1</param>
        /// <param name="line2">直线2</param>
        /// <param name="mat2d">矫正</param>
        /// <param name="xy">true取第一方向距离,false取第二方向距离</param>
        /// <returns></returns>
        public HTuple DistanceLL(HObject line1, HObject line2, HTuple mat2d, bool xy)
        {
            // Each contour is reduced to the centroid of its points, so only the centroid counts,
            // not the line's direction or length. Both centroids go through mat2d, and the
            // absolute row or column difference is returned. Example: aligned centroids (100, 200)
            // and (130, 205) give 30 with xy true and 5 with false.
            HOperatorSet.AreaCenterPointsXld(line1, out _, out HTuple r1, out HTuple c1);
            HOperatorSet.AreaCenterPointsXld(line2, out _, out HTuple r2, out HTuple c2);
            HOperatorSet.AffineTransPoint2d(mat2d, r1, c1, out HTuple newr1, out HTuple newc1);
            HOperatorSet.AffineTransPoint2d(mat2d, r2, c2, out HTuple newr2, out HTuple newc2);
            HOperatorSet.TupleAbs(newr1 - newr2, out HTuple x);
            HOperatorSet.TupleAbs(newc1 - newc2, out HTuple y);
            return xy ? x : y;
        }
  
    }

}
