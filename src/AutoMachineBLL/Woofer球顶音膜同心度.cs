/*
 * Runs three vision jobs on one part, compares matching line positions across them, and turns the
 * results into an OK/NG code. Job v1 provides a centre point and a reference line. These build a
 * rotation that levels the part, plus the base lines A–F. Job v2 supplies lines A1–F1 and job v3
 * supplies a second A1–F1 set. Each of the six checks pairs opposite lines (A with C, B with D, E
 * with F), measures each line's offset from its counterpart after rotation, and fails when the two
 * offsets differ by more than 0.12 after pixel scaling. Results then go to annotated images,
 * per-item defect statistics, a CSV row and the DelShowMeasureData callback, which must be
 * assigned before the test runs.
 */
using AutoMachineDAL;
using AutoMachineModel;
using HalconDotNet;
using System;
using System.Windows.Forms;

namespace AutoMachineBLL
{
    /// <summary>
    /// Woofer球顶音膜同心度
    /// </summary>
    public class Woofer球顶音膜同心度
    {
        #region Singleton

        /// <summary>
        /// 音膜球顶同心度
        /// </summary>
        public static Woofer球顶音膜同心度 Instance { get; } = new Woofer球顶音膜同心度();

        #endregion Singleton


        /// <summary>
        /// 委托
        /// </summary>
        public delegate void DelShowMeasure(double AC, double BD, double EF, double AC2, double BD2, double EF2);

        /// <summary>
        /// 委托
        /// </summary>
        public DelShowMeasure DelShowMeasureData;



        /// <summary>
        /// 音膜球顶同心度
        /// </summary>
        private Woofer球顶音膜同心度()
        {
        }

        #region//Woofer球顶音膜同心度测试

