/*
 * Runs two vision jobs on a tweeter voice-coil lead image and turns their tool results into ten
 * distances plus one contour check. Each check decides one slot in an 11-entry pass array and also
 * clears a shared overall flag. The method then updates defect statistics, writes a CSV row and a
 * window snapshot, and hands the values to an optional display callback. The caller gets Success,
 * NG, or 未收到产品; the last comes back straight away, with no statistics, CSV or image, when the
 * presence tool fails. Every stage after the presence check has its own try block, so a failing
 * stage marks NG or logs an error instead of stopping the run.
 */
using System;
using AutoMachineModel;
using System.Drawing;
using VisonControl;
using HalconDotNet;
using System.Threading;
using System.IO;
using AutoMachineDAL;
using AutoMachineBLL;

namespace AutoMachineBLL
{
    public class Tweeter音圈弯线P2
    {
        /// <summary>
        /// Created eagerly when the type is first used; the private constructor means this is the
        /// only instance.
        /// </summary>
        private static Tweeter音圈弯线P2 _instance = new Tweeter音圈弯线P2();        //单例实体
        public static Tweeter音圈弯线P2 Instance                                       //单例模式
        {
            get { return _instance; }
        }
        /// <summary>
        /// Arguments are the four line distances, the six P distances and the per-check pass flags,
        /// in the same slot order as m_res.
        /// </summary>
        public delegate void DelTweeter音圈弯线ShowMeasure(double AD, double BE, double CF, double GH, double[] loopPSize, bool[] m_res);
        /// <summary>
        /// Optional subscriber; it is called with ?. at the end of the test, so leaving it null
        /// just skips the display.
        /// </summary>
        public DelTweeter音圈弯线ShowMeasure DelShowMeasureData;

