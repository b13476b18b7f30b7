/*
 * Measures one voice-coil part from two vision jobs and returns Success, NG or a no-product code.
 * The job named with the suffix 2 runs before the main job, and its enhancement tool later
 * supplies the image for the region check. The main job's tools provide four segment-to-line
 * distances, eight point distances to a line along the top edge, and a bright-region check against
 * a rotated template. Each check owns one slot of a 13-entry pass array and clears the overall
 * flag when it fails. Afterwards the method updates defect statistics, writes a CSV row, dumps the
 * annotated window to an image, and passes the strings and flags to the display delegate.
 */
using System;
using HalconDotNet;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using AutoMachineModel;
using AutoMachineDAL;
using VisonControl;
using System.Threading;

namespace AutoMachineBLL
{
    /// <summary>
    /// Singleton that runs the full test sequence for one part per call to Tweeter音圈弯线测试.
    /// </summary>
    public class Tweeter音圈弯线EVT
    {
        private Tweeter音圈弯线EVT() { }

        public static Tweeter音圈弯线EVT Instance { get; } = new Tweeter音圈弯线EVT();

        /// <summary>
        /// Receives 13 display strings and 13 pass flags, where slot i of each refers to the same
        /// check; string slot 12 is left null because the region check has no numeric value.
        /// </summary>
        public delegate void DelTweeter音圈弯线ShowMeasure(string[] m_val, bool[] m_res);
        /// <summary>
        /// Invoked at the end of each completed test. It may be null, and exceptions thrown by
        /// handlers are swallowed.
        /// </summary>
        public DelTweeter音圈弯线ShowMeasure DelShowMeasureData;