        /// <summary>
        /// Woofer球顶音膜同心度测试
        /// </summary>
        /// <returns></returns>
        public int Woofer球顶音膜同心度测试()
        {
            //像素精度
            double PixelAccuracy = ConfigManager.Instance.ConfigSave.PixelAccuracy;

            //判断OK/NG
            bool ok = true;

            // One flag per check, in the fixed order AC, BD, EF, AC2, BD2, EF2. The statistics
            // loop below reads slot i against BadStatistic[i], so that list must hold at least six
            // entries in the same order.
            bool[] itemOk = new bool[] { true, true, true, true, true, true };
            // Starts at -1 because each check block increments it as its first statement. The six
            // blocks therefore land on slots 0 through 5, even when a block throws.
            int BadIndex = -1;

            // The six results stay 0 when a check is skipped or throws before assignment. That 0
            // is what gets written to the CSV and sent to the callback.
            double AC = 0;
            double BD = 0;
            double EF = 0;
            double AC2 = 0;
            double BD2 = 0;
            double EF2 = 0;




            //保存图片文件夹
            string pa = GetSavePath.GetImageFile();
            // An empty folder string skips directory creation. Any other path is created if it
            // does not exist yet.
            if (pa != "")
            {
                if (!System.IO.Directory.Exists(pa))
                {
                    System.IO.Directory.CreateDirectory(pa);
                }
            }


            //音膜球顶同心度中心点（CCD1)...采图并识别
            VisionJob v1 = ConfigVision.GetVisionJobByName("woofer音膜球顶同心度中心点");

            // The result of this first job is used only to pick the image path. The centre and
            // line tools it produces are checked separately at the IsSuccess test below.
            bool j1 = VisionHandle.Instance.JobExe(v1);//执行JOB
            // The save path is chosen from the image folder and this job's result. The suffix "1"
            // keeps this dump apart from the other two images of the same part.
            string path1 = GetSavePath.GetImagePath(pa, j1);
            HOperatorSet.DumpWindow(v1.hwim.HalconID, "jpg", path1 + "1");




            //音膜球顶同心度（CCD1)...采图并识别
            VisionJob v2 = ConfigVision.GetVisionJobByName("woofer音膜球顶同心度");

            bool j2 = VisionHandle.Instance.JobExe(v2);//执行JOB
            string path2 = GetSavePath.GetImagePath(pa, j2);
            // The v2 window is dumped with suffix "2" right after its job runs. This happens
            // before any overlays are drawn, because all annotations go onto the v3 window.
            HOperatorSet.DumpWindow(v2.hwim.HalconID, "jpg", path2 + "2");

            //音膜球顶边缘同心度（CCD2)...采图并识别
            VisionJob v3 = ConfigVision.GetVisionJobByName("woofer球顶音膜边缘同心度");

            // The overall result of this job is ignored. Each of its A1–F1 tools is instead
            // checked for IsSuccess inside the checks that use it.
            VisionHandle.Instance.JobExe(v3);//执行JOB





            // Only a failed v2 job causes this early exit. It returns before any measurement, so
            // no third image, statistics, CSV row or callback is produced for this part.
            if (!j2) return (int)ErrorCode.未收到产品;//测量失败，返回10

            //变换
            VisionTool v1_连线 = ConfigVision.GetVisionToolByName(v1, "连线");
            // The base lines A–F below are read from job v1, the same job that supplies the centre
            // point and reference line.
            VisionTool v1_中心点 = ConfigVision.GetVisionToolByName(v1, "中心点");

            VisionTool v2_A = ConfigVision.GetVisionToolByName(v1, "A");
            VisionTool v2_B = ConfigVision.GetVisionToolByName(v1, "B");
            VisionTool v2_C = ConfigVision.GetVisionToolByName(v1, "C");
            VisionTool v2_D = ConfigVision.GetVisionToolByName(v1, "D");
            VisionTool v2_E = ConfigVision.GetVisionToolByName(v1, "E");
            VisionTool v2_F = ConfigVision.GetVisionToolByName(v1, "F");

            // These A1–F1 tools come from job v2 and feed the first three checks (AC, BD, EF).
            VisionTool v2_A1 = ConfigVision.GetVisionToolByName(v2, "A1");
            VisionTool v2_B1 = ConfigVision.GetVisionToolByName(v2, "B1");
            VisionTool v2_C1 = ConfigVision.GetVisionToolByName(v2, "C1");
            VisionTool v2_D1 = ConfigVision.GetVisionToolByName(v2, "D1");
            VisionTool v2_E1 = ConfigVision.GetVisionToolByName(v2, "E1");
            VisionTool v2_F1 = ConfigVision.GetVisionToolByName(v2, "F1");

            // A second A1–F1 set from job v3 feeds the last three checks (AC2, BD2, EF2), each
            // compared against the same v1 base lines.
            VisionTool v3_A1 = ConfigVision.GetVisionToolByName(v3, "A1");
            VisionTool v3_B1 = ConfigVision.GetVisionToolByName(v3, "B1");
            VisionTool v3_C1 = ConfigVision.GetVisionToolByName(v3, "C1");
            VisionTool v3_D1 = ConfigVision.GetVisionToolByName(v3, "D1");
            VisionTool v3_E1 = ConfigVision.GetVisionToolByName(v3, "E1");
            VisionTool v3_F1 = ConfigVision.GetVisionToolByName(v3, "F1");


            // Without both the centre point and the reference angle there is no rotation to build.
            // The part is returned as NG straight away, again skipping images, statistics, CSV and
            // callback.
            if (!v1_中心点.IsSuccess || !v1_连线.IsSuccess) return (int)ErrorCode.NG; //计算旋转中心点的参数失败判为NG



            // Builds a rigid transform that keeps the centre point fixed and turns the reference
            // line's angle to 0. In other words, it rotates the image by minus outAngle about that
            // centre. Every DistanceLL call uses this matrix, so the row and column offsets are
            // measured in the part's own levelled frame rather than the camera's.
            HOperatorSet.VectorAngleToRigid(v1_中心点.outRow, v1_中心点.outColumn, v1_连线.outAngle,
                                            v1_中心点.outRow, v1_中心点.outColumn, 0, out HTuple MatRotateCenter);

            try
            {
                // Slot 0 (AC). The increment comes before the condition, so a missing tool or an
                // exception still marks the right slot as failed.
                BadIndex = BadIndex + 1;
                if (v2_A.IsSuccess && v2_C.IsSuccess && v2_A1.IsSuccess && v2_C1.IsSuccess)
                {
                    // Passing true asks DistanceLL for vertical (row) offsets. A/C and B/D are
                    // compared by row, while E/F below use column offsets.
                    HTuple distanceA = DistanceLL(v2_A.outLine, v2_A1.outLine, MatRotateCenter, true);
                    HTuple distanceC = DistanceLL(v2_C.outLine, v2_C1.outLine, MatRotateCenter, true);

                    //缺陷像素  distanceA1、distance2
                    double AA1 = distanceA;
                    double CC1 = distanceC;

                    //缺陷计算 × 分辨率
                    AC = (distanceA - distanceC) * PixelAccuracy;
                    // The sign of the difference is dropped, so it does not matter which side of
                    // the pair is larger. For example, with offsets of 40 and 37 pixels and
                    // PixelAccuracy 0.02, the result is 3 × 0.02 = 0.06.
                    AC = Math.Abs(AC);
                    // Rounding to three decimals happens before the threshold test. A raw 0.1204
                    // becomes 0.120 and passes, while 0.1205 becomes 0.121 and fails.
                    AC = Math.Round(AC, 3);

                    // Strictly greater than, so a value of exactly 0.12 counts as OK. Continuing
                    // the example above, 0.06 passes.
                    if (AC > 0.12)
                    {
                        ok = false;
                        itemOk[BadIndex] = false;
                    }

                    //图片
                    v3.hwim.DispObj(v2_A.outLine, System.Drawing.Color.Orange);
                    // The line overlays and labels are drawn on the v3 window, which is the image
                    // saved last. The labels are placed at each line's centre from its tool
                    // output.
                    v3.hwim.DispMessage("A", v2_A.outCenterRow, v2_A.outCenterColumn, 20, System.Drawing.Color.Orange);

                    v3.hwim.DispObj(v2_A1.outLine, System.Drawing.Color.Orange);
                    v3.hwim.DispMessage("A1", v2_A1.outCenterRow, v2_A1.outCenterColumn, 20, System.Drawing.Color.Orange);

                    v3.hwim.DispObj(v2_C.outLine, System.Drawing.Color.Orange);
                    v3.hwim.DispMessage("C", v2_C.outCenterRow, v2_C.outCenterColumn, 20, System.Drawing.Color.Orange);

                    v3.hwim.DispObj(v2_C1.outLine, System.Drawing.Color.Orange);
                    v3.hwim.DispMessage("C1", v2_C1.outCenterRow, v2_C1.outCenterColumn, 20, System.Drawing.Color.Orange);




                    //显示测量
                    v3.hwim.DispMessage("AA1:" + Math.Round(AA1 * PixelAccuracy, 3), 1526, 1211, 20, System.Drawing.Color.Green);
                    v3.hwim.DispMessage("CC1:" + Math.Round(CC1 * PixelAccuracy, 3), 3224, 1211, 20, System.Drawing.Color.Green);
                    // The difference text is coloured from this check's own slot. It shows red
                    // only for this item, independent of the overall ok flag.
                    v3.hwim.DispMessage("AA1 - CC1:" + AC, 500, 1500, 20, itemOk[BadIndex] ? System.Drawing.Color.Green : System.Drawing.Color.Red);


                }
                else
                {
                    // Any missing tool in the group fails the item, and its value stays 0.
                    ok = false;
                    itemOk[BadIndex] = false;
                }
            }
            catch
            {
                // An exception from the distance calculation or from drawing also fails the item.
                // If the exception happens after the value was assigned, that value is kept.
                ok = false;
                itemOk[BadIndex] = false;
            }


            try
            {
                // Slot 1 (BD). This follows the same steps as AC, using lines B/D with their v2
                // counterparts.
                BadIndex = BadIndex + 1;
                if (v2_B.IsSuccess && v2_D.IsSuccess && v2_B1.IsSuccess && v2_D1.IsSuccess)
                {
                    HTuple distanceB = DistanceLL(v2_B.outLine, v2_B1.outLine, MatRotateCenter, true);
                    HTuple distanceD = DistanceLL(v2_D.outLine, v2_D1.outLine, MatRotateCenter, true);

                    //缺陷像素  distanceA1、distance2
                    double BB1 = distanceB;
                    double DD1 = distanceD;

                    //缺陷计算 × 分辨率
                    BD = (distanceB - distanceD) * PixelAccuracy;
                    BD = Math.Abs(BD);
                    BD = Math.Round(BD, 3);

                    if (BD > 0.12)
                    {
                        ok = false;
                        itemOk[BadIndex] = false;
                    }

                    //图片
                    v3.hwim.DispObj(v2_B.outLine, System.Drawing.Color.Orange);
                    v3.hwim.DispMessage("B", v2_B.outCenterRow, v2_B.outCenterColumn, 20, System.Drawing.Color.Orange);

                    v3.hwim.DispObj(v2_B1.outLine, System.Drawing.Color.Orange);
                    v3.hwim.DispMessage("B1", v2_B1.outCenterRow, v2_B1.outCenterColumn, 20, System.Drawing.Color.Orange);

                    v3.hwim.DispObj(v2_D.outLine, System.Drawing.Color.Orange);
                    v3.hwim.DispMessage("D", v2_D.outCenterRow, v2_D.outCenterColumn, 20, System.Drawing.Color.Orange);

                    v3.hwim.DispObj(v2_D1.outLine, System.Drawing.Color.Orange);
                    v3.hwim.DispMessage("D1", v2_D1.outCenterRow, v2_D1.outCenterColumn, 20, System.Drawing.Color.Orange);

                    //显示测量
                    v3.hwim.DispMessage("BB1:" + Math.Round(BB1 * PixelAccuracy, 3), 1589, 4501, 20, System.Drawing.Color.Green);
                    v3.hwim.DispMessage("DD1:" + Math.Round(DD1 * PixelAccuracy, 3), 3230, 4507, 20, System.Drawing.Color.Green);
                    v3.hwim.DispMessage("BB1 - DD1:" + BD, 600, 1500, 20, itemOk[BadIndex] ? System.Drawing.Color.Green : System.Drawing.Color.Red);

                }
                else
                {
                    ok = false;
                    itemOk[BadIndex] = false;
                }
            }
            catch
            {
                ok = false;
                itemOk[BadIndex] = false;
            }


            try
            {
                BadIndex = BadIndex + 1;
                if (v2_E.IsSuccess && v2_F.IsSuccess && v2_E1.IsSuccess && v2_F1.IsSuccess)
                {
                    // Passing false makes DistanceLL return column offsets for E and F.
                    HTuple distanceE = DistanceLL(v2_E.outLine, v2_E1.outLine, MatRotateCenter, false);
                    HTuple distanceF = DistanceLL(v2_F.outLine, v2_F1.outLine, MatRotateCenter, false);

                    //缺陷像素  distanceA1、distance2
                    double EE1 = distanceE;
                    double FF1 = distanceF;

                    //缺陷计算 × 分辨率
                    EF = (distanceE - distanceF) * PixelAccuracy;
                    EF = Math.Abs(EF);
                    EF = Math.Round(EF, 3);

                    if (EF > 0.12)
                    {
                        ok = false;
                        itemOk[BadIndex] = false;
                    }

                    //图片
                    v3.hwim.DispObj(v2_E.outLine, System.Drawing.Color.Orange);
                    v3.hwim.DispMessage("E", v2_E.outCenterRow, v2_E.outCenterColumn, 20, System.Drawing.Color.Orange);

                    v3.hwim.DispObj(v2_E1.outLine, System.Drawing.Color.Orange);
                    v3.hwim.DispMessage("E1", v2_E1.outCenterRow, v2_E1.outCenterColumn, 20, System.Drawing.Color.Orange);

                    v3.hwim.DispObj(v2_F.outLine, System.Drawing.Color.Orange);
                    v3.hwim.DispMessage("F", v2_F.outCenterRow, v2_F.outCenterColumn, 20, System.Drawing.Color.Orange);

                    v3.hwim.DispObj(v2_F1.outLine, System.Drawing.Color.Orange);
                    v3.hwim.DispMessage("F1", v2_F1.outCenterRow, v2_F1.outCenterColumn, 20, System.Drawing.Color.Orange);

                    //显示测量
                    v3.hwim.DispMessage("EE1:" + Math.Round(EE1 * PixelAccuracy, 3), 2397, 1386, 20, System.Drawing.Color.Green);
                    v3.hwim.DispMessage("FF1:" + Math.Round(FF1 * PixelAccuracy, 3), 2435, 4046, 20, System.Drawing.Color.Green);
                    v3.hwim.DispMessage("EE1 - FF1:" + EF, 700, 1500, 20, itemOk[BadIndex] ? System.Drawing.Color.Green : System.Drawing.Color.Red);


                }
                else
                {
                    ok = false;
                    itemOk[BadIndex] = false;
                }
            }
            catch
            {
                ok = false;
                itemOk[BadIndex] = false;
            }


            try
            {
                // Slot 3 (AC2). This check uses the same v1 base lines but takes the counterparts
                // from job v3. Unlike the first three checks, it only writes text and does not
                // redraw the lines.
                BadIndex = BadIndex + 1;
                if (v2_A.IsSuccess && v2_C.IsSuccess && v3_A1.IsSuccess && v3_C1.IsSuccess)
                {
                    HTuple distanceA = DistanceLL(v2_A.outLine, v3_A1.outLine, MatRotateCenter, true);
                    HTuple distanceC = DistanceLL(v2_C.outLine, v3_C1.outLine, MatRotateCenter, true);

                    //缺陷像素  distanceA1、distance2
                    double AA2 = distanceA;
                    double CC2 = distanceC;

                    //缺陷计算 × 分辨率
                    AC2 = (distanceA - distanceC) * PixelAccuracy;
                    AC2 = Math.Abs(AC2);
                    AC2 = Math.Round(AC2, 3);

                    if (AC2 > 0.12)
                    {
                        ok = false;
                        itemOk[BadIndex] = false;
                    }

                    //显示测量
                    v3.hwim.DispMessage("AA2:" + Math.Round(AA2 * PixelAccuracy, 3), 1726, 1211, 20, System.Drawing.Color.Green);
                    v3.hwim.DispMessage("CC2:" + Math.Round(CC2 * PixelAccuracy, 3), 3424, 1211, 20, System.Drawing.Color.Green);
                    // The AA2/CC2 texts sit at different coordinates from the AA1/CC1 texts, so
                    // both sets can appear on the same window.
                    v3.hwim.DispMessage("AA2 - CC2:" + AC2, 500, 3500, 20, itemOk[BadIndex] ? System.Drawing.Color.Green : System.Drawing.Color.Red);


                }
                else
                {
                    ok = false;
                    itemOk[BadIndex] = false;
                }
            }
            catch
            {
                ok = false;
                itemOk[BadIndex] = false;
            }

            try
            {
                // Slot 4 (BD2), with counterparts B1/D1 from job v3.
                BadIndex = BadIndex + 1;
                if (v2_B.IsSuccess && v2_D.IsSuccess && v3_B1.IsSuccess && v3_D1.IsSuccess)
                {
                    HTuple distanceB = DistanceLL(v2_B.outLine, v3_B1.outLine, MatRotateCenter, true);
                    HTuple distanceD = DistanceLL(v2_D.outLine, v3_D1.outLine, MatRotateCenter, true);

                    //缺陷像素  distanceA1、distance2
                    double BB2 = distanceB;
                    double DD2 = distanceD;

                    //缺陷计算 × 分辨率
                    BD2 = (distanceB - distanceD) * PixelAccuracy;
                    BD2 = Math.Abs(BD2);
                    BD2 = Math.Round(BD2, 3);

                    if (BD2 > 0.12)
                    {
                        ok = false;
                        itemOk[BadIndex] = false;
                    }

                    //显示测量
                    v3.hwim.DispMessage("BB2:" + Math.Round(BB2 * PixelAccuracy, 3), 1789, 4501, 20, System.Drawing.Color.Green);
                    v3.hwim.DispMessage("DD2:" + Math.Round(DD2 * PixelAccuracy, 3), 3430, 4507, 20, System.Drawing.Color.Green);
                    v3.hwim.DispMessage("BB2 - DD2:" + BD2, 600, 3500, 20, itemOk[BadIndex] ? System.Drawing.Color.Green : System.Drawing.Color.Red);

                }
                else
                {
                    ok = false;
                    itemOk[BadIndex] = false;
                }
            }
            catch
            {
                ok = false;
                itemOk[BadIndex] = false;
            }


            try
            {
                // Slot 5 (EF2), with column offsets against job v3's E1/F1.
                BadIndex = BadIndex + 1;
                if (v2_E.IsSuccess && v2_F.IsSuccess && v3_E1.IsSuccess && v3_F1.IsSuccess)
                {
                    HTuple distanceE = DistanceLL(v2_E.outLine, v3_E1.outLine, MatRotateCenter, false);
                    HTuple distanceF = DistanceLL(v2_F.outLine, v3_F1.outLine, MatRotateCenter, false);

                    //缺陷像素  distanceA1、distance2
                    double EE2 = distanceE;
                    double FF2 = distanceF;

                    //缺陷计算 × 分辨率
                    EF2 = (distanceE - distanceF) * PixelAccuracy;
                    EF2 = Math.Abs(EF2);
                    EF2 = Math.Round(EF2, 3);

                    if (EF2 > 0.12)
                    {
                        ok = false;
                        itemOk[BadIndex] = false;
                    }


                    //显示测量
                    v3.hwim.DispMessage("EE2:" + Math.Round(EE2 * PixelAccuracy, 3), 2597, 1386, 20, System.Drawing.Color.Green);
                    v3.hwim.DispMessage("FF2:" + Math.Round(FF2 * PixelAccuracy, 3), 2635, 4046, 20, System.Drawing.Color.Green);
                    v3.hwim.DispMessage("EE2 - FF2:" + EF2, 700, 3500, 20, itemOk[BadIndex] ? System.Drawing.Color.Green : System.Drawing.Color.Red);


                }
                else
                {
                    ok = false;
                    itemOk[BadIndex] = false;
                }
            }
            catch
            {
                ok = false;
                itemOk[BadIndex] = false;
            }


            // The final annotated v3 image is saved under a path chosen by the overall result, not
            // by job v3's own result.
            string path3 = GetSavePath.GetImagePath(pa, ok);
            HOperatorSet.DumpWindow(v3.hwim.HalconID, "jpg", path3 + "3");

            try
            {
                // Statistics are updated only while this input reads false. Otherwise the part is
                // not counted at all.
                if (IOBoardHandle.Instance.InPut[In.安全光栅] == false)
                {
                    // The section and shift totals are incremented before the loop. As a result,
                    // the rate computed inside the loop already includes the current part.
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单节总数 = ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单节总数 + 1;
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数 = ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数 + 1;

                    var BadTotal = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, "Total");
                    for (int i = 0; i < itemOk.Length; i++)
                    {
                        // Each slot is matched to its statistics entry by the defect name stored
                        // at the same index. The "Total" entry fetched above is handled
                        // separately.
                        var Bad = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别);

                        if (itemOk[i] == false)
                        {
                            Bad.单班NG数 = Bad.单班NG数 + 1;
                            Bad.单节NG数 = Bad.单节NG数 + 1;

                            // Shift defect rate equals the shift NG count divided by the shift
                            // total. For example, 3 NG out of a total of 150 gives 3/150.
                            Bad.单班不良率 = Bad.单班NG数 / ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数;
                            // Once the section NG count exceeds the limit, an alarm log is written
                            // on every further failure of that item. The PLC output is set only
                            // when alarms are enabled in the save settings.
                            if (Bad.单节NG数 > Bad.每节课水位)
                            {
                                LogHelper.WriteAlarmLog(ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别 + "单节水位超出");
                                if (ConfigManager.Instance.ConfigSave.SaveModel.AlarmActive)
                                {
                                    IOBoardHandle.Instance.SetOutPut(Out.PLC报警, true);
                                }
                            }
                        }
                    }
                    // The Total entry counts at most one NG per part, however many of the six
                    // items failed.
                    if (ok == false)
                    {
                        BadTotal.单班NG数 = BadTotal.单班NG数 + 1;
                        BadTotal.单节NG数 = BadTotal.单节NG数 + 1;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in the statistics step is logged and does not change the returned
                // result.
                LogHelper.WriteErrorLog(ex);
            }

            try
            {
                // Names and values are parallel arrays of 13 entries and must stay aligned. The
                // Direction column is always written empty, and the six measurements follow in
                // slot order.
                string[] names = new string[] { "OK/NG", "Fixtureno", "Caveno", "Code", "Direction", "Coilno", "Time","AA1-CC1", "BB1-DD1", "EE1-FF1", "AA2-CC2", "BB2-DD2", "EE2-FF2"};
                string[] values = new string[] { ok == true ? "OK" : "NG", RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "工装号").Value
                                                , CurrentInfo.Trigger.ToString(), RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "序列号" + CurrentInfo.Trigger).Value, ""
                                                , RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "绕线机号").Value, DateTime.Now.ToString()
                                                , AC.ToString(), BD.ToString(), EF.ToString(), AC2.ToString(), BD2.ToString(), EF2.ToString()};
                // The measurements are written after statistics. A failure while reading the RFID
                // fields or writing the file is logged and does not affect the result.
                SaveHandle.Instance.WriteCsv(values, names);
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }

            // The six values are sent in slot order. Skipped checks arrive as 0.
            DelShowMeasureData.Invoke(AC, BD, EF, AC2, BD2, EF2);

            // Returns Success only when all six checks passed. Any failed or skipped check gives
            // NG.
            return ok ? (int)ErrorCode.Success : (int)ErrorCode.NG;


        }
        #endregion



        /// <summary>
        /// 线线距离
        /// </summary>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        /// <param name="mat2d"></param>
        /// <param name="xy"></param>
        /// <returns></returns>
        public HTuple DistanceLL(HObject line1, HObject line2, HTuple mat2d, bool xy)
        {
            // Reduces each contour to the centroid of its points, rotates both centroids with the
            // given matrix, and returns the absolute row difference when xy is true or the column
            // difference otherwise. For example, rotated centres at (100, 50) and (130, 52) give
            // 30 for xy true and 2 for xy false. The result is in pixels; callers scale it by
            // PixelAccuracy.
            HOperatorSet.AreaCenterPointsXld(line1, out HTuple line1Area, out HTuple line1CenterRow, out HTuple line1CenterCol);
            HOperatorSet.AreaCenterPointsXld(line2, out HTuple line2Area, out HTuple line2CenterRow, out HTuple line2CenterCol);


            HOperatorSet.AffineTransPoint2d(mat2d, line1CenterRow, line1CenterCol, out HTuple ProjRow21, out HTuple ProjCol21);
            HOperatorSet.AffineTransPoint2d(mat2d, line2CenterRow, line2CenterCol, out HTuple ProjRow31, out HTuple ProjCol31);

            // Using the absolute difference makes the result independent of argument order. Either
            // way, the value is never negative.
            HOperatorSet.TupleAbs(ProjRow21 - ProjRow31, out HTuple rowDis);
            HOperatorSet.TupleAbs(ProjCol21 - ProjCol31, out HTuple colDis);
            return xy ? rowDis : colDis;
        }



    }
}
