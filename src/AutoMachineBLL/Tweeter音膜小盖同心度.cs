/*
 * Measures concentricity of a part from one vision job: it runs the job, then for four tool pairs
 * (A/D, B/E, C/F, G/H) it converts point-to-line pixel distances into millimetres and compares
 * each pair's difference against a 0.1 limit. Each pair is judged in its own try block, so a
 * failure in one pair only marks that pair NG. The per-pair flags and the overall result then
 * feed, in order, the shift statistics and alarm output, a screenshot of the result window, a CSV
 * row, and the DelShowMeasureData callback. The method returns ErrorCode.Success or ErrorCode.NG,
 * or returns early with ErrorCode.未收到产品 when the 有无 tool fails.
 */
using AutoMachineModel;
using AutoMachineDAL;
using HalconDotNet;
using System;
using AutoMachineBLL;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using VisonControl;

namespace AutoMachineBLL
{
    public class Tweeter音膜小盖同心度
    {
        /// <summary>
        /// Receives the four pair differences as strings plus the four per-pair pass flags.
        /// </summary>
        public delegate void DelTweeter音膜小盖同心度Show(string AC, string BD, string EF, string GH, bool[] m_res);
        /// <summary>
        /// Raised at the end of every completed test; with no subscriber nothing is shown.
        /// </summary>
        public DelTweeter音膜小盖同心度Show DelShowMeasureData;
        /// <summary>
        /// Single shared instance; the private constructor below prevents other instances.
        /// </summary>
        public static Tweeter音膜小盖同心度 Instance { get; } = new Tweeter音膜小盖同心度();
        private Tweeter音膜小盖同心度()
        {

        }
        /// <summary>
        /// 返回值含义（0：OK，1：NG，10：有无NG）
        /// </summary>
        public int Tweeter音膜小盖同心度测试()
        {
            // Scale factor multiplied into every pixel distance to get the millimetre values
            // compared with 0.1.
            double res = ConfigManager.Instance.ConfigSave.PixelAccuracy;

            bool m_AllResult = true;

            // Index 0..3 holds the verdict for AA1-DD1, BB1-EE1, CC1-FF1 and GG1-HH1; entries
            // start true and are only ever cleared.
            bool[] m_Results = new bool[] { true, true, true, true };

            //增加测量数据输出
            double measureDataAC = 0, measureDataBD = 0, measureDataEF = 0, measureDataGH = 0;
            // These stay 0 for any pair that is not measured, so such pairs are written to the CSV
            // as 0.
            double pixChangeToMm_A = 0, pixChangeToMm_D = 0, pixChangeToMm_B = 0, pixChangeToMm_E = 0;
            double pixChangeToMm_C = 0, pixChangeToMm_F = 0, pixChangeToMm_G = 0, pixChangeToMm_H = 0;

            VisionJob m_VisionJob = ConfigVision.GetVisionJobByName("Tweeter音膜小盖同心度");
            // The job must run before the tools below are read, because their IsSuccess and out
            // coordinates come from this run.
            VisionHandle.Instance.JobExe(m_VisionJob);

            VisionTool TmpVv有无 = ConfigVision.GetVisionToolByName(m_VisionJob, "有无");
            // Returning here skips statistics, image saving, CSV output and the display callback.
            if (!TmpVv有无.IsSuccess) { return (int)ErrorCode.未收到产品; }

            VisionTool TmpVtA = ConfigVision.GetVisionToolByName(m_VisionJob, "A");
            VisionTool TmpVtB = ConfigVision.GetVisionToolByName(m_VisionJob, "B");
            VisionTool TmpVtC = ConfigVision.GetVisionToolByName(m_VisionJob, "C");
            VisionTool TmpVtD = ConfigVision.GetVisionToolByName(m_VisionJob, "D");
            VisionTool TmpVtE = ConfigVision.GetVisionToolByName(m_VisionJob, "E");
            VisionTool TmpVtF = ConfigVision.GetVisionToolByName(m_VisionJob, "F");
            VisionTool TmpVtG = ConfigVision.GetVisionToolByName(m_VisionJob, "G");
            VisionTool TmpVtH = ConfigVision.GetVisionToolByName(m_VisionJob, "H");

            VisionTool TmpVtA1 = ConfigVision.GetVisionToolByName(m_VisionJob, "A1");
            VisionTool TmpVtB1 = ConfigVision.GetVisionToolByName(m_VisionJob, "B1");
            VisionTool TmpVtC1 = ConfigVision.GetVisionToolByName(m_VisionJob, "C1");
            VisionTool TmpVtD1 = ConfigVision.GetVisionToolByName(m_VisionJob, "D1");
            VisionTool TmpVtE1 = ConfigVision.GetVisionToolByName(m_VisionJob, "E1");
            VisionTool TmpVtF1 = ConfigVision.GetVisionToolByName(m_VisionJob, "F1");
            VisionTool TmpVtG1 = ConfigVision.GetVisionToolByName(m_VisionJob, "G1");
            VisionTool TmpVtH1 = ConfigVision.GetVisionToolByName(m_VisionJob, "H1");
            try
            {
                if (TmpVtA.IsSuccess && TmpVtD.IsSuccess && TmpVtA1.IsSuccess && TmpVtD1.IsSuccess)
                {
                    HTuple distance1;
                    // The point is the midpoint of tool A's segment; DistancePl measures its
                    // perpendicular distance to the infinite line through tool A1's two endpoints.
                    HOperatorSet.DistancePl((TmpVtA.outRow + TmpVtA.outRow2) / 2, (TmpVtA.outColumn + TmpVtA.outColumn2) / 2, TmpVtA1.outRow, TmpVtA1.outColumn,
                        TmpVtA1.outRow2, TmpVtA1.outColumn2, out distance1);
                    HTuple distance2;
                    HOperatorSet.DistancePl((TmpVtD.outRow + TmpVtD.outRow2) / 2, (TmpVtD.outColumn + TmpVtD.outColumn2) / 2, TmpVtD1.outRow, TmpVtD1.outColumn,
                        TmpVtD1.outRow2, TmpVtD1.outColumn2, out distance2);
                    // Each distance is rounded to 3 decimals before subtracting, so the difference
                    // is built from the rounded values. Example: 250 px and 240 px with a factor
                    // of 0.004 give 1.0 and 0.96, a difference of 0.04, which passes.
                    pixChangeToMm_A = Math.Round(distance1.D * res, 3);
                    pixChangeToMm_D = Math.Round(distance2.D * res, 3);
                    measureDataAC = pixChangeToMm_A - pixChangeToMm_D;
                    measureDataAC = Math.Abs(measureDataAC);
                    measureDataAC = Math.Round(measureDataAC, 3);
                    // The colour uses the same strict test as below, so a difference of exactly
                    // 0.1 is shown green and passes.
                    m_VisionJob.hwim.DispMessage("AA1 - DD1:" + measureDataAC, 500, 2500, 20, (measureDataAC > 0.1) ? Color.Red : Color.LimeGreen, false);
                    m_VisionJob.hwim.DispMessage("AA1:" + (pixChangeToMm_A), 1466, 1120, 20, Color.LimeGreen, false);
                    m_VisionJob.hwim.DispMessage("DD1:" + (pixChangeToMm_D), 3452, 1120, 20, Color.LimeGreen, false);
                    if (measureDataAC > 0.1)
                    {
                        m_Results[0] = false;
                        m_AllResult = false;
                    }
                }
                else
                {
                    // A failed tool in the pair counts as NG even though no measurement exists.
                    m_Results[0] = false;
                    m_AllResult = false;
                }
            }
            catch
            {
                // An exception while measuring marks only this pair NG; the remaining pairs are
                // still evaluated.
                m_Results[0] = false;
                m_AllResult = false;
            }

            try
            {
                if (TmpVtB.IsSuccess && TmpVtE.IsSuccess && TmpVtB1.IsSuccess && TmpVtE1.IsSuccess)
                {
                    HTuple distance1;
                    HOperatorSet.DistancePl((TmpVtB.outRow + TmpVtB.outRow2) / 2, (TmpVtB.outColumn + TmpVtB.outColumn2) / 2, TmpVtB1.outRow, TmpVtB1.outColumn,
                        TmpVtB1.outRow2, TmpVtB1.outColumn2, out distance1);
                    HTuple distance2;
                    HOperatorSet.DistancePl((TmpVtE.outRow + TmpVtE.outRow2) / 2, (TmpVtE.outColumn + TmpVtE.outColumn2) / 2, TmpVtE1.outRow, TmpVtE1.outColumn,
                        TmpVtE1.outRow2, TmpVtE1.outColumn2, out distance2);
                    pixChangeToMm_B = Math.Round(distance1.D * res, 3);
                    pixChangeToMm_E = Math.Round(distance2.D * res, 3);
                    measureDataBD = pixChangeToMm_B - pixChangeToMm_E;
                    measureDataBD = Math.Abs(measureDataBD);
                    measureDataBD = Math.Round(measureDataBD, 3);
                    m_VisionJob.hwim.DispMessage("BB1 - EE1:" + measureDataBD, 600, 2500, 20, (measureDataBD > 0.1) ? Color.Red : Color.LimeGreen, false);
                    m_VisionJob.hwim.DispMessage("BB1:" + (pixChangeToMm_B), 1466, 2870, 20, Color.LimeGreen, false);
                    m_VisionJob.hwim.DispMessage("EE1:" + (pixChangeToMm_E), 3452, 2870, 20, Color.LimeGreen, false);
                    if (measureDataBD > 0.1)
                    {
                        m_Results[1] = false;
                        m_AllResult = false;
                    }
                }
                else
                {
                    m_Results[1] = false;
                    m_AllResult = false;
                }
            }
            catch
            {
                m_Results[1] = false;
                m_AllResult = false;
            }

            try
            {
                if (TmpVtC.IsSuccess && TmpVtF.IsSuccess && TmpVtC1.IsSuccess && TmpVtF1.IsSuccess)
                {
                    HTuple distance1;
                    HOperatorSet.DistancePl((TmpVtC.outRow + TmpVtC.outRow2) / 2, (TmpVtC.outColumn + TmpVtC.outColumn2) / 2, TmpVtC1.outRow, TmpVtC1.outColumn,
                        TmpVtC1.outRow2, TmpVtC1.outColumn2, out distance1);
                    HTuple distance2;
                    HOperatorSet.DistancePl((TmpVtF.outRow + TmpVtF.outRow2) / 2, (TmpVtF.outColumn + TmpVtF.outColumn2) / 2, TmpVtF1.outRow, TmpVtF1.outColumn,
                        TmpVtF1.outRow2, TmpVtF1.outColumn2, out distance2);
                    pixChangeToMm_C = Math.Round(distance1.D * res, 3);
                    pixChangeToMm_F = Math.Round(distance2.D * res, 3);
                    // Though named EF, this holds the C/F difference and is written under the
                    // CC1-FF1 column.
                    measureDataEF = pixChangeToMm_C - pixChangeToMm_F;
                    measureDataEF = Math.Abs(measureDataEF);
                    measureDataEF = Math.Round(measureDataEF, 3);
                    m_VisionJob.hwim.DispMessage("CC1 - FF1:" + measureDataEF, 700, 2500, 20, (measureDataEF > 0.1) ? Color.Red : Color.LimeGreen, false);
                    m_VisionJob.hwim.DispMessage("CC1:" + (pixChangeToMm_C), 1466, 4162, 20, Color.LimeGreen, false);
                    m_VisionJob.hwim.DispMessage("FF1:" + (pixChangeToMm_F), 3452, 4162, 20, Color.LimeGreen, false);
                    if (measureDataEF > 0.1)
                    {
                        m_Results[2] = false;
                        m_AllResult = false;
                    }
                }
                else
                {
                    m_Results[2] = false;
                    m_AllResult = false;
                }
            }
            catch
            {
                m_Results[2] = false;
                m_AllResult = false;
            }

            try
            {
                if (TmpVtG.IsSuccess && TmpVtH.IsSuccess && TmpVtG1.IsSuccess && TmpVtH1.IsSuccess)
                {
                    HTuple distance1;
                    HOperatorSet.DistancePl((TmpVtG.outRow + TmpVtG.outRow2) / 2, (TmpVtG.outColumn + TmpVtG.outColumn2) / 2, TmpVtG1.outRow, TmpVtG1.outColumn,
                        TmpVtG1.outRow2, TmpVtG1.outColumn2, out distance1);
                    HTuple distance2;
                    HOperatorSet.DistancePl((TmpVtH.outRow + TmpVtH.outRow2) / 2, (TmpVtH.outColumn + TmpVtH.outColumn2) / 2, TmpVtH1.outRow, TmpVtH1.outColumn,
                        TmpVtH1.outRow2, TmpVtH1.outColumn2, out distance2);
                    pixChangeToMm_G = Math.Round(distance1.D * res, 3);
                    pixChangeToMm_H = Math.Round(distance2.D * res, 3);
                    measureDataGH = pixChangeToMm_G - pixChangeToMm_H;
                    // A fixed offset is added to the signed difference before taking the absolute
                    // value, so this pair passes when G minus H is near -1.654. Example: G = 1.0,
                    // H = 2.6 gives -1.6 + 1.654 = 0.054, which passes.
                    measureDataGH += 1.654;
                    measureDataGH = Math.Abs(measureDataGH);
                    measureDataGH = Math.Round(measureDataGH, 3);
                    m_VisionJob.hwim.DispMessage("GG1 - HH1:" + measureDataGH, 800, 2500, 20, (measureDataGH > 0.1) ? Color.Red : Color.LimeGreen, false);
                    // These two labels use different screen positions from the other pairs.
                    m_VisionJob.hwim.DispMessage("GG1:" + (pixChangeToMm_G), 2453, 1030, 20, Color.LimeGreen, false);
                    m_VisionJob.hwim.DispMessage("HH1:" + (pixChangeToMm_H), 2453, 4020, 20, Color.LimeGreen, false);
                    if (measureDataGH > 0.1)
                    {
                        m_Results[3] = false;
                        m_AllResult = false;
                    }
                }
                else
                {
                    m_Results[3] = false;
                    m_AllResult = false;
                }
            }
            catch
            {
                m_Results[3] = false;
                m_AllResult = false;
            }

            // Statistics and alarms are updated only when the 安全光栅 input reads false; otherwise
            // the product is not counted.
            if (!IOBoardHandle.Instance.InPut[In.安全光栅])
            {
                // Totals grow for every counted product, pass or fail, and serve as the
                // denominator of the defect rate below.
                ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单节总数 += 1;
                ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数 += 1;
                // The "Total" entry counts products with any NG pair, once per product.
                BadStatisticsData bMS = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, "Total");
                if (!m_AllResult)
                {
                    bMS.单班NG数 += 1;
                    bMS.单节NG数 += 1;
                }
                // m_Results[i] is matched to BadStatistic[i] by position, so that list needs at
                // least four entries in the same pair order.
                for (int i = 0; i < m_Results.Length; i++)
                {
                    BadStatisticsData bsd = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别);
                    if (!m_Results[i])
                    {
                        bsd.单班NG数 += 1;
                        bsd.单节NG数 += 1;
                        // Defect rate for the shift is this category's NG count divided by the
                        // shift total, rounded to 4 places.
                        bsd.单班不良率 = Math.Round(bsd.单班NG数 / ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数, 4);
                        // The check is strictly greater than the per-session limit, so once
                        // exceeded it logs on every further NG of this category.
                        if (bsd.单节NG数 > bsd.每节课水位)
                        {
                            LogHelper.WriteAlarmLog(ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别 + "单节水位超出");
                            if (ConfigManager.Instance.ConfigSave.SaveModel.AlarmActive)
                            {
                                // The alarm output is only switched on here; nothing in this
                                // method switches it off.
                                IOBoardHandle.Instance.SetOutPut(Out.PLC报警, true);
                            }

                        }
                    }
                }
            }
            //保存图片
            try
            {
                string FilePath = GetSavePath.GetImageFile();
                // With an empty path no directory is created and the path is still passed on to
                // build the file name.
                if (FilePath != "")
                {
                    if (!Directory.Exists(FilePath))
                    {
                        Directory.CreateDirectory(FilePath);
                    }
                }
                string FileName = GetSavePath.GetImagePath(FilePath, m_AllResult);
                // The dump captures the window including the messages drawn above, so the saved
                // image shows the measured values and colours.
                HOperatorSet.DumpWindow(m_VisionJob.hwim.HalconID, "jpg", FileName + "2");
            }
            catch (Exception)
            {
            }
            //保存数据
            try
            {
                // The 19 headers line up by index with data_Cell below; reordering one requires
                // reordering the other.
                string[] data_Head = new string[] { "OK/NG", "FIXTURENO", "CAVENO", "CODE", "Direction", "COILNO", "TIME", "AA1-DD1(0-0.1)", "BB1-EE1(0-0.1)", "CC1-FF1(0-0.1)", "GG1-HH1(0-0.1)", "AA11", "BB11", "CC11", "DD11", "EE11", "FF11", "GG11", "HH11" };
                string[] data_Cell = new string[19];
                data_Cell[0] = m_AllResult ? "OK" : "NG";
                data_Cell[1] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "工装号").Value;
                data_Cell[2] = CurrentInfo.Trigger.ToString();
                data_Cell[3] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "序列号" + CurrentInfo.Trigger.ToString()).Value;
                // The direction column is always written as "N".
                data_Cell[4] = "N";
                data_Cell[5] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "绕线机号").Value;
                data_Cell[6] = DateTime.Now.ToString();
                // Pairs whose tools failed are written as 0 here, the same as a perfect
                // measurement.
                data_Cell[7] = measureDataAC.ToString();
                data_Cell[8] = measureDataBD.ToString();
                data_Cell[9] = measureDataEF.ToString();
                data_Cell[10] = measureDataGH.ToString();
                data_Cell[11] = pixChangeToMm_A.ToString();
                data_Cell[12] = pixChangeToMm_B.ToString();
                data_Cell[13] = pixChangeToMm_C.ToString();
                data_Cell[14] = pixChangeToMm_D.ToString();
                data_Cell[15] = pixChangeToMm_E.ToString();
                data_Cell[16] = pixChangeToMm_F.ToString();
                data_Cell[17] = pixChangeToMm_G.ToString();
                data_Cell[18] = pixChangeToMm_H.ToString();
                SaveHandle.Instance.WriteCsv(data_Cell, data_Head);
            }
            catch (Exception ex)
            {
                // A CSV failure is logged but does not change the returned result.
                LogHelper.WriteErrorLog(ex);
            }
            try
            {
                // The shared m_Results array is passed to subscribers, and any exception they
                // throw is swallowed.
                DelShowMeasureData?.Invoke(measureDataAC.ToString(), measureDataBD.ToString(), measureDataEF.ToString(), measureDataGH.ToString(), m_Results);
            }
            catch { }
            // The result depends only on the four pair verdicts; statistics, saving and display
            // never affect it.
            return m_AllResult ? (int)ErrorCode.Success : (int)ErrorCode.NG;
        }
    }
}