        private Tweeter音圈弯线P2() { }
        public int Tweeter音圈弯线测试()
        {
            #region 初始化
            double Pixel = ConfigManager.Instance.ConfigSave.PixelAccuracy;
            // Calibrated offsets added after scaling: slots 0–3 belong to AD, BE, CF and GH, and
            // slots 4–9 (all zero) are read by the P loop through m_res_index.
            double[] Standard = new double[] { -0.12, -0.09, -0.09, -0.23, 0, 0, 0, 0, 0, 0 };
            bool IsOk = true;
            // One flag per check in fixed order: 0 AD, 1 BE, 2 CF, 3 GH, 4–9 P1–P6, 10 contour.
            // The statistics loop below reads BadStatistic[i] by the same positions.
            bool[] m_res = new bool[] { true, true, true, true, true, true, true, true, true, true, true };
            // Starts at -1 because every stage increments it before it can fail, so the catch
            // blocks always write the slot of the stage that threw.
            int m_res_index = -1;
            double AD_length = 0;
            double BE_length = 0;
            double CF_length = 0;
            double GH_length = 0;
            // Distances that are never computed stay 0 and are written to the CSV as 0.
            double[] P_length = new double[6];
            // job3 runs first; its 增强 tool output image is what the contour step thresholds later.
            VisionJob job3 = ConfigVision.GetVisionJobByName("Tweteer音圈弯线检测2");
            VisionHandle.Instance.JobExe(job3);
            VisionJob job4 = ConfigVision.GetVisionJobByName("Tweteer音圈弯线检测");
            VisionHandle.Instance.JobExe(job4);
            VisionTool Area = ConfigVision.GetVisionToolByName(job4, "有无");
            // Stops before any measurement, statistics or saving when the 有无 tool did not succeed.
            if (!Area.IsSuccess) return (int)ErrorCode.未收到产品;
            VisionTool A = ConfigVision.GetVisionToolByName(job4, "A");
            VisionTool B = ConfigVision.GetVisionToolByName(job4, "B");
            VisionTool C = ConfigVision.GetVisionToolByName(job4, "C");
            VisionTool D = ConfigVision.GetVisionToolByName(job4, "D");
            VisionTool E = ConfigVision.GetVisionToolByName(job4, "E");
            VisionTool F = ConfigVision.GetVisionToolByName(job4, "F");
            VisionTool G = ConfigVision.GetVisionToolByName(job4, "G");
            VisionTool H = ConfigVision.GetVisionToolByName(job4, "H");
            VisionTool wlt = ConfigVision.GetVisionToolByName(job4, "上边");
            VisionTool loopCenter = ConfigVision.GetVisionToolByName(job4, "中心点");
            VisionTool enhance = ConfigVision.GetVisionToolByName(job3, "增强");
            #endregion
            #region AD
            try
            {
                m_res_index++;
                // Both tools must succeed; otherwise AD_length stays 0 and the slot is marked NG
                // without drawing a value.
                if (A.IsSuccess && D.IsSuccess)
                {
                    double t = 0;
                    // Takes the midpoint of A's segment and measures its perpendicular distance to
                    // the infinite line through D's two end points, in pixels.
                    HOperatorSet.DistancePl((A.outRow + A.outRow2) / 2, (A.outColumn + A.outColumn2) / 2, D.outRow, D.outColumn, D.outRow2, D.outColumn2, out HTuple m);
                    t = m;
                    // Pixel distance times PixelAccuracy plus offset. For example, 1000 px at
                    // 0.0028 gives 2.8 - 0.12 = 2.68, which falls below 2.706 and is NG.
                    AD_length = t * Pixel + Standard[0];
                    // Abs keeps the result positive even when the offset is larger than the scaled
                    // distance.
                    AD_length = Math.Abs(AD_length);
                    AD_length = Math.Round(AD_length, 3);
                    // The check uses the value after rounding to three decimals, so 2.8064 rounds
                    // to 2.806 and still passes.
                    if (AD_length > 2.806 || AD_length < 2.706)
                    {
                        IsOk = false;
                        m_res[m_res_index] = false;
                    }
                    // Text is drawn in green or red from the slot just decided; the rows step by
                    // 100 per measurement so the labels stack.
                    job4.hwim.DispMessage("AD:" + AD_length, 500, 2500, 20, m_res[m_res_index] ? Color.LimeGreen : Color.Red, false);
                }
                else
                {
                    IsOk = false;
                    m_res[m_res_index] = false;
                }
            }
            catch
            {
                IsOk = false;
                m_res[m_res_index] = false;
            }
            #endregion

            #region BE
            try
            {
                m_res_index++;
                if (B.IsSuccess && E.IsSuccess)
                {
                    // Same midpoint-to-line method as AD, with offset Standard[1].
                    HOperatorSet.DistancePl((B.outRow + B.outRow2) / 2, (B.outColumn + B.outColumn2) / 2, E.outRow, E.outColumn, E.outRow2, E.outColumn2, out HTuple m);
                    BE_length = m * Pixel + Standard[1];
                    BE_length = Math.Abs(BE_length);
                    BE_length = Math.Round(BE_length, 3);
                    if (BE_length > 2.806 || BE_length < 2.706)
                    {
                        IsOk = false;
                        m_res[m_res_index] = false;
                    }
                    job4.hwim.DispMessage("BE:" + BE_length, 600, 2500, 20, m_res[m_res_index] ? Color.LimeGreen : Color.Red, false);
                }
                else
                {
                    IsOk = false;
                    m_res[m_res_index] = false;
                }
            }
            catch
            {
                IsOk = false;
                m_res[m_res_index] = false;
            }
            #endregion

            #region CF
            try
            {
                m_res_index++;
                if (C.IsSuccess && F.IsSuccess)
                {
                    // Same midpoint-to-line method as AD, with offset Standard[2].
                    HOperatorSet.DistancePl((C.outRow + C.outRow2) / 2, (C.outColumn + C.outColumn2) / 2, F.outRow, F.outColumn, F.outRow2, F.outColumn2, out HTuple m);
                    CF_length = m * Pixel + Standard[2];
                    CF_length = Math.Abs(CF_length);
                    CF_length = Math.Round(CF_length, 3);
                    if (CF_length > 2.806 || CF_length < 2.706)
                    {
                        IsOk = false;
                        m_res[m_res_index] = false;
                    }
                    job4.hwim.DispMessage("CF:" + CF_length, 700, 2500, 20, m_res[m_res_index] ? Color.LimeGreen : Color.Red, false);
                }
                else
                {
                    IsOk = false;
                    m_res[m_res_index] = false;
                }
            }
            catch
            {
                IsOk = false;
                m_res[m_res_index] = false;
            }
            #endregion

            #region GH
            try
            {
                m_res_index++;
                if (G.IsSuccess && H.IsSuccess)
                {
                    // Same method again, but GH is checked against the wider 20.71–20.81 band and
                    // uses offset -0.23.
                    HOperatorSet.DistancePl((G.outRow + G.outRow2) / 2, (G.outColumn + G.outColumn2) / 2, H.outRow, H.outColumn, H.outRow2, H.outColumn2, out HTuple m);
                    GH_length = m * Pixel + Standard[3];
                    GH_length = Math.Abs(GH_length);
                    GH_length = Math.Round(GH_length, 3);
                    if (GH_length > 20.81 || GH_length < 20.71)
                    {
                        IsOk = false;
                        m_res[m_res_index] = false;
                    }
                    job4.hwim.DispMessage("GH:" + GH_length, 800, 2500, 20, m_res[m_res_index] ? Color.LimeGreen : Color.Red, false);
                }
                else
                {
                    IsOk = false;
                    m_res[m_res_index] = false;
                }
            }
            catch
            {
                IsOk = false;
                m_res[m_res_index] = false;
            }
            #endregion
            // Ends up holding the full reference line through the loop centre; the P loop measures
            // against it and disposes it afterwards.
            HObject WLTLine = new HObject();
            #region WLT
            try
            {
                // Draws a 3000 px ray from the loop centre along the 上边 edge angle. The row is
                // reduced by sin because image rows grow downward.
                HOperatorSet.GenRegionLine(out WLTLine, loopCenter.outRow, loopCenter.outColumn, loopCenter.outRow - 3000 * Math.Sin(wlt.outAngle), loopCenter.outColumn + 3000 * Math.Cos(wlt.outAngle));
                job4.hwim.DispObj(WLTLine, Color.Yellow);
                WLTLine.Dispose();
                // The opposite 3000 px ray; it is drawn and then disposed.
                HOperatorSet.GenRegionLine(out WLTLine, loopCenter.outRow, loopCenter.outColumn, loopCenter.outRow + 3000 * Math.Sin(wlt.outAngle), loopCenter.outColumn - 3000 * Math.Cos(wlt.outAngle));
                job4.hwim.DispObj(WLTLine, Color.Yellow);
                WLTLine.Dispose();
                // The full 6000 px chord through the centre. It is kept, not disposed, because the
                // P distances are measured to this region.
                HOperatorSet.GenRegionLine(out WLTLine, loopCenter.outRow - 3000 * Math.Sin(wlt.outAngle), loopCenter.outColumn + 3000 * Math.Cos(wlt.outAngle), loopCenter.outRow + 3000 * Math.Sin(wlt.outAngle), loopCenter.outColumn - 3000 * Math.Cos(wlt.outAngle));
                job4.hwim.DispObj(WLTLine, Color.Yellow);
            }
            catch
            {

            }
            #endregion
            #region P
            // Slots 4–9; each P tool is looked up by name P1…P6, and a failed tool marks only its
            // own slot.
            for (int i = 0; i < 6; i++)
            {
                m_res_index++;
                string nameP = "P" + (1 + i);
                VisionTool p1 = ConfigVision.GetVisionToolByName(job4, nameP);
                try
                {
                    if (p1.IsSuccess)
                    {
                        // DistancePr returns the minimum and maximum distance from the P centre to
                        // the line region; the first output, named row here, is the minimum.
                        HOperatorSet.DistancePr(WLTLine, p1.outCenterRow, p1.outCenterColumn, out HTuple row, out HTuple col);
                        // Scaled minimum distance plus Standard[4..9], which are all 0, so for
                        // example 760 px at 0.0028 gives 2.128, inside 1.99–2.27.
                        P_length[i] = Math.Round(row.D * Pixel + Standard[m_res_index], 3);
                        if (P_length[i] < 1.99 || P_length[i] > 2.27)
                        {
                            IsOk = false;
                            m_res[m_res_index] = false;
                        }
                        job4.hwim.DispObj(p1.outLine, Color.Orange);
                        // The label is placed at the P tool's own centre, not in the fixed text
                        // column used for AD–GH.
                        job4.hwim.DispMessage("P" + (i + 1) + ":" + P_length[i], p1.outCenterRow, p1.outCenterColumn, m_res[m_res_index] ? Color.LimeGreen : Color.Red, false);
                    }
                    else
                    {
                        IsOk = false;
                        m_res[m_res_index] = false;
                    }
                }
                catch
                {
                    IsOk = false;
                    m_res[m_res_index] = false;
                }

            }
            if (WLTLine != null)
            {
                WLTLine.Dispose();
            }
            #endregion
            #region 绘制轮廓
            // Slot 10 holds the contour check; it is incremented outside the try so the catch
            // still marks the right slot.
            m_res_index++;
            try
            {
                #region 线段轮廓点
                #region mid            
                // Template offsets are given in calibrated units and divided by Pixel to get
                // pixels around the loop centre, before any rotation; r/l hold column positions
                // and u/up_r/d/down_r hold row positions.
                double area_r1 = loopCenter.outColumn + -9.27 / Pixel;
                double area_r2 = loopCenter.outColumn + 11.14 / Pixel;
                double area_r3 = loopCenter.outColumn + 11.38 / Pixel;
                double area_r4 = loopCenter.outColumn + 10.7 / Pixel;
                double area_l1 = loopCenter.outColumn + -9.27 / Pixel;
                double area_l2 = loopCenter.outColumn + 10.55 / Pixel;
                double area_l3 = loopCenter.outColumn + 10.66 / Pixel;
                double area_l4 = loopCenter.outColumn + 10.44 / Pixel;
                double area_u1 = loopCenter.outRow - 2.57 / Pixel;
                double area_u2 = loopCenter.outRow - 2.57 / Pixel;
                double area_u3 = loopCenter.outRow - 1.72 / Pixel;
                double area_u4 = loopCenter.outRow - 0 / Pixel;
                double area_up_r1 = loopCenter.outRow - 2.03 / Pixel;
                double area_up_r2 = loopCenter.outRow - 2.03 / Pixel;
                double area_up_r3 = loopCenter.outRow - 1.72 / Pixel;
                double area_up_r4 = loopCenter.outRow - 1.39 / Pixel;
                double area_d1 = loopCenter.outRow + 2.57 / Pixel;
                double area_d2 = loopCenter.outRow + 2.57 / Pixel;
                double area_d3 = loopCenter.outRow + 1.72 / Pixel;
                double area_d4 = loopCenter.outRow + 0 / Pixel;
                double area_down_r1 = loopCenter.outRow + 2.03 / Pixel;
                double area_down_r2 = loopCenter.outRow + 2.03 / Pixel;
                double area_down_r3 = loopCenter.outRow + 1.72 / Pixel;
                double area_down_r4 = loopCenter.outRow + 1.39 / Pixel;
                #endregion
                // Passing tuples gives one line segment per element: (u1,r1)→(u2,r2),
                // (u2,r2)→(u3,r3) and (u3,r3)→(u4,r4), an open three-segment polyline.
                HOperatorSet.GenRegionLine(out HObject upline, new HTuple(area_u1).TupleConcat(area_u2).TupleConcat(area_u3),
                    new HTuple(area_r1).TupleConcat(area_r2).TupleConcat(area_r3),
                    new HTuple(area_u2).TupleConcat(area_u3).TupleConcat(area_u4),
                    new HTuple(area_r2).TupleConcat(area_r3).TupleConcat(area_r4));
                // Inner counterpart of upline, walking from index 4 back to 1 on the up_r rows and
                // l columns.
                HOperatorSet.GenRegionLine(out HObject upline_r, new HTuple(area_up_r4).TupleConcat(area_up_r3).TupleConcat(area_up_r2),
                    new HTuple(area_l4).TupleConcat(area_l3).TupleConcat(area_l2),
                    new HTuple(area_up_r3).TupleConcat(area_up_r2).TupleConcat(area_up_r1),
                    new HTuple(area_l3).TupleConcat(area_l2).TupleConcat(area_l1));
                // Mirror of upline below the centre, using the d rows.
                HOperatorSet.GenRegionLine(out HObject downline, new HTuple(area_d1).TupleConcat(area_d2).TupleConcat(area_d3),
                    new HTuple(area_r1).TupleConcat(area_r2).TupleConcat(area_r3),
                    new HTuple(area_d2).TupleConcat(area_d3).TupleConcat(area_d4),
                    new HTuple(area_r2).TupleConcat(area_r3).TupleConcat(area_r4));
                HOperatorSet.GenRegionLine(out HObject downline_r, new HTuple(area_down_r4).TupleConcat(area_down_r3).TupleConcat(area_down_r2),
                    new HTuple(area_l4).TupleConcat(area_l3).TupleConcat(area_l2),
                    new HTuple(area_down_r3).TupleConcat(area_down_r2).TupleConcat(area_down_r1),
                    new HTuple(area_l3).TupleConcat(area_l2).TupleConcat(area_l1));
                // Eight segments that run along the u points, then back along the up_r points to
                // u1, closing an outline so FillUp can fill it later.
                HOperatorSet.GenRegionLine(out HObject leftline, new HTuple(area_u1).TupleConcat(area_u2).TupleConcat(area_u3).TupleConcat(area_u4).TupleConcat(area_up_r4).TupleConcat(area_up_r3).TupleConcat(area_up_r2).TupleConcat(area_up_r1),
                    new HTuple(area_r1).TupleConcat(area_r2).TupleConcat(area_r3).TupleConcat(area_r4).TupleConcat(area_l4).TupleConcat(area_l3).TupleConcat(area_l2).TupleConcat(area_l1),
                    new HTuple(area_u2).TupleConcat(area_u3).TupleConcat(area_u4).TupleConcat(area_up_r4).TupleConcat(area_up_r3).TupleConcat(area_up_r2).TupleConcat(area_up_r1).TupleConcat(area_u1),
                    new HTuple(area_r2).TupleConcat(area_r3).TupleConcat(area_r4).TupleConcat(area_l4).TupleConcat(area_l3).TupleConcat(area_l2).TupleConcat(area_l1).TupleConcat(area_r1));
                // Closed outline for the lower half, built the same way from the d and down_r
                // rows.
                HOperatorSet.GenRegionLine(out HObject rightline, new HTuple(area_d1).TupleConcat(area_d2).TupleConcat(area_d3).TupleConcat(area_d4).TupleConcat(area_down_r4).TupleConcat(area_down_r3).TupleConcat(area_down_r2).TupleConcat(area_down_r1),
                    new HTuple(area_r1).TupleConcat(area_r2).TupleConcat(area_r3).TupleConcat(area_r4).TupleConcat(area_l4).TupleConcat(area_l3).TupleConcat(area_l2).TupleConcat(area_l1),
                    new HTuple(area_d2).TupleConcat(area_d3).TupleConcat(area_d4).TupleConcat(area_down_r4).TupleConcat(area_down_r3).TupleConcat(area_down_r2).TupleConcat(area_down_r1).TupleConcat(area_d1),
                    new HTuple(area_r2).TupleConcat(area_r3).TupleConcat(area_r4).TupleConcat(area_l4).TupleConcat(area_l3).TupleConcat(area_l2).TupleConcat(area_l1).TupleConcat(area_r1));
                #endregion
                // Rotation about the loop centre by the 上边 edge angle, so the template follows the
                // part's orientation.
                HOperatorSet.VectorAngleToRigid(loopCenter.outRow, loopCenter.outColumn, 0, loopCenter.outRow, loopCenter.outColumn, wlt.outAngle, out HTuple HomMat);
                // Boundary lines only (the four open polylines); the bright lead must not cross
                // these.
                HOperatorSet.ConcatObj(upline, upline_r, out HObject m_BFRegion);
                HOperatorSet.ConcatObj(downline, m_BFRegion, out m_BFRegion);
                HOperatorSet.ConcatObj(downline_r, m_BFRegion, out m_BFRegion);
                HOperatorSet.AffineTransRegion(m_BFRegion, out m_BFRegion, HomMat, "nearest_neighbor");
                job4.hwim.DispObj(m_BFRegion, Color.Blue);
                // Allowed zone: both closed outlines merged, filled to solid area, then rotated.
                HOperatorSet.ConcatObj(leftline, rightline, out HObject m_MFRegion);
                HOperatorSet.Union1(m_MFRegion, out m_MFRegion);
                HOperatorSet.FillUp(m_MFRegion, out m_MFRegion);
                HOperatorSet.AffineTransRegion(m_MFRegion, out m_MFRegion, HomMat, "nearest_neighbor");
                // Enlarges the zone by radius 3 so thresholding also sees bright pixels just
                // outside it.
                HOperatorSet.DilationCircle(m_MFRegion, out HObject ho_roadLine_DilationCircle, 3);
                HOperatorSet.ReduceDomain(enhance.outImage, ho_roadLine_DilationCircle, out HObject enhanceResult);
                // Keeps pixels of the enhanced image with gray values 230–255 inside the enlarged
                // zone; the opening with radius 3 removes specks and thin strands.
                HOperatorSet.Threshold(enhanceResult, out HObject MFRegion2, 230, 255);
                HOperatorSet.OpeningCircle(MFRegion2, out MFRegion2, 3);
                // Removes any bright pixels that lie on the boundary lines.
                HOperatorSet.Difference(MFRegion2, m_BFRegion, out HObject ImageResult);
                HOperatorSet.AreaCenter(ImageResult, out HTuple Area_Count_w, out HTuple m_BFRegionRow, out HTuple m_BFRegionCol);
                HOperatorSet.AreaCenter(MFRegion2, out HTuple Area_Count_h, out HTuple m_MFRegionRow, out HTuple m_MFRegionCol);
                job4.hwim.DispObj(m_BFRegion, Color.Blue);
                job4.hwim.DispObj(MFRegion2, Color.LimeGreen);
                HOperatorSet.Difference(MFRegion2, m_MFRegion, out HObject out__MFRegionOpenImage);
                job4.hwim.DispObj(out__MFRegionOpenImage, Color.Red);
                // The areas differ only if some bright pixel sat on a boundary line, so equal
                // areas pass. Pixels outside the zone but inside the dilation are drawn red at the
                // step above but do not fail this check.
                if (Area_Count_w.D != Area_Count_h.D)
                {
                    IsOk = false;
                    m_res[m_res_index] = false;
                }
                #endregion
                // Cleanup below runs only when every call above succeeded; on an exception the
                // catch marks slot 10 and these objects are not disposed.
                Thread.Sleep(20);
                upline.Dispose();
                downline.Dispose();
                upline_r.Dispose();
                downline_r.Dispose();
                m_BFRegion.Dispose();
                rightline.Dispose();
                leftline.Dispose();
                m_MFRegion.Dispose();
                enhanceResult.Dispose();
                ImageResult.Dispose();
                MFRegion2.Dispose();
                ho_roadLine_DilationCircle.Dispose();
                out__MFRegionOpenImage.Dispose();
            }
            catch
            {
                IsOk = false;
                m_res[m_res_index] = false;
            }

            #region 是否出ng，更新数据
            try
            {
                // Statistics change only while the 安全光栅 input reads false; otherwise this run is
                // not counted.
                if (!IOBoardHandle.Instance.InPut[In.安全光栅])
                {
                    // Per-trigger totals increase for every counted run, whether it passed or not.
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单节总数 += 1;
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数 += 1;
                    BadStatisticsData badStatisticsDataTotal = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, "Total");
                    if (!IsOk)
                    {
                        badStatisticsDataTotal.单班NG数 += 1;
                        badStatisticsDataTotal.单节NG数 += 1;
                    }
                    // Walks all 11 slots and matches slot i to BadStatistic[i]. If that list has
                    // fewer entries, the exception is logged and the remaining slots are not
                    // counted.
                    for (int i = 0; i < m_res.Length; i++)
                    {
                        BadStatisticsData badStatisticsData = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别);
                        if (!m_res[i])
                        {
                            badStatisticsData.单班NG数 += 1;
                            badStatisticsData.单节NG数 += 1;
                            // The rate is recomputed from the updated NG count over the shift
                            // total, which was incremented above and so is at least 1.
                            badStatisticsData.单班不良率 = badStatisticsData.单班NG数 / ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数;
                            // The alarm fires on every failing run once the count is strictly
                            // above 每节课水位, not only when the limit is first crossed.
                            if (badStatisticsData.单节NG数 > badStatisticsData.每节课水位)
                            {
                                LogHelper.WriteAlarmLog(ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别 + "单节水位超出");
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
            #endregion
            #region 存储数据
            try
            {
                // 17 columns; the ranges in the headers match the limits checked above. The
                // contour result shows only through the OK/NG column.
                string[] strHead = new string[]
                {
                "OK/NG","FIXTURENO", "CAVENO","CODE","Direction","COILNO","TIME","AD(2.706-2.806)","BE(2.706-2.806)","CF(2.706-2.806)","GH(20.71-20.81)","P1(1.99-2.27)","P2(1.99-2.27)","P3(1.99-2.27)","P4(1.99-2.27)","P5(1.99-2.27)","P6(1.99-2.27)"
                };
                string[] strData = new string[strHead.Length];
                strData[0] = IsOk ? "OK" : "NG";
                // Fixture, serial number and winder number come from RFID entries; the serial
                // entry name is 序列号 followed by the trigger number.
                strData[1] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "工装号").Value;
                strData[2] = CurrentInfo.Trigger.ToString();
                strData[3] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "序列号" + CurrentInfo.Trigger.ToString()).Value;
                strData[4] = "N";
                strData[5] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "绕线机号").Value;
                strData[6] = DateTime.Now.ToString();
                strData[7] = AD_length.ToString();
                strData[8] = BE_length.ToString();
                strData[9] = CF_length.ToString();
                strData[10] = GH_length.ToString();
                // Columns 11–16 hold P1–P6 in loop order.
                for (int i = 0; i < 6; i++)
                    strData[11 + i] = P_length[i].ToString();
                SaveHandle.Instance.WriteCsv(strData, strHead);
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }
            #endregion
            #region 存图
            try
            {
                // The folder and the file path are asked for separately, the file path chosen by
                // IsOk; nothing is saved when the folder comes back empty.
                string fileSavePath = GetSavePath.GetImageFile();
                string FilesavePath = GetSavePath.GetImagePath(fileSavePath, IsOk);
                if (fileSavePath != "")
                {
                    if (!Directory.Exists(fileSavePath))
                    {
                        Directory.CreateDirectory(fileSavePath);
                    }
                    // Dumps the whole window with all the overlays drawn above, not the raw camera
                    // image.
                    HOperatorSet.DumpWindow(job4.hwim.HalconID, "jpg", FilesavePath);
                }
            }
            catch
            {
            }
            #endregion


            #region 返回测量结果
            try
            {
                // Exceptions from the subscriber are swallowed so they cannot change the returned
                // result.
                DelShowMeasureData?.Invoke(AD_length, BE_length, CF_length, GH_length, P_length, m_res);
            }
            catch
            {
            }
            #endregion
            // Overall result: any false slot, or any failed tool or stage, has already cleared
            // IsOk.
            return IsOk ? (int)ErrorCode.Success : (int)ErrorCode.NG;
        }
    }
}
