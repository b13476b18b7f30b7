/*
 * Runs the "woofer弯线尺寸" vision job and turns its tool outputs into nine pass/fail checks: the B–E
 * and H–K contour distances, six P1–P6 point-to-line distances, and a bright-area check inside two
 * boxes placed relative to the center point. Each check writes into a shared results array through
 * a running index k and clears the overall flag when it fails or throws. Unless the presence tool
 * fails, the method then updates the bad-statistics counters, appends a CSV row, dumps the display
 * window as a jpg and passes the values to the DelShowMeasureData subscriber. It returns Success
 * or NG, or the no-product code when the presence tool fails.
 */
using AutoMachineDAL;
using AutoMachineModel;
using HalconDotNet;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace AutoMachineBLL
{
    public class Woofer弯线尺寸
    {
        #region 单例模式
        /// <summary>
        /// Static initializer plus the private constructor below keep this to one shared instance.
        /// </summary>
        public static Woofer弯线尺寸 Instance { get; } = new Woofer弯线尺寸();
        private Woofer弯线尺寸() { }
        #endregion

        /// <summary>
        /// Receives the BE and HK distances, the six P distances and the nine per-check flags in
        /// results order.
        /// </summary>
        public delegate void DelShowMeasure(double BE, double HK, double[] PPd, bool[] m_res);
        /// <summary>
        /// Invoked once at the end of each test; with no subscriber the null-conditional call skips
        /// it.
        /// </summary>
        public DelShowMeasure DelShowMeasureData;

        public int Woofer弯线尺寸测试()
        {
            // Scale factor that turns pixel distances into the units of the tolerance limits
            // below; the area check also divides millimetre offsets by it, so it must be non-zero.
            double pixel = ConfigManager.Instance.ConfigSave.PixelAccuracy;
            bool m_flag = true;

            // Nine slots: 0 is BE, 1 is HK, 2 to 7 are P1 to P6 and 8 is the area check. The
            // statistics loop maps each slot by position to BadStatistic[i], so this order must
            // stay fixed.
            bool[] results = new bool[] { true, true, true, true, true, true, true, true, true };
            // Starts at -1 and is incremented once at the start of each check, so the first check
            // writes slot 0. Every branch, including the failure branch for the P checks, must
            // advance it exactly once per check, or later checks land in the wrong slot.
            int k = -1;
            double BEMeasure = 0;
            double HKMeasure = 0;
            double[] PPdMeasure = new double[6];
            // Per-P offset added after rounding; only P3 gets one, so a raw 7.000 for P3 is
            // reported as 7.06.
            double[] pvrSize = new double[] { 0, 0, 0.06, 0, 0, 0 };


            VisionJob visionJob = ConfigVision.GetVisionJobByName("woofer弯线尺寸");

            // Tools are read below only after the job has run, since their IsSuccess and output
            // values come from this execution.
            VisionHandle.Instance.JobExe(visionJob);


            VisionTool visionTool有无 = ConfigVision.GetVisionToolByName(visionJob, "有无");
            // Returning here skips statistics, the CSV row, the image dump and the callback, so an
            // empty station leaves no record.
            if (!visionTool有无.IsSuccess)
            {
                return (int)ErrorCode.未收到产品;
            }

            VisionTool visionToolB = ConfigVision.GetVisionToolByName(visionJob, "B");
            VisionTool visionToolE = ConfigVision.GetVisionToolByName(visionJob, "E");
            try
            {
                // Incremented inside the try so that the catch also marks slot 0.
                k++;
                if (visionToolB.IsSuccess && visionToolE.IsSuccess)
                {
                    HTuple distance;
                    HTuple distanceMax;
                    // The point_to_point mode gives the minimum distance between the two contours;
                    // only that minimum is used.
                    HOperatorSet.DistanceCc(visionToolB.outLine, visionToolE.outLine, "point_to_point", out distance, out distanceMax);

                    // Example: 1065 px at a pixel factor of 0.01 gives 10.65 - 0.15 = 10.5, which
                    // Abs and rounding to three decimals keep at 10.5, inside the window.
                    BEMeasure = distance.D * pixel + -0.15;
                    BEMeasure = Math.Abs(BEMeasure);
                    BEMeasure = Math.Round(BEMeasure, 3);

                    // Both limits are inclusive: exactly 10.45 or 10.55 passes.
                    if (BEMeasure > 10.55 || BEMeasure < 10.45)
                    {
                        m_flag = false;
                        results[k] = false;

                    }

                    // The colour repeats the same limit test, so the on-screen verdict matches
                    // slot 0.
                    visionJob.hwim.DispMessage("BE:" + BEMeasure, 600, 2500, 20, (BEMeasure > 10.55 || BEMeasure < 10.45) ? Color.Red : Color.LimeGreen, false);
                }
                else
                {
                    m_flag = false;
                    results[k] = false;

                }
            }
            catch
            {
                m_flag = false;
                results[k] = false;
            }

            VisionTool visionToolH = ConfigVision.GetVisionToolByName(visionJob, "H");
            VisionTool visionToolK = ConfigVision.GetVisionToolByName(visionJob, "K");
            try
            {
                k++;
                if (visionToolH.IsSuccess && visionToolK.IsSuccess)
                {
                    HTuple distance;
                    HTuple distanceMax;
                    HOperatorSet.DistanceCc(visionToolH.outLine, visionToolK.outLine, "point_to_point", out distance, out distanceMax);
                    // Same scheme as BE with a -0.25 correction and a 25.243–25.343 window.
                    HKMeasure = distance.D * pixel + -0.25;
                    HKMeasure = Math.Abs(HKMeasure);
                    HKMeasure = Math.Round(HKMeasure, 3);

                    if (HKMeasure > 25.343 || HKMeasure < 25.243)
                    {
                        m_flag = false;
                        results[k] = false;

                    }

                    visionJob.hwim.DispMessage("HK:" + HKMeasure, 800, 2500, 20, (HKMeasure > 25.343 || HKMeasure < 25.243) ? Color.Red : Color.LimeGreen, false);

                }
                else
                {
                    m_flag = false;
                    results[k] = false;
                }
            }
            catch
            {
                m_flag = false;
                results[k] = false;
            }

            VisionTool visionTool中心点 = ConfigVision.GetVisionToolByName(visionJob, "中心点");
            VisionTool visionTool中心线 = ConfigVision.GetVisionToolByName(visionJob, "中心线");
            VisionTool visionTool旋转 = ConfigVision.GetVisionToolByName(visionJob, "旋转");

            // If either center tool fails, all six P slots are marked failed in the else branch,
            // and k still advances six times so the area check lands on slot 8.
            if (visionTool中心点.IsSuccess && visionTool中心线.IsSuccess)
            {
                HTuple phi;
                HOperatorSet.TupleRad(90, out phi);
                HTuple hv_HomMat2D;
                // Rigid transform that rotates 90 degrees about the center point with no shift;
                // applied to the center line, it yields the perpendicular line used for P1 and P4.
                HOperatorSet.VectorAngleToRigid(visionTool中心点.outRow, visionTool中心点.outColumn, 0, visionTool中心点.outRow, visionTool中心点.outColumn, phi, out hv_HomMat2D);
                HObject hv_ContoursAffinTrans;
                HOperatorSet.AffineTransContourXld(visionTool中心线.outLine, out hv_ContoursAffinTrans, hv_HomMat2D);

                visionJob.hwim.DispObj(hv_ContoursAffinTrans, Color.Blue);

                for (int i = 0; i < 6; i++)
                {
                    k++;
                    string visionToolName = "P" + (i + 1);
                    VisionTool visionTool = ConfigVision.GetVisionToolByName(visionJob, visionToolName);
                    try
                    {
                        if (visionTool.IsSuccess)
                        {

                            HTuple distance;
                            // P1 and P4 are measured to the rotated perpendicular line, and the
                            // others to the center line itself.
                            if ((i + 1) == 1 || (i + 1) == 4)
                                HOperatorSet.DistancePc(hv_ContoursAffinTrans, visionTool.outCenterRow, visionTool.outCenterColumn, out distance, out HTuple strem);
                            else
                                HOperatorSet.DistancePc(visionTool中心线.outLine, visionTool.outCenterRow, visionTool.outCenterColumn, out distance, out HTuple strem);

                            PPdMeasure[i] = Math.Round(distance.D * pixel, 3) + pvrSize[i];
                            if ((i + 1) == 1 || (i + 1) == 4)
                            {
                                // P1 and P4 use the 1.72–2.12 window and the rest use 7.01–7.41,
                                // the same ranges printed in the CSV headers.
                                if (PPdMeasure[i] < 1.72 || PPdMeasure[i] > 2.12)
                                {
                                    m_flag = false;
                                    results[k] = false;

                                }

                            }
                            else
                            {
                                if (PPdMeasure[i] < 7.01 || PPdMeasure[i] > 7.41)
                                {
                                    m_flag = false;
                                    results[k] = false;

                                }
                            }
                            visionJob.hwim.DispObj(visionTool.outLine, Color.Red);
                            // The label colour is read from results[k], so it reflects the check
                            // just made, including its range test.
                            visionJob.hwim.DispMessage("P" + (i + 1) + ":" + PPdMeasure[i], visionTool.outCenterRow, visionTool.outCenterColumn, results[k] ? Color.LimeGreen : Color.Red, false);

                        }
                        else
                        {
                            m_flag = false;
                            results[k] = false;
                        }
                    }
                    catch
                    {
                        m_flag = false;
                        results[k] = false;
                    }
                }

                // The rotated contour exists only in this branch and is released here once all six
                // P checks are done.
                if (hv_ContoursAffinTrans != null) 
                hv_ContoursAffinTrans.Dispose();


            }
            else
            {
                m_flag = false;
                for (int i = 0; i < 6; i++)
                {
                    k++;
                    results[k] = false;
                }
            }



            // k becomes 8 here, the slot for the bright-area check.
            k++;
            try
            {
                // Values named Row hold column coordinates (outColumn plus offset) and values
                // named Col hold row coordinates; GenRegionLine below takes the Col arrays as
                // rows, so the boxes sit at the intended place. At a pixel factor of 0.01, box 1
                // spans rows 737 to 667 pixels above the center and columns 1388 to 1438 pixels to
                // its right.
                double rectL1Row1 = visionTool中心点.outColumn + 13.88 / pixel;
                double rectL1Row2 = visionTool中心点.outColumn + 14.38 / pixel;
                double rectL1Row3 = visionTool中心点.outColumn + 14.38 / pixel;
                double rectL1Row4 = visionTool中心点.outColumn + 13.88 / pixel;

                double rectL1Col1 = visionTool中心点.outRow - 7.37 / pixel;
                double rectL1Col2 = visionTool中心点.outRow - 7.37 / pixel;
                double rectL1Col3 = visionTool中心点.outRow - 6.67 / pixel;
                double rectL1Col4 = visionTool中心点.outRow - 6.67 / pixel;

                double rectL2Row1 = visionTool中心点.outColumn + 13.88 / pixel;
                double rectL2Row2 = visionTool中心点.outColumn + 14.38 / pixel;
                double rectL2Row3 = visionTool中心点.outColumn + 14.38 / pixel;
                double rectL2Row4 = visionTool中心点.outColumn + 13.88 / pixel;

                // Subtracting negative offsets places box 2 below the center, 655 to 725 pixels at
                // a pixel factor of 0.01, as a mirror of box 1.
                double rectL2Col1 = visionTool中心点.outRow - -6.55 / pixel;
                double rectL2Col2 = visionTool中心点.outRow - -6.55 / pixel;
                double rectL2Col3 = visionTool中心点.outRow - -7.25 / pixel;
                double rectL2Col4 = visionTool中心点.outRow - -7.25 / pixel;

                // Draws the four edges of each box, each edge ending at the next corner and the
                // last one closing back to the first; Union1 and the convex ShapeTrans below fill
                // these outlines into solid quadrilaterals.
                HOperatorSet.GenRegionLine(out HObject Rectangle1, (new HTuple(rectL1Col1)).TupleConcat(rectL1Col2).TupleConcat(rectL1Col3).TupleConcat(rectL1Col4), (new HTuple(rectL1Row1)).TupleConcat(rectL1Row2).TupleConcat(rectL1Row3).TupleConcat(rectL1Row4),
                    (new HTuple(rectL1Col2)).TupleConcat(rectL1Col3).TupleConcat(rectL1Col4).TupleConcat(rectL1Col1), (new HTuple(rectL1Row2)).TupleConcat(rectL1Row3).TupleConcat(rectL1Row4).TupleConcat(rectL1Row1));

                HOperatorSet.GenRegionLine(out HObject Rectangle2, (new HTuple(rectL2Col1)).TupleConcat(rectL2Col2).TupleConcat(rectL2Col3).TupleConcat(rectL2Col4), (new HTuple(rectL2Row1)).TupleConcat(rectL2Row2).TupleConcat(rectL2Row3).TupleConcat(rectL2Row4),
                    (new HTuple(rectL2Col2)).TupleConcat(rectL2Col3).TupleConcat(rectL2Col4).TupleConcat(rectL2Col1), (new HTuple(rectL2Row2)).TupleConcat(rectL2Row3).TupleConcat(rectL2Row4).TupleConcat(rectL2Row1));



                // Rotates about the center point by the center line's angle so that both boxes
                // follow the part's orientation.
                HOperatorSet.VectorAngleToRigid(visionTool中心点.outRow, visionTool中心点.outColumn, 0, visionTool中心点.outRow, visionTool中心点.outColumn, visionTool中心线.outAngle, out HTuple MovRPH);


                {


                    HObject ObjectsConcat;
                    HOperatorSet.Union1(Rectangle1, out Rectangle1);
                    HOperatorSet.Union1(Rectangle2, out Rectangle2);
                    HOperatorSet.ShapeTrans(Rectangle1, out HObject RegionTrans, "convex");
                    HOperatorSet.ShapeTrans(Rectangle2, out HObject RegionTrans1, "convex");
                    HOperatorSet.ConcatObj(RegionTrans, RegionTrans1, out ObjectsConcat);
                    HOperatorSet.Union1(ObjectsConcat, out ObjectsConcat);

                    // Builds two masks from the merged boxes: one widened by 100 rows (the band)
                    // and one widened by 5 columns. Both dilations happen before rotation, so they
                    // follow the unrotated image axes.
                    HOperatorSet.DilationRectangle1(ObjectsConcat, out HObject RegionDilation5, 1, 100);
                    HOperatorSet.DilationRectangle1(ObjectsConcat, out ObjectsConcat, 5, 1);
                    HOperatorSet.AffineTransRegion(ObjectsConcat, out ObjectsConcat, MovRPH, "nearest_neighbor");
                    HOperatorSet.AffineTransRegion(RegionDilation5, out RegionDilation5, MovRPH, "nearest_neighbor");

                    // Both masks crop the image output of the 旋转 tool, not the job image.
                    HOperatorSet.ReduceDomain(visionTool旋转.outImage, ObjectsConcat, out HObject ImageReduced9);
                    HOperatorSet.ReduceDomain(visionTool旋转.outImage, RegionDilation5, out HObject ImageReduced10);

                    visionJob.hwim.DispObj(ObjectsConcat, Color.Blue);
                    // Counts only near-saturated pixels, grey values 230 to 255.
                    HOperatorSet.Threshold(ImageReduced9, out HObject Region10, 230, 255);
                    HOperatorSet.Threshold(ImageReduced10, out HObject Region11, 230, 255);
                    HOperatorSet.AreaCenter(Region10, out HTuple Area5, out HTuple Row11, out HTuple Column11);
                    HOperatorSet.AreaCenter(Region11, out HTuple Area6, out HTuple Row12, out HTuple Column12);
                    // Bright pixels of the band that fall outside the boxes are drawn in red, so
                    // they can be compared with the green in-box area.
                    HOperatorSet.Difference(Region11, Region10, out HObject RegionDifference);
                    visionJob.hwim.DispObj(Region10, Color.LimeGreen);
                    visionJob.hwim.DispObj(RegionDifference, Color.Red);
                    // Slot 8 fails if the box area has fewer bright pixels than the band, or fewer
                    // than 2000 bright pixels in total.
                    if (Area5.D < Area6.D)
                    {
                        m_flag = false;
                        results[k] = false;
                    }
                    if (Area5.D < 2000)
                    {
                        m_flag = false;
                        results[k] = false;
                    }

                    ObjectsConcat.Dispose();
                    RegionDilation5.Dispose();
                    ImageReduced9.Dispose();
                    ImageReduced10.Dispose();
                    Region10.Dispose();
                    Region11.Dispose();
                    RegionDifference.Dispose();
                    Rectangle1.Dispose();
                    Rectangle2.Dispose();
                    RegionTrans.Dispose();
                    RegionTrans1.Dispose();
                }
            }
            catch
            {
                m_flag = false;
                results[k] = false;
            }


            try
            {
                // Statistics are counted only when the safety-light input reads false.
                if (!IOBoardHandle.Instance.InPut[In.安全光栅])
                {
                    // Shift and section totals rise once per measured part, before the per-check
                    // NG counts.
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单节总数 += 1;
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数 += 1;
                    BadStatisticsData badStatisticsData = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, "Total");
                    for (int i = 0; i < results.Length; i++)
                    {
                        // Looks up the record named by the i-th configured defect, so BadStatistic
                        // needs at least nine entries in results order.
                        BadStatisticsData cbadStatisticsData = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别);
                        if (!results[i])
                        {
                            cbadStatisticsData.单班NG数 += 1;
                            cbadStatisticsData.单节NG数 += 1;

                            // Shift NG rate is that defect's shift NG count over the shift total
                            // just updated.
                            cbadStatisticsData.单班不良率 = cbadStatisticsData.单班NG数 / ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数;
                            // Raises the alarm log when the section NG count passes the defect's
                            // threshold; the PLC alarm output is set only when AlarmActive is on.
                            if (cbadStatisticsData.单节NG数 > cbadStatisticsData.每节课水位)
                            {
                                LogHelper.WriteAlarmLog(ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别 + "单节水位超出");
                                if (ConfigManager.Instance.ConfigSave.SaveModel.AlarmActive)
                                    IOBoardHandle.Instance.SetOutPut(Out.PLC报警, true);
                            }
                        }
                    }
                    // The Total record counts a failing part once, however many of its checks
                    // failed.
                    if (!m_flag)
                    {
                        badStatisticsData.单班NG数 += 1;
                        badStatisticsData.单节NG数 += 1;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }

            try
            {
                // Column order must match the data array below one for one.
                string[] heads = { "OK/NG", "FixtureNO", "CaveNo", "Code", "Direction", "CoilNO", "Time", "BE(10.45-10.55)", "HK(25.243-25.343)",
                    "P1(1.72 - 2.12)", "P2(7.01 - 7.41)", "P3(7.01 - 7.41)", "P4(1.72 - 2.12)", "P5(7.01 - 7.41)", "P6(7.01 - 7.41)" };

                // Direction is always "N" and the time holds only hours, minutes and seconds.
                string[] data = new string[] { m_flag ? "OK" : "NG", RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "工装号").Value, CurrentInfo.Trigger.ToString(),
                    RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "序列号" + CurrentInfo.Trigger.ToString()).Value, "N", RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "绕线机号").Value,
                    DateTime.Now.ToString("HH:mm:ss"), BEMeasure.ToString(), HKMeasure.ToString(), PPdMeasure[0].ToString(), PPdMeasure[1].ToString(), PPdMeasure[2].ToString(), PPdMeasure[3].ToString(), PPdMeasure[4].ToString(), PPdMeasure[5].ToString()};
                SaveHandle.Instance.WriteCsv(data, heads);
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }

            try
            {
                string ImageFile = GetSavePath.GetImageFile();
                // An empty path skips directory creation but is still passed to GetImagePath.
                if (ImageFile != "")
                {
                    if (!Directory.Exists(ImageFile))
                    {
                        Directory.CreateDirectory(ImageFile);
                    }
                }

                string fileName = GetSavePath.GetImagePath(ImageFile, m_flag);
                // Saves whatever the window shows, including the measurement overlays, with "2"
                // appended to the file name.
                HOperatorSet.DumpWindow(visionJob.hwim.HalconID, "jpg", fileName + "2");
            }
            catch (Exception ex)
            {

            }

            try
            {
                // Passes the same results array, so the subscriber sees the nine flags in slot
                // order.
                DelShowMeasureData?.Invoke(BEMeasure, HKMeasure, PPdMeasure, results);
            }
            catch
            {

            }

            return m_flag ? (int)ErrorCode.Success : (int)ErrorCode.NG;
        }
    }
}
