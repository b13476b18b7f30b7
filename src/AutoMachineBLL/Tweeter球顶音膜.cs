/*
 * Runs one inspection cycle for a dome diaphragm. It executes three vision jobs in a fixed order
 * and measures distances between paired lines in a frame rotated to the product's angle. It also
 * measures distances from job3's fitted centers to two midlines built from four corner points.
 * Each of the nine checks is judged against 0.1 and recorded in a flag array that a shared index
 * counter walks through. It saves the three job windows as images, updates the defect statistics
 * and writes a CSV row. Finally it pushes the results to an optional display delegate and returns
 * an ErrorCode as an int.
 */
using System;
using AutoMachineModel;
using AutoMachineDAL;
using HalconDotNet;
using System.Drawing;

namespace AutoMachineBLL
{
    public class Tweeter球顶音膜
    {
        /// <summary>
        /// Single shared instance; the private constructor below means callers can only reach the
        /// measurement through Instance, so DelShowMeasureData is one subscription point for the
        /// whole program.
        /// </summary>
        public static Tweeter球顶音膜 Instance { get; } = new Tweeter球顶音膜();
        private Tweeter球顶音膜()
        {
        }

        /// <summary>
        /// The six A..F arguments receive the doubled deviations (A2..F2), not the raw distances.
        /// m_res carries nine flags in the order AC, BD, EF, A, B, C, D, E, F.
        /// </summary>
        public delegate void Del球顶音膜Show(
            double AC, double BD, double EF, 
            double A, double B, double C, double D, double E, double F,
            bool[] m_res);
        /// <summary>
        /// Public field that stays null until a caller assigns it. It is invoked with ?. at the end
        /// of the test, and any exception thrown by a subscriber is swallowed there.
        /// </summary>
        public Del球顶音膜Show DelShowMeasureData;
        /// <summary>
        /// Tweeter球顶音膜
        /// </summary>
        /// <returns></returns>
        public Int32 Tweeter球顶音膜测试()
        {
            // Converts pixel distances into the units used by every 0.1 tolerance and by the 3.25
            // and 12.25 nominals below.
            double pixelAccuracy = ConfigManager.Instance.ConfigSave.PixelAccuracy;
            bool m_result = true;
            // One flag per check: slots 0–2 are AC, BD and EF, and slots 3–8 are A..F. Flags start
            // true and are only ever cleared. The statistics loop pairs slot i with
            // BadStatistic[i], so this order must match the configured defect list.
            bool[] m_res = { true, true, true, true, true, true, true, true , true };
            // Starts at -1 because every measurement block increments it first, so the first block
            // writes slot 0 and its catch clears the same slot.
            int index = -1;
            // All values default to 0, so a check that could not be measured is reported as 0 in
            // the CSV and on the display, while its flag is false.
            double measureValue_AC = 0;
            double measureValue_BD = 0;
            double measureValue_EF = 0;
            // The suffix 1 holds scaled distances between paired lines, the suffix 2 holds doubled
            // deviations from a nominal, and no suffix holds the raw center-to-midline distance.
            double measureValue_A1 = 0;
            double measureValue_B1 = 0;
            double measureValue_C1 = 0;
            double measureValue_D1 = 0;
            double measureValue_E1 = 0;
            double measureValue_F1 = 0;
            double measureValue_A2 = 0;
            double measureValue_B2 = 0;
            double measureValue_C2 = 0;
            double measureValue_D2 = 0;
            double measureValue_E2 = 0;
            double measureValue_F2 = 0;
            double measureValue_A = 0;
            double measureValue_B = 0;
            double measureValue_C = 0;
            double measureValue_D = 0;
            double measureValue_E = 0;
            double measureValue_F = 0;
            // Midlines built later from the corner points; both are disposed once all distance
            // checks have used them.
            HObject contourM = new HObject();
            HObject contourS = new HObject();

            // An empty path skips directory creation, and any failure while creating it is
            // ignored; the image saves below then run inside their own try blocks.
            string path = GetSavePath.GetImageFile();
            try
            {
                if (path != "")
                {
                    if (!System.IO.Directory.Exists(path))
                    {
                        System.IO.Directory.CreateDirectory(path);
                    }
                }
            }
            catch { }
            // Job names are configuration lookup keys. This job runs first because its tools
            // supply the presence check, center, angle, corner points and the A1..F1 lines used by
            // the later steps.
            VisionJob job1 = ConfigVision.GetVisionJobByName("球顶音膜中心点");
            bool isok1 = VisionHandle.Instance.JobExe(job1);
            VisionTool getcenter = ConfigVision.GetVisionToolByName(job1, "有无");
            // A failed presence tool ends the cycle at once with 未收到产品: no image is saved, and no
            // statistics, CSV row or display update is produced.
            if (!getcenter.IsSuccess) return (int)ErrorCode.未收到产品;
            try
            {
                // GetImagePath picks the folder from this job's own result; the suffixes 1, 2 and
                // 3 keep the three window dumps apart.
                string path1 = GetSavePath.GetImagePath(path, isok1);
                HOperatorSet.DumpWindow(job1.hwim.HalconID, "jpg", path1 + "1");
            }
            catch { }

            VisionJob job2 = ConfigVision.GetVisionJobByName("球顶音膜同心度");
            // isok2 only decides where the second image is stored; the measurements rely on each
            // tool's own IsSuccess.
            bool isok2 = VisionHandle.Instance.JobExe(job2);
            try
            {
                string path1 = GetSavePath.GetImagePath(path, isok2);
                HOperatorSet.DumpWindow(job2.hwim.HalconID, "jpg", path1 + "2");
            }
            catch { }
            VisionJob job3 = ConfigVision.GetVisionJobByName("球顶音膜外边轮廓度");
            // The result of job3 is not checked. Its window is the canvas for every overlay below,
            // and it is the image saved last.
            VisionHandle.Instance.JobExe(job3);
            // Tools A1..F1 from job1 pair by letter with A..F from job2 for the line-distance
            // checks; the A..F tools from job3 supply the centers for the A2..F2 checks.
            VisionTool getzjA1 = ConfigVision.GetVisionToolByName(job1, "A1");
            VisionTool getzjB1 = ConfigVision.GetVisionToolByName(job1, "B1");
            VisionTool getzjC1 = ConfigVision.GetVisionToolByName(job1, "C1");
            VisionTool getzjD1 = ConfigVision.GetVisionToolByName(job1, "D1");
            VisionTool getzjE1 = ConfigVision.GetVisionToolByName(job1, "E1");
            VisionTool getzjF1 = ConfigVision.GetVisionToolByName(job1, "F1");
            VisionTool getzjAA = ConfigVision.GetVisionToolByName(job2, "A");
            VisionTool getzjBB = ConfigVision.GetVisionToolByName(job2, "B");
            VisionTool getzjCC = ConfigVision.GetVisionToolByName(job2, "C");
            VisionTool getzjDD = ConfigVision.GetVisionToolByName(job2, "D");
            VisionTool getzjEE = ConfigVision.GetVisionToolByName(job2, "E");
            VisionTool getzjFF = ConfigVision.GetVisionToolByName(job2, "F");
            VisionTool getzjAA1 = ConfigVision.GetVisionToolByName(job3, "A");
            VisionTool getzjBB1 = ConfigVision.GetVisionToolByName(job3, "B");
            VisionTool getzjCC1 = ConfigVision.GetVisionToolByName(job3, "C");
            VisionTool getzjDD1 = ConfigVision.GetVisionToolByName(job3, "D");
            VisionTool getzjEE1 = ConfigVision.GetVisionToolByName(job3, "E");
            VisionTool getzjFF1 = ConfigVision.GetVisionToolByName(job3, "F");

            VisionTool getcenter1 = ConfigVision.GetVisionToolByName(job1, "中心点坐标");
            VisionTool getangle = ConfigVision.GetVisionToolByName(job1, "产品角度");
            // Without center and angle no frame can be built, so the method returns NG before any
            // measurement, final image, statistics or CSV output.
            if (!getcenter1.IsSuccess || !getangle.IsSuccess) return (int)ErrorCode.NG;
            // Source and target point are the same center, with rotation from the measured angle
            // to 0. The result is a pure rotation about the product center, so DistanceLL measures
            // row and column gaps along the product's own axes instead of the tilted image axes.
            HOperatorSet.VectorAngleToRigid(getcenter1.outRow, getcenter1.outColumn, getangle.outAngle, getcenter1.outRow,
                getcenter1.outColumn, 0, out HTuple mat2d);

            try
            {
                index++;
                // All four lines must exist. Otherwise the slot fails and A1, C1 and AC stay 0.
                if (getzjAA.IsSuccess && getzjCC.IsSuccess && getzjA1.IsSuccess && getzjC1.IsSuccess)
                {
                    HTuple zjmeasuer1 = DistanceLL(getzjAA.outLine, getzjA1.outLine, mat2d, true);
                    HTuple zjmeasuer2 = DistanceLL(getzjCC.outLine, getzjC1.outLine, mat2d, true);
                    measureValue_A1 = zjmeasuer1 * pixelAccuracy;
                    measureValue_C1 = zjmeasuer2 * pixelAccuracy;
                    measureValue_A1 = Math.Round(measureValue_A1, 3);
                    measureValue_C1 = Math.Round(measureValue_C1, 3);
                    // The difference is taken from the unrounded pixel distances. Example: with
                    // pixelAccuracy 0.01 and distances of 350 px and 342 px, A1 = 3.5, C1 = 3.42
                    // and AC = |8| × 0.01 = 0.08, which passes.
                    measureValue_AC = (zjmeasuer1 - zjmeasuer2) * pixelAccuracy;
                    measureValue_AC = Math.Abs(measureValue_AC);
                    measureValue_AC = Math.Round(measureValue_AC, 3);
               
                    // The comparison is strictly greater, so a difference of exactly 0.1 still
                    // passes.
                    if (measureValue_AC > 0.1)
                    {
                        m_res[index] = false;
                        m_result = false;
                    }
                    // Positions are fixed (row, column) coordinates in job3's window, so the
                    // labels do not follow the product if it shifts.
                    job3.hwim.DispMessage("AA1:" + measureValue_A1, 1326, 1211, 20, Color.Green, false);
                    job3.hwim.DispMessage("CC1:" + measureValue_C1, 3424, 1211, 20, Color.Green, false);
                    job3.hwim.DispMessage("AA1 - CC1:" + measureValue_AC, 500, 2500, 20,
                        measureValue_AC < 0.1 ? Color.Green : Color.Red, false);
                    job3.hwim.DispObj(getzjAA.outLine, Color.Orange);
                    job3.hwim.DispObj(getzjA1.outLine, Color.Orange);
                    job3.hwim.DispObj(getzjCC.outLine, Color.Orange);
                    job3.hwim.DispObj(getzjC1.outLine, Color.Orange);
                    job3.hwim.DispMessage("A", getzjAA.outRow, getzjAA.outColumn, 20, Color.Orange, false);
                    job3.hwim.DispMessage("A1", getzjA1.outRow, getzjA1.outColumn, 20, Color.Orange, false);
                    job3.hwim.DispMessage("C", getzjCC.outRow, getzjCC.outColumn, 20, Color.Orange, false);
                    job3.hwim.DispMessage("C1", getzjC1.outRow, getzjC1.outColumn, 20, Color.Orange, false);
                }
                else
                {
                    m_res[index] = false;
                    m_result = false;
                }
                
            }
            catch
            {
                m_res[index] = false;
                m_result = false;
            }
            try
            {
                index++;
                if (getzjBB.IsSuccess && getzjDD.IsSuccess && getzjB1.IsSuccess && getzjD1.IsSuccess)
                {
                    // Same scheme as AC: rows are compared after rotation, because xy is true.
                    HTuple zjmeasuer1 = DistanceLL(getzjBB.outLine, getzjB1.outLine, mat2d, true);
                    HTuple zjmeasuer2 = DistanceLL(getzjDD.outLine, getzjD1.outLine, mat2d, true);
                    measureValue_B1 = zjmeasuer1 * pixelAccuracy;
                    measureValue_D1 = zjmeasuer2 * pixelAccuracy;
                    measureValue_B1 = Math.Round(measureValue_B1, 3);
                    measureValue_D1 = Math.Round(measureValue_D1, 3);
                    measureValue_BD = (zjmeasuer1 - zjmeasuer2) * pixelAccuracy;
                    measureValue_BD = Math.Abs(measureValue_BD);
                    measureValue_BD = Math.Round(measureValue_BD, 3);
               
                    if (measureValue_BD > 0.1)
                    {
                        m_res[index] = false;
                        m_result = false;
                    }
                    job3.hwim.DispMessage("BB1:" + measureValue_B1, 1389, 4501, 20, Color.Green, false);
                    job3.hwim.DispMessage("DD1:" + measureValue_D1, 3430, 4507, 20, Color.Green, false);
                    job3.hwim.DispMessage("BB1 - DD1:" + measureValue_BD, 600, 2500, 20,
                        measureValue_BD < 0.1 ? Color.Green : Color.Red, false);
                    job3.hwim.DispObj(getzjBB.outLine, Color.Orange);
                    job3.hwim.DispObj(getzjB1.outLine, Color.Orange);
                    job3.hwim.DispObj(getzjDD.outLine, Color.Orange);
                    job3.hwim.DispObj(getzjD1.outLine, Color.Orange);
                    job3.hwim.DispMessage("B", getzjBB.outRow, getzjBB.outColumn, 20, Color.Orange, false);
                    job3.hwim.DispMessage("B1", getzjB1.outRow, getzjB1.outColumn, 20, Color.Orange, false);
                    job3.hwim.DispMessage("D", getzjDD.outRow, getzjDD.outColumn, 20, Color.Orange, false);
                    job3.hwim.DispMessage("D1", getzjD1.outRow, getzjD1.outColumn, 20, Color.Orange, false);
                }
                else
                {
                    m_res[index] = false;
                    m_result = false;
                }
                
            }
            catch
            {
                m_res[index] = false;
                m_result = false;
            }
            try
            {
                index++;
                if (getzjEE.IsSuccess && getzjFF.IsSuccess && getzjE1.IsSuccess && getzjF1.IsSuccess)
                {
                    // xy false compares column positions instead, so the E/F pairs are measured
                    // across the other product axis.
                    HTuple zjmeasuer1 = DistanceLL(getzjEE.outLine, getzjE1.outLine, mat2d, false);
                    HTuple zjmeasuer2 = DistanceLL(getzjFF.outLine, getzjF1.outLine, mat2d, false);
                    measureValue_E1 = zjmeasuer1 * pixelAccuracy;
                    measureValue_F1 = zjmeasuer2 * pixelAccuracy;
                    measureValue_E1 = Math.Round(measureValue_E1, 3);
                    measureValue_F1 = Math.Round(measureValue_F1, 3);
                    measureValue_EF = (zjmeasuer1 - zjmeasuer2) * pixelAccuracy;
                    measureValue_EF = Math.Abs(measureValue_EF);
                    measureValue_EF = Math.Round(measureValue_EF, 3);
                  
                    if (measureValue_EF > 0.1)
                    {
                        m_res[index] = false;
                        m_result = false;
                    }
                    job3.hwim.DispMessage("EE1:" + measureValue_E1, 2397, 1186, 20, Color.Green, false);
                    job3.hwim.DispMessage("FF1:" + measureValue_F1, 2435, 3846, 20, Color.Green, false);
                    job3.hwim.DispMessage("EE1 - FF1:" + measureValue_EF, 700, 2500, 20,
                        measureValue_EF < 0.1 ? Color.Green : Color.Red, false);
                    job3.hwim.DispObj(getzjEE.outLine, Color.Orange);
                    job3.hwim.DispObj(getzjE1.outLine, Color.Orange);
                    job3.hwim.DispObj(getzjFF.outLine, Color.Orange);
                    job3.hwim.DispObj(getzjF1.outLine, Color.Orange);
                    job3.hwim.DispMessage("E", getzjEE.outRow, getzjEE.outColumn, 20, Color.Orange, false);
                    job3.hwim.DispMessage("E1", getzjE1.outRow, getzjE1.outColumn, 20, Color.Orange, false);
                    job3.hwim.DispMessage("F", getzjFF.outRow, getzjFF.outColumn, 20, Color.Orange, false);
                    job3.hwim.DispMessage("F1", getzjF1.outRow, getzjF1.outColumn, 20, Color.Orange, false);
                }
                else
                {
                    m_res[index] = false;
                    m_result = false;
                }
                
            }
            catch
            {
                m_res[index] = false;
                m_result = false;
            }
            bool isokCorner = false;   //四个交点都找到，A~F 轮廓项才可量
            try
            {
                VisionTool getA = ConfigVision.GetVisionToolByName(job1, "左上交点");
                VisionTool getB = ConfigVision.GetVisionToolByName(job1, "左下交点");
                VisionTool getC = ConfigVision.GetVisionToolByName(job1, "右上交点");
                VisionTool getD = ConfigVision.GetVisionToolByName(job1, "右下交点");
                // Computed before the contours are built. If a tool has no usable output, the
                // contour calls below can throw, and the catch keeps isokCorner false.
                isokCorner = getA.IsSuccess && getB.IsSuccess && getC.IsSuccess && getD.IsSuccess;
                // A two-point contour's point centroid is the midpoint of its segment. So contourM
                // joins the midpoint of A–B to the midpoint of C–D, and contourS joins the
                // midpoint of A–C to the midpoint of B–D.
                HOperatorSet.GenContourPolygonXld(out HObject vision1, getA.outRow.TupleConcat(getB.outRow),
                    getA.outColumn.TupleConcat(getB.outColumn));
                HOperatorSet.GenContourPolygonXld(out HObject vision2, getC.outRow.TupleConcat(getD.outRow),
                    getC.outColumn.TupleConcat(getD.outColumn));
                HOperatorSet.AreaCenterPointsXld(vision1, out HTuple area, out HTuple row, out HTuple col);
                HOperatorSet.AreaCenterPointsXld(vision2, out HTuple area1, out HTuple row1, out HTuple col1);
                HOperatorSet.GenContourPolygonXld(out contourM, row.TupleConcat(row1), col.TupleConcat(col1));
                HOperatorSet.GenContourPolygonXld(out HObject vision3, getA.outRow.TupleConcat(getC.outRow),
                    getA.outColumn.TupleConcat(getC.outColumn));
                HOperatorSet.GenContourPolygonXld(out HObject vision4, getB.outRow.TupleConcat(getD.outRow),
                    getB.outColumn.TupleConcat(getD.outColumn));
                HOperatorSet.AreaCenterPointsXld(vision3, out HTuple area2, out HTuple row2, out HTuple col2);
                HOperatorSet.AreaCenterPointsXld(vision4, out HTuple area3, out HTuple row3, out HTuple col3);
                HOperatorSet.GenContourPolygonXld(out contourS, row2.TupleConcat(row3), col2.TupleConcat(col3));

                // Both midlines are drawn in yellow whenever they could be built, even if a corner
                // tool reported failure.
                job3.hwim.DispObj(contourM, Color.Yellow);
                job3.hwim.DispObj(contourS, Color.Yellow);
                // Only the temporary segment contours are released here; contourM and contourS
                // stay alive for the six center distance checks.
                vision4.Dispose();
                vision3.Dispose();
                vision1.Dispose();
                vision2.Dispose();
            }
            catch
            {
                isokCorner = false;
            }
            try
            {
                index++;
                // Each A..F check needs the corner midlines and the job3 tool's center; otherwise
                // its slot fails and the values stay 0.
                if (isokCorner && getzjAA1.IsSuccess)
                {
                    // DistancePc returns the minimum and maximum distance from the point to the
                    // contour; only the minimum (dis) is used.
                    HOperatorSet.DistancePc(contourM, getzjAA1.outCenterRow, getzjAA1.outCenterColumn, out HTuple dis,
                        out HTuple a);
                    measureValue_A = dis * pixelAccuracy;
                    // The nominal is 3.25 and the deviation is doubled. Example: dis of 330 px ×
                    // 0.01 = 3.30, and (3.30 − 3.25) × 2 = 0.1 after rounding, which is not > 0.1
                    // and so passes.
                    measureValue_A2 = (measureValue_A - 3.25) * 2;
                    measureValue_A2 = Math.Abs(measureValue_A2);
                    measureValue_A2 = Math.Round(measureValue_A2, 3);
                   
                    if (measureValue_A2 > 0.1)
                    {
                        m_res[index] = false;
                        m_result = false;
                    }
                    // The color is taken from this slot's flag, so it turns red only when this
                    // check itself failed.
                    job3.hwim.DispMessage("A2:" + measureValue_A2, 1526, 1211, 20, m_res[index] ? Color.Green : Color.Red, false);
                }
                else
                {
                    m_res[index] = false;
                    m_result = false;
                }
                
            }
            catch
            {
                m_res[index] = false;
                m_result = false;
            }
            try
            {
                index++;
                if (isokCorner && getzjBB1.IsSuccess)
                {
                    HOperatorSet.DistancePc(contourM, getzjBB1.outCenterRow, getzjBB1.outCenterColumn, out HTuple dis,
                        out HTuple a);
                    measureValue_B = dis * pixelAccuracy;
                    measureValue_B2 = (measureValue_B - 3.25) * 2;
                    measureValue_B2 = Math.Abs(measureValue_B2);
                    measureValue_B2 = Math.Round(measureValue_B2, 3);
                   
                    if (measureValue_B2 > 0.1)
                    {
                        m_res[index] = false;
                        m_result = false;
                    }
                    job3.hwim.DispMessage("B2:" + measureValue_B2, 1589, 4501, 20, m_res[index] ? Color.Green : Color.Red, false);
                }
                else
                {
                    m_res[index] = false;
                    m_result = false;
                }
                
            }
            catch
            {
                m_res[index] = false;
                m_result = false;
            }
            try
            {
                index++;
                if (isokCorner && getzjCC1.IsSuccess)
                {
                    HOperatorSet.DistancePc(contourM, getzjCC1.outCenterRow, getzjCC1.outCenterColumn, out HTuple dis,
                        out HTuple a);
                    measureValue_C = dis * pixelAccuracy;
                    measureValue_C2 = (measureValue_C - 3.25) * 2;
                    measureValue_C2 = Math.Abs(measureValue_C2);
                    measureValue_C2 = Math.Round(measureValue_C2, 3);
                   
                    if (measureValue_C2 > 0.1)
                    {
                        m_res[index] = false;
                        m_result = false;
                    }
                    job3.hwim.DispMessage("C2:" + measureValue_C2, 3624, 1211, 20, m_res[index] ? Color.Green : Color.Red, false);
                }
                else
                {
                    m_res[index] = false;
                    m_result = false;
                }
                
            }
            catch
            {
                m_res[index] = false;
                m_result = false;
            }
            try
            {
                index++;
                if (isokCorner && getzjDD1.IsSuccess)
                {
                    HOperatorSet.DistancePc(contourM, getzjDD1.outCenterRow, getzjDD1.outCenterColumn, out HTuple dis,
                        out HTuple a);
                    measureValue_D = dis * pixelAccuracy;
                    measureValue_D2 = (measureValue_D - 3.25) * 2;
                    measureValue_D2 = Math.Abs(measureValue_D2);
                    measureValue_D2 = Math.Round(measureValue_D2, 3);
                   
                    if (measureValue_D2 > 0.1)
                    {
                        m_res[index] = false;
                        m_result = false;
                    }
                    job3.hwim.DispMessage("D2:" + measureValue_D2, 3630, 4507, 20, m_res[index] ? Color.Green : Color.Red, false);
                }
                else
                {
                    m_res[index] = false;
                    m_result = false;
                }
                
            }
            catch
            {
                m_res[index] = false;
                m_result = false;
            }
            try
            {
                index++;
                if (isokCorner && getzjEE1.IsSuccess)
                {
                    // E and F are measured against the other midline, contourS, with a nominal of
                    // 12.25.
                    HOperatorSet.DistancePc(contourS, getzjEE1.outCenterRow, getzjEE1.outCenterColumn, out HTuple dis,
                        out HTuple a);
                    // A fixed 0.1 is subtracted for E only, before the deviation. Example: 1240 px
                    // × 0.01 − 0.1 = 12.30, and (12.30 − 12.25) × 2 = 0.1, which passes.
                    measureValue_E = dis * pixelAccuracy - 0.1;
                    measureValue_E2 = (measureValue_E - 12.25) * 2;
                    measureValue_E2 = Math.Abs(measureValue_E2);
                    measureValue_E2 = Math.Round(measureValue_E2, 3);

                    if (measureValue_E2 > 0.1)
                    {
                        m_res[index] = false;
                        m_result = false;
                    }
                    job3.hwim.DispMessage("E2:" + measureValue_E2, 2597, 1186, 20, m_res[index] ? Color.Green : Color.Red, false);
                }
                else
                {
                    m_res[index] = false;
                    m_result = false;
                }
                
            }
            catch
            {
                m_res[index] = false;
                m_result = false;
            }
            try
            {
                index++;
                if (isokCorner && getzjFF1.IsSuccess)
                {
                    HOperatorSet.DistancePc(contourS, getzjFF1.outCenterRow, getzjFF1.outCenterColumn, out HTuple dis,
                        out HTuple a);
                    // Unlike E, no offset is subtracted here. Example: 1235 px × 0.01 = 12.35, and
                    // (12.35 − 12.25) × 2 = 0.2, which exceeds 0.1 and fails the last slot.
                    measureValue_F = dis * pixelAccuracy;
                    measureValue_F2 = (measureValue_F - 12.25) * 2;
                    measureValue_F2 = Math.Abs(measureValue_F2);
                    measureValue_F2 = Math.Round(measureValue_F2, 3);
                
                    if (measureValue_F2 > 0.1)
                    {
                        m_res[index] = false;
                        m_result = false;
                    }
                    job3.hwim.DispMessage("F2:" + measureValue_F2, 2635, 3846, 20, m_res[index] ? Color.Green : Color.Red, false);
                }
                else
                {
                    m_res[index] = false;
                    m_result = false;
                }
                
            }
            catch
            {
                m_res[index] = false;
                m_result = false;
            }

            // The final image folder follows the overall result. This call sits outside any try,
            // so an exception here leaves the method before statistics, CSV and display.
            string imgpath = GetSavePath.GetImagePath(path, m_result);
            HOperatorSet.DumpWindow(job3.hwim.HalconID, "jpg", imgpath + "3");

            // Disposed only after the last DistancePc call has used them.
            contourM?.Dispose();
            contourS?.Dispose();
            try
            {
                // Statistics are counted only while the 安全光栅 input reads false; otherwise the part
                // leaves no trace in the counters.
                if (!IOBoardHandle.Instance.InPut[In.安全光栅])
                {
                    // Totals for the current trigger are raised first, so the defect rate computed
                    // below already includes this part.
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单节总数 += 1;
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数 += 1;
                    // The "Total" entry counts NG parts as a whole, separately from the per-check
                    // entries.
                    var bad = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, "Total");
                    if (!m_result)
                    {
                        bad.单班NG数 += 1;
                        bad.单节NG数 += 1;
                    }
                    for (int i = 0; i < m_res.Length; i++)
                    {
                        // The i-th configured defect name selects the entry, which requires at
                        // least nine BadStatistic items in m_res order. A lookup failure is caught
                        // below and logged, and the remaining updates are skipped.
                        BadStatisticsData badname = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别);
                        if (!m_res[i])
                        {
                            badname.单班NG数 += 1;
                            badname.单节NG数 += 1;
                            // The rate is recalculated only for checks that failed on this part,
                            // as NG count over the shift total, rounded to four places.
                            badname.单班不良率 = Math.Round(badname.单班NG数 / ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数, 4);
                            // Strictly over the limit. After the limit is crossed, every further
                            // NG logs the alarm again, and the PLC output is set only when
                            // AlarmActive. Nothing here clears that output.
                            if (badname.单节NG数 > badname.每节课水位)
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
            try
            {
                // Titles and values are parallel arrays, so the positions must match. Columns
                // 10–15 hold the A2..F2 deviations under the labels A(0-0.1)..F(0-0.1), columns
                // 16–21 hold A1..F1 under AA1..FF1, and columns 22–27 hold the raw A..F distances.
                string[] titNames = new string[]{
                        "OK/NG","FixtureNo","CaveNo", "Code","Direction","CoilNo","Time",
							"A-C(0-0.1)", "B-D(0-0.1)", "E-F(0-0.1)",
						    "A(0-0.1)", "B(0-0.1)","C(0-0.1)", "D(0-0.1)", "E(0-0.1)",  "F(0-0.1)",
						    "AA1", "BB1","CC1", "DD1", "EE1", "FF1",
						    "A", "B", "C", "D", "E", "F"
				};
                string[] strValue = new string[titNames.Length];
                strValue[0] = m_result ? "OK" : "NG";
                // Fixture number and winder number are read by fixed names, while the serial
                // number's entry name is suffixed with the current trigger.
                strValue[1] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "工装号").Value;
                strValue[2] = CurrentInfo.Trigger.ToString();
                strValue[3] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "序列号" + CurrentInfo.Trigger).Value;
                // Direction is always written as N.
                strValue[4] = "N";
                strValue[5] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "绕线机号").Value;
                // Only the time of day is written.
                strValue[6] = DateTime.Now.ToString("HH:mm:ss");
                strValue[7] = measureValue_AC.ToString();
                strValue[8] = measureValue_BD.ToString();
                strValue[9] = measureValue_EF.ToString();
                strValue[10] = measureValue_A2.ToString();
                strValue[11] = measureValue_B2.ToString();
                strValue[12] = measureValue_C2.ToString();
                strValue[13] = measureValue_D2.ToString();
                strValue[14] = measureValue_E2.ToString();
                strValue[15] = measureValue_F2.ToString();
                strValue[16] = measureValue_A1.ToString();
                strValue[17] = measureValue_B1.ToString();
                strValue[18] = measureValue_C1.ToString();
                strValue[19] = measureValue_D1.ToString();
                strValue[20] = measureValue_E1.ToString();
                strValue[21] = measureValue_F1.ToString();
                strValue[22] = measureValue_A.ToString();
                strValue[23] = measureValue_B.ToString();
                strValue[24] = measureValue_C.ToString();
                strValue[25] = measureValue_D.ToString();
                strValue[26] = measureValue_E.ToString();
                strValue[27] = measureValue_F.ToString();
                // Values and headers go out together; any failure is logged and does not change
                // the returned result.
                SaveHandle.Instance.WriteCsv(strValue, titNames);
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }
            try
            {
                // Runs after the CSV row is written, and any exception from a subscriber is
                // discarded.
                DelShowMeasureData?.Invoke(
                    measureValue_AC, measureValue_BD, measureValue_EF,
                    measureValue_A2, measureValue_B2, measureValue_C2, measureValue_D2, measureValue_E2, measureValue_F2, m_res);
            }
            catch
            {
            }
            // Success requires all nine checks to pass; a single cleared flag makes the part NG.
            return m_result ? (int)ErrorCode.Success : (int)ErrorCode.NG;
        }
        /// <summary>
        /// Takes the centroid of each line contour's points and rotates both centroids with mat2d.
        /// It returns the absolute row difference when xy is true and the absolute column
        /// difference otherwise, in pixels. Example: rotated centroids (100, 50) and (108, 47) give
        /// 8 for true and 3 for false.
        /// </summary>
        public HTuple DistanceLL(HObject line1, HObject line2, HTuple mat2d, bool xy)
        {
            HOperatorSet.AreaCenterPointsXld(line1, out HTuple area1, out HTuple row1, out HTuple col1);
            HOperatorSet.AreaCenterPointsXld(line2, out HTuple area2, out HTuple row2, out HTuple col2);
            HOperatorSet.AffineTransPoint2d(mat2d, row1, col1, out HTuple row11, out HTuple col11);
            HOperatorSet.AffineTransPoint2d(mat2d, row2, col2, out HTuple row22, out HTuple col22);
            // Despite its name, xDis holds the row gap and yDis holds the column gap; callers
            // choose between them only through xy.
            HOperatorSet.TupleAbs(row11 - row22, out HTuple xDis);
            HOperatorSet.TupleAbs(col11 - col22, out HTuple yDis);
            return xy ? xDis : yDis;
        }
    }
}