        public int Tweeter音圈弯线测试()
        {
            double Pix = ConfigManager.Instance.ConfigSave.PixelAccuracy;
            bool res = true;
            // Slot layout: 0–3 hold AD, BE, CF and GH, 4–11 hold P1–P8, and 12 holds the
            // bright-region check. Every slot starts true and is only ever cleared.
            bool[] bres = new bool[13] { true, true, true, true, true, true, true, true, true, true, true, true,true };
            string[] m_str = new string[13];
            // index is incremented at the start of each check, before anything that can throw, so
            // a catch block always marks the slot of the check that failed.
            int index = -1;
            double AD = 0;
            double BE = 0;
            double CF = 0;
            double GH = 0;
            double[] P1 = new double[6];
            double[] P2 = new double[8];
            // Millimetre offsets added after the pixel-to-mm conversion: entries 0–3 belong to AD,
            // BE, CF and GH, and entries 4–11 to P1–P8.
            double[] CalibrationOutNum= { -0.106,-0.104,-0.104,-0.187, -0.043,-0.037,-0.036,-0.1,
                                   -0.0365, -0.041,-0.036, -0.047};

            string str;

            VisionJob job3 = ConfigVision.GetVisionJobByName("Tweteer音圈弯线检测2");
            VisionHandle.Instance.JobExe(job3);
            VisionJob job = ConfigVision.GetVisionJobByName("Tweteer音圈弯线检测");
            VisionHandle.Instance.JobExe(job);
            VisionTool Havejg = ConfigVision.GetVisionToolByName(job, "有无");
            // If the presence tool did not succeed, the method returns at once, so nothing is
            // drawn, counted, written to CSV or saved.
            if (!Havejg.IsSuccess)
            {
                return (int)ErrorCode.未收到产品;
            }
            VisionTool A = ConfigVision.GetVisionToolByName(job, "A");
            VisionTool B = ConfigVision.GetVisionToolByName(job, "B");
            VisionTool C = ConfigVision.GetVisionToolByName(job, "C");
            VisionTool D = ConfigVision.GetVisionToolByName(job, "D");
            VisionTool E = ConfigVision.GetVisionToolByName(job, "E");
            VisionTool F = ConfigVision.GetVisionToolByName(job, "F");
            VisionTool G = ConfigVision.GetVisionToolByName(job, "G");
            VisionTool H = ConfigVision.GetVisionToolByName(job, "H");
            VisionTool SB = ConfigVision.GetVisionToolByName(job, "上边");
            VisionTool MiddleP = ConfigVision.GetVisionToolByName(job, "中心点");

            HObject ho_LineHO = new HObject();

            try
            {
                index++;
                if (A.IsSuccess && D.IsSuccess)
                {
                    // Distance in pixels from the midpoint of segment A to the infinite line
                    // through D's endpoints. Example: 2000 px with Pix 0.0014 gives 2.8; adding
                    // −0.106 gives 2.694, which is below 2.706 and fails.
                    HOperatorSet.DistancePl((A.outRow + A.outRow2) / 2, (A.outColumn + A.outColumn2) / 2, D.outRow
                        , D.outColumn, D.outRow2, D.outColumn2, out HTuple HODistance);
                    AD = (HODistance * Pix + CalibrationOutNum[0]);
                    // The absolute value is taken after the offset, so a result pushed negative by
                    // the offset is judged by its magnitude.
                    AD = Math.Abs(AD);
                    AD = Math.Round(AD, 3);

                    if (AD > 2.806 || AD < 2.706)
                    {
                        res = false;
                        bres[index] = false;
                    }
                    job.hwim.DispMessage("AD:" + AD, 500, 2500, 20, bres[index] ? Color.LimeGreen : Color.Red, false);

                }
                else
                {
                    // A tool that did not succeed fails this slot just as an out-of-tolerance
                    // value would.
                    res = false;
                    bres[index] = false;
                }

            }
            catch
            {
                res = false;
                bres[index] = false;
            }
            try
            {
                index++;
                // BE, CF and GH repeat the AD pattern with their own segment pair, offset and
                // message row; GH is checked against its own band of 20.71–20.81.
                if (B.IsSuccess && E.IsSuccess)
                {
                    HOperatorSet.DistancePl((B.outRow + B.outRow2) / 2, (B.outColumn + B.outColumn2) / 2, E.outRow
                        , E.outColumn, E.outRow2, E.outColumn2, out HTuple HODistance);
                    BE = (HODistance * Pix +CalibrationOutNum[1]);
                    BE = Math.Abs(BE);
                    BE = Math.Round(BE, 3);

                    if (BE > 2.806 || BE < 2.706)
                    {
                        res = false;
                        bres[index] = false;
                    }
                    job.hwim.DispMessage("BE:" + BE, 600, 2500, 20, bres[index] ? Color.LimeGreen : Color.Red, false);

                }
                else
                {
                    res = false;
                    bres[index] = false;
                }

            }
            catch
            {
                res = false;
                bres[index] = false;
            }
            try
            {
                index++;
                if (C.IsSuccess && F.IsSuccess)
                {
                    HOperatorSet.DistancePl((C.outRow + C.outRow2) / 2, (C.outColumn + C.outColumn2) / 2, F.outRow
                        , F.outColumn, F.outRow2, F.outColumn2, out HTuple HODistance);
                    CF = (HODistance * Pix + CalibrationOutNum[2]);
                    CF = Math.Abs(CF);
                    CF = Math.Round(CF, 3);

                    if (CF > 2.806 || CF < 2.706)
                    {
                        res = false;
                        bres[index] = false;
                    }
                    job.hwim.DispMessage("CF:" + CF, 700, 2500, 20, bres[index] ? Color.LimeGreen : Color.Red, false);

                }
                else
                {
                    res = false;
                    bres[index] = false;
                }

            }
            catch
            {
                res = false;
                bres[index] = false;
            }
            try
            {
                index++;
                if (G.IsSuccess && H.IsSuccess)
                {
                    HOperatorSet.DistancePl((G.outRow + G.outRow2) / 2, (G.outColumn + G.outColumn2) / 2, H.outRow
                        , H.outColumn, H.outRow2, H.outColumn2, out HTuple HODistance);
                    GH = (HODistance * Pix + CalibrationOutNum[3]);
                    GH = Math.Abs(GH);
                    GH = Math.Round(GH, 3);

                    if (GH > 20.81 || GH < 20.71)
                    {
                        res = false;
                        bres[index] = false;
                    }
                    job.hwim.DispMessage("GH:" + GH, 800, 2500, 20, bres[index] ? Color.LimeGreen : Color.Red, false);

                }
                else
                {
                    res = false;
                    bres[index] = false;
                }

            }
            catch
            {
                res = false;
                bres[index] = false;
            }
            try
            {
                // Three yellow segments are drawn through the centre point along the top edge's
                // angle, reaching 3000 px each way (rows subtract sin, columns add cos). Only the
                // third segment, which spans both ends, is not disposed here. It remains in
                // ho_LineHO as the reference line for the P1–P8 distances and is released after
                // that loop.
                HOperatorSet.GenRegionLine(out ho_LineHO, MiddleP.outRow, MiddleP.outColumn,
                   MiddleP.outRow - 3000 * Math.Sin(SB.outAngle), MiddleP.outColumn + 3000 * Math.Cos(SB.outAngle));
                job.hwim.DispObj(ho_LineHO, Color.Yellow);
                ho_LineHO.Dispose();
                HOperatorSet.GenRegionLine(out ho_LineHO, MiddleP.outRow, MiddleP.outColumn,
                  MiddleP.outRow + 3000 * Math.Sin(SB.outAngle), MiddleP.outColumn - 3000 * Math.Cos(SB.outAngle));
                job.hwim.DispObj(ho_LineHO, Color.Yellow);
                ho_LineHO.Dispose();
                HOperatorSet.GenRegionLine(out ho_LineHO, MiddleP.outRow - 3000 * Math.Sin(SB.outAngle), MiddleP.outColumn + 3000 * Math.Cos(SB.outAngle)
                , MiddleP.outRow + 3000 * Math.Sin(SB.outAngle), MiddleP.outColumn - 3000 * Math.Cos(SB.outAngle));
                job.hwim.DispObj(ho_LineHO, Color.Yellow);
            }
            catch
            {

            }

            for (int i = 0; i < 8; i++)
            {
                index++;
                str = "P" + (1 + i).ToString();
                VisionTool p = ConfigVision.GetVisionToolByName(job, str);

                try
                {

                    if (p.IsSuccess)
                    {

                        // Distance from the point's centre to the reference line. Unlike AD–GH,
                        // the pixel value is rounded before the offset is added, and no absolute
                        // value is taken. Example: 1500 px × 0.0014 = 2.1; adding −0.043 gives
                        // 2.057, which lies inside 1.99–2.27.
                        HOperatorSet.DistancePr(ho_LineHO, p.outCenterRow, p.outCenterColumn
                          , out HTuple HODistance, out HTuple intersectionRow);
                        P2[i] = Math.Round(HODistance.D * Pix, 3) + CalibrationOutNum[4 + i];
                        if (P2[i]<1.99 || P2[i]>2.27)
                        {
                            res = false;
                            bres[index] = false;
                        }
                        job.hwim.DispObj(p.outLine, Color.Red);
                        job.hwim.DispMessage("P" + (i + 1) + ":" + P2[i] + "", p.outCenterRow, p.outCenterColumn, bres[index] ? Color.LimeGreen : Color.Red);

                    }

                    else
                    {
                        res = false;
                        bres[index] = false;
                    }

                }
                catch
                {
                    res = false;
                    bres[index] = false;
                }

            }
            ho_LineHO.Dispose();
            try
            {
                index++;
                VisionTool TempImage = ConfigVision.GetVisionToolByName(job3, "增强");
                // Template vertices are fixed millimetre offsets from the centre, converted to
                // pixels by dividing by Pix. The ResRow* values come from outColumn and go into
                // the column arguments; the ResColum* values come from outRow and go into the row
                // arguments. The *11–*66 rows mirror *1–*6 below the centre.
                double ResRow1 = MiddleP.outColumn + (-9.57 / Pix);
                double ResRow2 = MiddleP.outColumn + (8.63 / Pix);
                double ResRow3 = MiddleP.outColumn + (10.26 / Pix);
                double ResRow4 = MiddleP.outColumn + (9.09 / Pix);
                double ResRow5 = MiddleP.outColumn + (8.39 / Pix);
                double ResRow6 = MiddleP.outColumn + (-9.57 / Pix);
                double ResColum1 = MiddleP.outRow - (2.55 / Pix);
                double ResColum2 = MiddleP.outRow - (2.55 / Pix);
                double ResColum3 = MiddleP.outRow - (1.85 / Pix);
                double ResColum4 = MiddleP.outRow - (1.73 / Pix);
                double ResColum5 = MiddleP.outRow - (2.01 / Pix);
                double ResColum6 = MiddleP.outRow - (2.01 / Pix);
                double ResColum11 = MiddleP.outRow + (2.55 / Pix);
                double ResColum22 = MiddleP.outRow + (2.55 / Pix);
                double ResColum33 = MiddleP.outRow + (1.85 / Pix);
                double ResColum44 = MiddleP.outRow + (1.73 / Pix);
                double ResColum55 = MiddleP.outRow + (2.01 / Pix);
                double ResColum66 = MiddleP.outRow + (2.01 / Pix);
                HObject ho_Cross1 = null, ho_Region, ResRegion;
                HObject ho_Cross2 = null;
                HObject ho_Cross3 = null;
                HObject ho_Cross4 = null;
                HObject ho_Cross5 = null;
                HObject ho_Cross6 = null;
                HObject ho_RTmp, ho_Region1, ho_RegionDi, ho_RR;
                //获取测试区域
                HOperatorSet.GenRegionLine(out ho_Cross1, (new HTuple(ResColum1)).TupleConcat(ResColum2),
                    (new HTuple(ResRow1)).TupleConcat(new HTuple(ResRow2)), (new HTuple(ResColum2)).TupleConcat(ResColum3),
                    (new HTuple(ResRow2)).TupleConcat(ResRow3));
                // Cross1 holds segments 1→2 and 2→3 above the centre, and Cross2 holds 4→5 and
                // 5→6; Cross3 and Cross4 are the same chains mirrored below.
                HOperatorSet.GenRegionLine(out ho_Cross2, (new HTuple(ResColum4)).TupleConcat(ResColum5),
                    (new HTuple(ResRow4)).TupleConcat(new HTuple(ResRow5)), (new HTuple(ResColum5)).TupleConcat(ResColum6),
                    (new HTuple(ResRow5)).TupleConcat(ResRow6));
                HOperatorSet.GenRegionLine(out ho_Cross3, (new HTuple(ResColum11)).TupleConcat(ResColum22),
                   (new HTuple(ResRow1)).TupleConcat(new HTuple(ResRow2)), (new HTuple(ResColum22)).TupleConcat(ResColum33),
                    (new HTuple(ResRow2)).TupleConcat(ResRow3));
                HOperatorSet.GenRegionLine(out ho_Cross4, (new HTuple(ResColum44)).TupleConcat(ResColum55),
                    (new HTuple(ResRow4)).TupleConcat(new HTuple(ResRow5)), (new HTuple(ResColum55)).TupleConcat(ResColum66),
                    (new HTuple(ResRow5)).TupleConcat(ResRow6));
                // Cross5 and Cross6 are closed six-vertex outlines, above and below, whose last
                // edge returns 6→1. The open chains in Cross1–4 lack the 3→4 and 6→1 edges.
                HOperatorSet.GenRegionLine(out ho_Cross5, (new HTuple(ResColum1)).TupleConcat(ResColum2).TupleConcat
                    (ResColum3).TupleConcat(ResColum4).TupleConcat(ResColum5).TupleConcat(ResColum6), (new HTuple
                    (ResRow1)).TupleConcat(new HTuple(ResRow2)).TupleConcat(new HTuple(ResRow3)).TupleConcat(new HTuple
                    (ResRow4)).TupleConcat(new HTuple(ResRow5)).TupleConcat(new HTuple(ResRow6)), (new HTuple(ResColum2)).TupleConcat
                    (ResColum3).TupleConcat(ResColum4).TupleConcat(ResColum5).TupleConcat(ResColum6).TupleConcat(ResColum1),
                    (new HTuple(ResRow2)).TupleConcat(new HTuple(ResRow3)).TupleConcat(new HTuple(ResRow4)).TupleConcat(new HTuple
                    (ResRow5)).TupleConcat(new HTuple(ResRow6)).TupleConcat(ResRow1));
                HOperatorSet.GenRegionLine(out ho_Cross6, (new HTuple(ResColum11)).TupleConcat(ResColum22).TupleConcat(ResColum33
                    ).TupleConcat(ResColum44).TupleConcat(ResColum55).TupleConcat(ResColum66), (new HTuple(ResRow1)).TupleConcat
                    (new HTuple(ResRow2)).TupleConcat(new HTuple(ResRow3)).TupleConcat(new HTuple(ResRow4)).TupleConcat(
                    new HTuple(ResRow5)).TupleConcat(new HTuple(ResRow6)), (new HTuple(ResColum22)).TupleConcat(ResColum33).TupleConcat
                    (ResColum44).TupleConcat(ResColum55).TupleConcat(ResColum66).TupleConcat(ResColum11), (new HTuple(ResRow2)).TupleConcat
                    (new HTuple(ResRow3)).TupleConcat(new HTuple(ResRow4)).TupleConcat(new HTuple(ResRow5)).TupleConcat(new HTuple
                    (ResRow6)).TupleConcat(new HTuple(ResRow1)));
                //获取旋转角度平移矩阵
                HOperatorSet.VectorAngleToRigid(MiddleP.outRow, MiddleP.outColumn, 0, MiddleP.outRow, MiddleP.outColumn, SB.outAngle, out HTuple HomMat2D);
                //获取测试区域
                HOperatorSet.ConcatObj(ho_Cross1, ho_Cross2, out ResRegion);
                // The four open chains form ResRegion. HomMat2D rotates about the centre from
                // angle 0 to the top edge's angle, so the template, which is built axis-aligned,
                // follows the part's orientation.
                HOperatorSet.ConcatObj(ho_Cross3, ResRegion, out ResRegion);
                HOperatorSet.ConcatObj(ho_Cross4, ResRegion, out ResRegion);
                //旋转测试区域
                HOperatorSet.AffineTransRegion(ResRegion, out ResRegion, HomMat2D, new HTuple("nearest_neighbor"));
                HOperatorSet.ConcatObj(ho_Cross5, ho_Cross6, out HObject ho_ResCross);
                // The two outlines are merged, filled into one solid area, rotated, and dilated by
                // radius 3. The result restricts the enhanced image from the first job to the
                // search domain.
                HOperatorSet.Union1(ho_ResCross, out ho_ResCross);
                HOperatorSet.FillUp(ho_ResCross, out ho_ResCross);
                HOperatorSet.AffineTransRegion(ho_ResCross, out ho_ResCross, HomMat2D, new HTuple("nearest_neighbor"));
                HOperatorSet.DilationCircle(ho_ResCross, out ho_RTmp, (new HTuple(3)));
                HOperatorSet.ReduceDomain(TempImage.outImage, ho_RTmp, out ho_Region1);
                // Keeps bright pixels (230–255) inside the domain; the radius-3 opening then
                // removes specks smaller than that disk.
                HOperatorSet.Threshold(ho_Region1, out ho_Region, (new HTuple(230)), (new HTuple(255)));
                HOperatorSet.OpeningCircle(ho_Region, out ho_Region, (new HTuple(3)));
                // Subtracting the open chains leaves the area unchanged only if no bright pixel
                // lies on them. Any overlap makes Area1 smaller than AreaHT and fails slot 12.
                HOperatorSet.Difference(ho_Region, ResRegion, out ho_RegionDi);
                HOperatorSet.AreaCenter(ho_RegionDi, out HTuple Area1, out HTuple Row1, out HTuple Column1);
                HOperatorSet.AreaCenter(ho_Region, out HTuple AreaHT, out HTuple RowHT, out HTuple ColumnHT);
                job.hwim.DispObj(ResRegion, Color.Blue);
                job.hwim.DispObj(ho_Region, Color.LimeGreen);
                // Red marks bright pixels outside the filled outline; this is for display only and
                // does not affect the verdict.
                HOperatorSet.Difference(ho_Region, ho_ResCross, out ho_RR);
                job.hwim.DispObj(ho_RR, Color.Red);
                if (Area1.D != AreaHT.D)
                {
                    bres[index] = false;
                    res = false;
                }
                Thread.Sleep(20);
                ho_Cross1.Dispose(); ho_Cross2.Dispose(); ho_Cross3.Dispose();
                ho_Cross4.Dispose(); ho_Cross5.Dispose(); ho_Cross6.Dispose();

                ResRegion.Dispose();
                ho_Region.Dispose(); ho_Region1.Dispose(); ho_RegionDi.Dispose();
                ho_RTmp.Dispose(); ho_ResCross.Dispose(); ho_RR.Dispose();

            }
            catch
            {
                bres[index] = false;
                res = false;
            }

            try
            {

                //听测机台NG计数
                if (!IOBoardHandle.Instance.InPut[In.安全光栅])
                {
                    // Statistics are updated only when the 安全光栅 input reads false. Both the
                    // section and shift totals count every tested part, whether it passed or
                    // failed.
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单节总数 += 1;
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数 += 1;
                    BadStatisticsData TotalBSD = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, "Total");
                    if (!res)
                    {
                        TotalBSD.单班NG数 += 1;
                        TotalBSD.单节NG数 += 1;
                    }

                    for (int i = 0; i < bres.Length; i++)
                    {
                        // Flag i is matched to BadStatistic[i] by position, so that list needs at
                        // least 13 entries in the order of the bres slots; the defect name stored
                        // there selects the counter to update.
                        BadStatisticsData NGBSD = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别);
                        if (!bres[i])
                        {
                            NGBSD.单班NG数 += 1;
                            NGBSD.单节NG数 += 1;
                            // The shift rate is the NG count divided by the shift total, rounded
                            // to 4 places. The alarm is logged once the section NG count exceeds
                            // the entry's limit, and the output is set only while alarms are
                            // active.
                            NGBSD.单班不良率 = Math.Round(NGBSD.单班NG数 / ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数, 4);
                            if (NGBSD.单节NG数 > NGBSD.每节课水位)
                            {
                                LogHelper.WriteAlarmLog(ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别 + "单节水位超出");

                                if (ConfigManager.Instance.ConfigSave.SaveModel.AlarmActive)
                                {
                                    IOBoardHandle.Instance.SetOutPut(CardModel.OutType.报警输出口, true);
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

                #region  CSV保存
                // Header and value arrays are index-aligned: 7 identity columns, then AD, BE, CF,
                // GH and P1–P8. The header text repeats the tolerance bands used above.
                string[] m_CSV = new string[19] { "OK/NG", "FIXTURENO", "CAVENO", "CODE", "Direction", "COILNO", "TIME",
                "AD(2.706-2.806)","BE(2.706-2.806)","CF(2.706-2.806)","GH(20.71-20.81)",
              "P1(1.99-2.27)", "P2(1.99-2.27)", "P3(1.99-2.27)", "P4(1.99-2.27)", "P5(1.99-2.27)", "P6(1.99-2.27)", "P7(1.99-2.27)", "P8(1.99-2.27)" };
                string[] CSVString = new string[m_CSV.Length];
                CSVString[0] = res ? "OK" : "NG";
                CSVString[1] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "工装号").Value;
                CSVString[2] = CurrentInfo.Trigger.ToString();
                CSVString[3] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "序列号" + CurrentInfo.Trigger.ToString()).Value;
                CSVString[4] = "N";
                CSVString[5] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "绕线机号").Value;
                CSVString[6] = DateTime.Now.ToString();
                CSVString[7] = AD.ToString();
                CSVString[8] = BE.ToString();
                CSVString[9] = CF.ToString();
                CSVString[10] = GH.ToString();
                for (int i = 0; i < 8; i++)
                {
                    CSVString[11 + i] = P2[i].ToString();
                }
                // Copies the 12 measurement columns into display slots 0–11 so they line up with
                // bres; slot 12 stays null.
                for (int j = 0; j < 12; j++)
                {
                    m_str[j] = CSVString[7 + j];
                }
                SaveHandle.Instance.WriteCsv(CSVString, m_CSV);
                #endregion
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }
            #region  保存图片
            try
            {
                string SavePath = GetSavePath.GetImageFile();
                // The image name depends on the overall result, and an empty save path skips
                // saving entirely.
                string saveImageName = GetSavePath.GetImagePath(SavePath, res);
                if (SavePath != "")
                {
                    if (!System.IO.Directory.Exists(SavePath))//判断是否存在
                    {
                        System.IO.Directory.CreateDirectory(SavePath);//创建新路径
                    }
                    // DumpWindow captures the window together with every overlay drawn above, so
                    // the saved image shows the coloured results.
                    HOperatorSet.DumpWindow(job.hwim.HalconID, "jpg", saveImageName);
                }
            }
            catch
            {

            }
            #endregion
            try
            {
                // Display errors are swallowed so they cannot change the returned result.
                DelShowMeasureData?.Invoke(m_str, bres);
            }
            catch
            {

            }

            // A single failed slot anywhere makes the whole part NG.
            return res ? (int)ErrorCode.Success : (int)ErrorCode.NG;

        }

    }
}
