/*
 * Measures a single speaker part from two vision jobs, then scores, logs and reports the results.
 * Woofer音圈同心度测试 runs the first job and saves its window. It then toggles and polls digital channel
 * 6, and runs the second job. It turns point-to-line pixel distances into six checks: four
 * differences between opposing features and two summed or subtracted distances. Each failed check
 * clears its slot in a six-entry flag array. Those flags drive the overlay colours, a CSV row,
 * per-defect counters and the DelShowMeasureData callback. DistanceLL is a separate helper that
 * returns one axis of the distance between two contour centres after an affine transform.
 */
using HalconDotNet;
using System;
using System.Drawing;

namespace AutoMachineBLL
{
    /// <summary>
    /// Has a private constructor, so every caller shares the one object exposed through Instance,
    /// including the DelShowMeasureData handler stored on it.
    /// </summary>
    public class Woofer音圈同心度
    {
        private Woofer音圈同心度()
        {

        }

        /// <summary>
        /// Built once in a static initializer; Woofer音圈同心度测试 keeps its state in locals, so only
        /// DelShowMeasureData is shared between calls.
        /// </summary>
        public static Woofer音圈同心度 Instance { get; } = new Woofer音圈同心度();

        /// <summary>
        /// The six doubles arrive in the same order as the checks: four rounded differences, then
        /// the two distances rounded to three decimals. m_res carries the six pass flags in that
        /// same order.
        /// </summary>
        public delegate void DelWoofer音圈同心度Show(double AD, double BE, double CF, double HK, double BE2, double HK2, bool[] m_res);
        /// <summary>
        /// Invoked once at the end of every measurement that gets past the presence check. It must
        /// be assigned before the test runs, because the call does not check it for null.
        /// </summary>
        public DelWoofer音圈同心度Show DelShowMeasureData;


        /// <summary>
        /// Returns ErrorCode.未收到产品 if the 有无 tool of the first job fails. Otherwise it returns
        /// Success when all six checks pass and NG when any fails. Each check sits in its own try
        /// block, so an exception marks only that check as NG and the rest still run.
        /// </summary>
        public int Woofer音圈同心度测试()
        {
            // Output 6 is held low while the first job runs. It is raised only after that job's
            // image has been dumped, which lets the wait loop below see the matching input come
            // on.
            IOBoardHandle.Instance.SetOutPut(6, false);
            string imagePath = GetSavePath.GetImageFile();

            // An empty path skips directory creation; the image dumps further down still run with
            // whatever path GetImagePath builds from it.
            if (imagePath != "")
            {
                if (!System.IO.Directory.Exists(imagePath))
                {
                    System.IO.Directory.CreateDirectory(imagePath);
                }
            }
            // Every pixel distance from DistancePl is multiplied by this factor before its offset
            // is added. After the next line's correction the factor is 0.00366 × 0.996 =
            // 0.00364536.
            double temPixE18 = 0.00366;
            temPixE18 *= 0.996;
            double AD同心度 = 0, BE同心度 = 0, CF同心度 = 0, BE距离 = 0, HK距离 = 0, HK同心度 = 0;
            double AD差值 = 0, BE差值 = 0, CF差值 = 0, HK差值 = 0;
            bool result = true;
            // One flag per check, in the order AD, BE, CF, HK, BE distance, HK distance. Index i
            // here must line up with BadStatistic[i] in the statistics loop and with m_res in the
            // callback.
            bool[] m_mark = { true, true, true, true, true, true };
            // The eight feature results start as empty tuples. If a block fails before assigning
            // one, the later .D reads throw, and those are caught by their surrounding try blocks.
            HTuple m_cA = new HTuple();
            HTuple m_cB = new HTuple();
            HTuple m_cC = new HTuple();
            HTuple m_cD = new HTuple();
            HTuple m_cE = new HTuple();
            HTuple m_cF = new HTuple();
            HTuple m_cH = new HTuple();
            HTuple m_cK = new HTuple();
            // Offsets 0–7 are added to the scaled A, B, C, D, E, F, H, K distances, 8 to the BE
            // distance and 9 to the HK distance. On any other MachineID all ten stay zero.
            double[] Offset = new double[10];
            if (AutoMachineDAL.ConfigManager.Instance.ConfigMachineID.MachineID == "自动线Woofer音圈同心度")
            {
                Offset = new double[10] { 0.035, 0.015, -0.005, -0.015, -0.01, 0, 0.02, 0, -0.04, -0.05 };
            }
            
            // Starts at -1 because each check block increments it first. The catch in that block
            // then writes to the same slot the block was testing.
            int markIndex = -1;
            var jobCheck = AutoMachineDAL.ConfigVision.GetVisionJobByName("woofer音圈同心度");
            bool jobresu = VisionHandle.Instance.JobExe(jobCheck);
            try
            {
                // The first image's name is derived from the first job's own success flag, not
                // from the measurement result, and gets the suffix "1".
                string m_file = GetSavePath.GetImagePath(imagePath, jobresu);
                HOperatorSet.DumpWindow(jobCheck.hwim.HalconID, "jpg", m_file + "1");
            }
            catch
            {
            }
            // Raising output 6 before the polling loop is the handshake; the loop waits for input
            // 6 to answer.
            IOBoardHandle.Instance.SetOutPut(6, true);
            // Waits at most 100 × 10 ms, about one second, for input 6. On timeout the loop simply
            // ends and the second job runs anyway.
            for (int i = 0; i < 100; i++)
            {
                if (!IOBoardHandle.Instance.ReadInPut(6))
                {
                    System.Threading.Thread.Sleep(10);
                }
                else
                {
                    break;
                }
            }
            var jobCheck2 = AutoMachineDAL.ConfigVision.GetVisionJobByName("woofer音圈同心度2");
            VisionHandle.Instance.JobExe(jobCheck2);


            // Presence is read from the first job only after both jobs have executed. An early
            // return here skips the second image dump, the CSV row, the statistics and the
            // callback.
            var youwu = AutoMachineDAL.ConfigVision.GetVisionToolByName(jobCheck, "有无");
            if (!youwu.IsSuccess)
            {
                return (int)AutoMachineModel.ErrorCode.未收到产品;
            }

            // The four reference lines and the centre point come from the first job, while the A–K
            // feature tools come from the second. Both jobs' coordinates are therefore used
            // together in the same distance calls.
            var visionToolUp = AutoMachineDAL.ConfigVision.GetVisionToolByName(jobCheck, "上基准边");
            var visionToolDown = AutoMachineDAL.ConfigVision.GetVisionToolByName(jobCheck, "下基准边");
            var visionToolLeft = AutoMachineDAL.ConfigVision.GetVisionToolByName(jobCheck, "左基准边");
            var visionToolRight = AutoMachineDAL.ConfigVision.GetVisionToolByName(jobCheck, "右基准边");
            var visionToolCenter = AutoMachineDAL.ConfigVision.GetVisionToolByName(jobCheck, "中心点");
            var visionToolA = AutoMachineDAL.ConfigVision.GetVisionToolByName(jobCheck2, "A");
            var visionToolB = AutoMachineDAL.ConfigVision.GetVisionToolByName(jobCheck2, "B");
            var visionToolC = AutoMachineDAL.ConfigVision.GetVisionToolByName(jobCheck2, "C");
            var visionToolD = AutoMachineDAL.ConfigVision.GetVisionToolByName(jobCheck2, "D");
            var visionToolE = AutoMachineDAL.ConfigVision.GetVisionToolByName(jobCheck2, "E");
            var visionToolF = AutoMachineDAL.ConfigVision.GetVisionToolByName(jobCheck2, "F");
            var visionToolH = AutoMachineDAL.ConfigVision.GetVisionToolByName(jobCheck2, "H");
            var visionToolK = AutoMachineDAL.ConfigVision.GetVisionToolByName(jobCheck2, "K");

            try
            {
                markIndex = markIndex + 1;
                // A, B, C and D are measured to the upper line, D, E and F to the lower line, H to
                // the left line and K to the right line. A missing tool marks the check NG without
                // throwing.
                if (visionToolA.IsSuccess && visionToolD.IsSuccess && visionToolUp.IsSuccess && visionToolDown.IsSuccess)
                {
                    // The first two arguments are the midpoint of tool A's segment. DistancePl
                    // gives its perpendicular pixel distance to the line through the two end
                    // points of the upper reference.
                    HOperatorSet.DistancePl(0.5 * visionToolA.outRow + 0.5 * visionToolA.outRow2, 0.5 * visionToolA.outColumn + 0.5 * visionToolA.outColumn2, 
                        visionToolUp.outRow, visionToolUp.outColumn, visionToolUp.outRow2, visionToolUp.outColumn2, out m_cA);
                    HOperatorSet.DistancePl(0.5 * visionToolD.outRow + 0.5 * visionToolD.outRow2, 0.5 * visionToolD.outColumn + 0.5 * visionToolD.outColumn2, 
                        visionToolDown.outRow, visionToolDown.outColumn, visionToolDown.outRow2, visionToolDown.outColumn2, out m_cD);

                    // Converts each distance to scaled units plus its own offset. For example, a
                    // 1000 px A distance becomes 3.64536 + 0.035 = 3.68036, and a 990 px D
                    // distance becomes 3.6089064 − 0.015 = 3.5939064.
                    m_cA = m_cA * temPixE18 + Offset[0];
                    m_cD = m_cD * temPixE18 + Offset[3];
                    // The signed difference goes to the CSV as AD差值; the check itself uses the
                    // absolute value rounded to three decimals. With the example above the
                    // difference is 0.0864536, which rounds to 0.086 and passes the 0.1 limit.
                    AD差值 = AD同心度 = m_cA - m_cD;
                    AD同心度 = Math.Abs(AD同心度);
                    AD同心度 = Math.Round(AD同心度, 3);
                    if (AD同心度 > 0.1)
                    {
                        m_mark[markIndex] = false;
                        result = false;
                    }
                    // The label colour is taken from the flag just set, so a failed check shows
                    // red. The fixed row and column only separate the four labels horizontally.
                    jobCheck2.hwim.DispMessage("AD同心度:" + AD同心度, 300, 2500, 20, m_mark[markIndex] ? Color.LimeGreen : Color.Red, false);
                }
                else
                {
                    m_mark[markIndex] = false;
                    result = false;
                }
            }
            catch (Exception ex)
            {
                m_mark[markIndex] = false;
                result = false;
            }
            try
            {
                markIndex = markIndex + 1;
                // Repeats the AD pattern for B and E, using offsets 1 and 4.
                if (visionToolB.IsSuccess && visionToolE.IsSuccess && visionToolUp.IsSuccess && visionToolDown.IsSuccess)
                {
                    HOperatorSet.DistancePl(0.5 * visionToolB.outRow + 0.5 * visionToolB.outRow2, 0.5 * visionToolB.outColumn + 0.5 * visionToolB.outColumn2, 
                        visionToolUp.outRow, visionToolUp.outColumn, visionToolUp.outRow2, visionToolUp.outColumn2, out m_cB);
                    HOperatorSet.DistancePl(0.5 * visionToolE.outRow + 0.5 * visionToolE.outRow2, 0.5 * visionToolE.outColumn + 0.5 * visionToolE.outColumn2, 
                        visionToolDown.outRow, visionToolDown.outColumn, visionToolDown.outRow2, visionToolDown.outColumn2, out m_cE);
                    m_cB = m_cB * temPixE18 + Offset[1];
                    m_cE = m_cE * temPixE18 + Offset[4];
                    BE差值 = BE同心度 = m_cB - m_cE;
                    BE同心度 = Math.Abs(BE同心度);
                    BE同心度 = Math.Round(BE同心度, 3);
                    if (BE同心度 > 0.1)
                    {
                        m_mark[markIndex] = false;
                        result = false;
                    }
                    jobCheck2.hwim.DispMessage("BE同心度:" + BE同心度, 500, 2500, 20, m_mark[markIndex] ? Color.LimeGreen : Color.Red, false);
                }
                else
                {
                    m_mark[markIndex] = false;
                    result = false;
                }
            }
            catch (Exception ex)
            {
                m_mark[markIndex] = false;
                result = false;
            }
            try
            {
                markIndex = markIndex + 1;
                // Repeats the pattern for C and F, using offsets 2 and 5.
                if (visionToolC.IsSuccess && visionToolF.IsSuccess && visionToolUp.IsSuccess && visionToolDown.IsSuccess)
                {
                    HOperatorSet.DistancePl(0.5 * visionToolC.outRow + 0.5 * visionToolC.outRow2, 0.5 * visionToolC.outColumn + 0.5 * visionToolC.outColumn2,
                        visionToolUp.outRow, visionToolUp.outColumn, visionToolUp.outRow2, visionToolUp.outColumn2, out m_cC);
                    HOperatorSet.DistancePl(0.5 * visionToolF.outRow + 0.5 * visionToolF.outRow2, 0.5 * visionToolF.outColumn + 0.5 * visionToolF.outColumn2,
                        visionToolDown.outRow, visionToolDown.outColumn, visionToolDown.outRow2, visionToolDown.outColumn2, out m_cF);
                    m_cC = m_cC * temPixE18 + Offset[2];
                    m_cF = m_cF * temPixE18 + Offset[5];

                    CF差值 = CF同心度 = m_cC - m_cF;
                    CF同心度 = Math.Abs(CF同心度);
                    CF同心度 = Math.Round(CF同心度, 3);
                    if (CF同心度 > 0.1)
                    {
                        m_mark[markIndex] = false;
                        result = false;
                    }
                    jobCheck2.hwim.DispMessage("CF同心度:" + CF同心度, 700, 2500, 20, m_mark[markIndex] ? Color.LimeGreen : Color.Red, false);
                }
                else
                {
                    m_mark[markIndex] = false;
                    result = false;
                }
               
            }
            catch (Exception ex)
            {
                m_mark[markIndex] = false;
                result = false;
            }
            try
            {
                markIndex = markIndex + 1;
                // The HK check measures against the left and right reference lines instead of the
                // upper and lower ones, using offsets 6 and 7.
                if (visionToolH.IsSuccess && visionToolK.IsSuccess&& visionToolLeft.IsSuccess && visionToolRight.IsSuccess)
                {
                    HOperatorSet.DistancePl(0.5 * visionToolH.outRow + 0.5 * visionToolH.outRow2, 0.5 * visionToolH.outColumn + 0.5 * visionToolH.outColumn2, 
                        visionToolLeft.outRow, visionToolLeft.outColumn, visionToolLeft.outRow2, visionToolLeft.outColumn2, out m_cH);
                    HOperatorSet.DistancePl(0.5 * visionToolK.outRow + 0.5 * visionToolK.outRow2, 0.5 * visionToolK.outColumn + 0.5 * visionToolK.outColumn2, 
                        visionToolRight.outRow, visionToolRight.outColumn, visionToolRight.outRow2, visionToolRight.outColumn2, out m_cK);
                    m_cH = m_cH * temPixE18 + Offset[6];
                    m_cK = m_cK * temPixE18 + Offset[7];
                    HK差值 = HK同心度 = m_cH - m_cK;
                    HK同心度 = Math.Abs(HK同心度);
                    HK同心度 = Math.Round(HK同心度, 3);
                    if (HK同心度 > 0.1)
                    {
                        m_mark[markIndex] = false;
                        result = false;
                    }
                    jobCheck2.hwim.DispMessage("HK同心度:" + HK同心度, 900, 2500, 20, m_mark[markIndex] ? Color.LimeGreen : Color.Red, false);
                }
                else
                {
                    m_mark[markIndex] = false;
                    result = false;
                }
            }
            catch (Exception ex)
            {
                m_mark[markIndex] = false;
                result = false;
            }
            try
            {
                markIndex = markIndex + 1;
                // Measures E against the upper line rather than the lower one used in the BE
                // concentricity check.
                if (visionToolE.IsSuccess&&visionToolUp.IsSuccess)
                {
                    HTuple E_Up;
                    HOperatorSet.DistancePl(0.5 * visionToolE.outRow + 0.5 * visionToolE.outRow2, 0.5 * visionToolE.outColumn + 0.5 * visionToolE.outColumn2,
                        visionToolUp.outRow, visionToolUp.outColumn, visionToolUp.outRow2, visionToolUp.outColumn2, out E_Up);
                    // Adds the scaled E-to-upper distance to m_cB, which already includes
                    // Offset[1], then adds Offset[8]. If the BE block above failed before setting
                    // m_cB, the empty tuple makes this line throw, and the check is marked NG. For
                    // example, 2200 px gives 8.019792, plus m_cB 2.5 gives 10.519792, which is
                    // inside 10.45–10.55.
                    HTuple BE_Up = E_Up * temPixE18 + m_cB;
                    BE距离 = BE_Up.D + Offset[8];
                    if (BE距离 > 10.55 || BE距离 < 10.45)
                    {
                        m_mark[markIndex] = false;
                        result = false;
                    }
                    jobCheck2.hwim.DispMessage("BE距离:" + Math.Round(BE距离, 3), 500, 5500, 20, m_mark[markIndex] ? Color.LimeGreen : Color.Red, false);
                }
                else
                {
                    m_mark[markIndex] = false;
                    result = false;
                }
                
            }
            catch(Exception ex)
            {
                m_mark[markIndex] = false;
                result = false;
            }
            try
            {
                markIndex = markIndex + 1;
                // Measures K against the left line, opposite the right line used in the HK
                // concentricity check.
                if (visionToolK.IsSuccess && visionToolLeft.IsSuccess)
                {
                    HTuple K_Left;
                    HOperatorSet.DistancePl(0.5 * visionToolK.outRow + 0.5 * visionToolK.outRow2, 0.5 * visionToolK.outColumn + 0.5 * visionToolK.outColumn2,
                        visionToolLeft.outRow, visionToolLeft.outColumn, visionToolLeft.outRow2, visionToolLeft.outColumn2, out K_Left);
                    // Subtracts m_cH, the scaled H-to-left distance including Offset[6], from the
                    // scaled K-to-left distance, then adds Offset[9]. The result must lie between
                    // 25.243 and 25.343.
                    HTuple HK_Left = K_Left * temPixE18 - m_cH;
                    HK距离 = HK_Left.D + Offset[9];
                    if (HK距离 > 25.343 || HK距离 < 25.243)
                    {
                        m_mark[markIndex] = false;
                        result = false;
                    }
                    jobCheck2.hwim.DispMessage("HK距离:" + Math.Round(HK距离, 3), 900, 5500, 20, m_mark[markIndex] ? Color.LimeGreen : Color.Red, false);
                }
                else
                {
                    m_mark[markIndex] = false;
                    result = false;
                }
            }
            catch (Exception ex)
            {
                m_mark[markIndex] = false;
                result = false;
            }
            try
            {
                // All of these labels and overlays share one try block. The first unreadable
                // tuple, for example one from a failed check, stops every overlay after it without
                // affecting the result.
                jobCheck2.hwim.DispMessage("A:" + Math.Round(m_cA.D, 3), visionToolA.outCenterRow, visionToolA.outCenterColumn, 20, Color.LimeGreen, false);
                jobCheck2.hwim.DispMessage("B:" + Math.Round(m_cB.D, 3), visionToolB.outCenterRow, visionToolB.outCenterColumn, 20, Color.LimeGreen, false);
                jobCheck2.hwim.DispMessage("C:" + Math.Round(m_cC.D, 3), visionToolC.outCenterRow, visionToolC.outCenterColumn, 20, Color.LimeGreen, false);
                jobCheck2.hwim.DispMessage("D:" + Math.Round(m_cD.D, 3), visionToolD.outCenterRow, visionToolD.outCenterColumn, 20, Color.LimeGreen, false);
                jobCheck2.hwim.DispMessage("E:" + Math.Round(m_cE.D, 3), visionToolE.outCenterRow, visionToolE.outCenterColumn, 20, Color.LimeGreen, false);
                jobCheck2.hwim.DispMessage("F:" + Math.Round(m_cF.D, 3), visionToolF.outCenterRow, visionToolF.outCenterColumn, 20, Color.LimeGreen, false);
                jobCheck2.hwim.DispMessage("H:" + Math.Round(m_cH.D, 3), visionToolH.outCenterRow, visionToolH.outCenterColumn, 20, Color.LimeGreen, false);
                jobCheck2.hwim.DispMessage("K:" + Math.Round(m_cK.D, 3), visionToolK.outCenterRow, visionToolK.outCenterColumn, 20, Color.LimeGreen, false);
                jobCheck2.hwim.DispObj(visionToolUp.outLine, Color.Green);
                jobCheck2.hwim.DispObj(visionToolDown.outLine, Color.Green);
                jobCheck2.hwim.DispObj(visionToolLeft.outLine, Color.Green);
                jobCheck2.hwim.DispObj(visionToolRight.outLine, Color.Green);
                HObject ho_Line;
                // Draws a cross of size 800 at the centre tool's point with angle 0. The contour
                // is disposed right after drawing so the object is not left allocated.
                HOperatorSet.GenCrossContourXld(out ho_Line, visionToolCenter.outRow, visionToolCenter.outColumn, 800, 0);
                jobCheck2.hwim.DispObj(ho_Line, Color.Lime);
                ho_Line.Dispose();
            }
            catch(Exception ex)
            {
            }
            
            #region 保存图像
            // The second image's name uses the combined result, and its suffix "2" keeps it apart
            // from the first dump.
            string m_file2 = GetSavePath.GetImagePath(imagePath, result);
            HOperatorSet.DumpWindow(jobCheck2.hwim.HalconID, "jpg", m_file2 + "2");
            #endregion

            #region  保存数据
           
            // The header and the value row must keep the same length and order, because the row
            // array is sized from the header and filled by index.
            string[] strCsvHeadOnline = new string[] { "OK/NG", "Fixtureno", "Caveno","Code", "Direction","Coilno","Time", "A-D(0-0.1)", "B-E(0-0.1)", "C-F(0-0.1)", "H-K(0-0.1)", "BE(10.45-10.55)", "HK(25.243-25.343)", "AtoUP", "BtoUP", "CtoUP", "DtoDown", "EtoDown", "FtoDown", "HtoLeft", "KtoRight","__A-D","__B-E","__C-F","__H-K"};
            string[] strCsvConOnline = new string[strCsvHeadOnline.Length];
            strCsvConOnline[0] = result ? "OK" : "NG";
            strCsvConOnline[1] = RFIDDataHandle.GetRfidByName(AutoMachineDAL.ConfigManager.Instance.ConfigRfid, "工装号").Value;
            strCsvConOnline[2] = AutoMachineModel.CurrentInfo.Trigger.ToString();
            // The serial-number key is built by appending the trigger number, so each trigger
            // position reads its own RFID entry.
            strCsvConOnline[3] = RFIDDataHandle.GetRfidByName(AutoMachineDAL.ConfigManager.Instance.ConfigRfid, "序列号"+ AutoMachineModel.CurrentInfo.Trigger.ToString()).Value;
            strCsvConOnline[4] = "N";
            strCsvConOnline[5] = RFIDDataHandle.GetRfidByName(AutoMachineDAL.ConfigManager.Instance.ConfigRfid, "绕线机号").Value;
            strCsvConOnline[6] = DateTime.Now.ToString("HH:mm:ss");
            strCsvConOnline[7] = AD同心度.ToString();
            strCsvConOnline[8] = BE同心度.ToString();
            strCsvConOnline[9] = CF同心度.ToString();
            strCsvConOnline[10] = HK同心度.ToString();
            strCsvConOnline[11] = BE距离.ToString();
            strCsvConOnline[12] = HK距离.ToString();
            strCsvConOnline[13] = m_cA.ToString();
            strCsvConOnline[14] = m_cB.ToString();
            strCsvConOnline[15] = m_cC.ToString();
            strCsvConOnline[16] = m_cD.ToString();
            strCsvConOnline[17] = m_cE.ToString();
            strCsvConOnline[18] = m_cF.ToString();
            strCsvConOnline[19] = m_cH.ToString();
            strCsvConOnline[20] = m_cK.ToString();
            strCsvConOnline[21] = AD差值.ToString();
            strCsvConOnline[22] = BE差值.ToString();
            strCsvConOnline[23] = CF差值.ToString();
            strCsvConOnline[24] = HK差值.ToString();
            // The row is written whatever the outcome, as long as the presence check passed.
            SaveHandle.Instance.WriteCsv(strCsvConOnline, strCsvHeadOnline);
            try
            {
                    // Counters are updated only while this input is off; otherwise the measurement
                    // still saves and reports but is not counted.
                    if (!IOBoardHandle.Instance.InPut[AutoMachineModel.In.安全光栅])
                    {
                         // The two totals grow for every counted part, pass or fail, and serve as
                         // the denominator for the per-defect rates below.
                         AutoMachineDAL.ConfigManager.Instance.ConfigSave.BadStatistics[AutoMachineModel.CurrentInfo.Trigger].单节总数 += 1;
                         AutoMachineDAL.ConfigManager.Instance.ConfigSave.BadStatistics[AutoMachineModel.CurrentInfo.Trigger].单班总数 += 1;
                        AutoMachineModel.BadStatisticsData Conbadtotal;
                        Conbadtotal = AutoMachineDAL.ConfigSave.GetBadStatisticsDataByName(AutoMachineModel.CurrentInfo.Trigger, "Total");
                        // Walks all six flags and looks up the defect entry whose name sits at the
                        // same index in BadStatistic. An exception here, such as a shorter list,
                        // is logged by the catch below, and the callback still runs.
                        for (int i = 0; i < m_mark.Length; i++)
                        {
                            AutoMachineModel.BadStatisticsData Conbad;
                            Conbad = AutoMachineDAL.ConfigSave.GetBadStatisticsDataByName(AutoMachineModel.CurrentInfo.Trigger, AutoMachineDAL.ConfigManager.Instance.ConfigSave.BadStatistics[AutoMachineModel.CurrentInfo.Trigger].BadStatistic[i].缺点别);
                            if (m_mark[i] == false)
                            {
                                Conbad.单班NG数 += 1;
                                Conbad.单节NG数 += 1;
                                // The shift defect rate is this defect's shift NG count divided by
                                // the shift total, rounded to four decimals. For example, 3 NG out
                                // of 200 parts gives 0.015.
                                Conbad.单班不良率 = Math.Round(Conbad.单班NG数 / AutoMachineDAL.ConfigManager.Instance.ConfigSave.BadStatistics[AutoMachineModel.CurrentInfo.Trigger].单班总数, 4);

                                // Once the section NG count for a defect goes above its limit,
                                // every further NG for it writes another alarm log entry. The PLC
                                // alarm output is raised only when alarms are enabled in the save
                                // model.
                                if (Conbad.单节NG数 > Conbad.每节课水位)
                                    {
                                    AutoMachineDAL.LogHelper.WriteAlarmLog(AutoMachineDAL.ConfigManager.Instance.ConfigSave.BadStatistics[AutoMachineModel.CurrentInfo.Trigger].BadStatistic[i].缺点别 + "单节水位超出");
                                    if (AutoMachineDAL.ConfigManager.Instance.ConfigSave.SaveModel.AlarmActive)
                                        {
                                            IOBoardHandle.Instance.SetOutPut(AutoMachineModel.Out.PLC报警, true);
                                        }
                                    }
                                }


                        }
                        // Only the NG counts of the Total entry change here; its rate is not
                        // recomputed.
                        if (result == false)
                        {
                            Conbadtotal.单班NG数 += 1;
                            Conbadtotal.单节NG数 += 1;
                        }
                    }
                }
            catch (Exception ex) { AutoMachineDAL.LogHelper.WriteErrorLog(ex); }
            // Reports the four rounded concentricity values, the two distances rounded to three
            // decimals and the six flags, the same values shown on the overlay.
            DelShowMeasureData(AD同心度, BE同心度, CF同心度, HK同心度,Math.Round(BE距离,3),Math.Round(HK距离,3), m_mark);


            #endregion

            return result ? (int)AutoMachineModel.ErrorCode.Success : (int)AutoMachineModel.ErrorCode.NG;
        }

        /// <summary>
        /// Finds the centres of both contours from their points, moves them through mat2d and
        /// returns the absolute difference of one coordinate. With xy true it returns the first
        /// output coordinate, otherwise the second.
        /// </summary>
        public HTuple DistanceLL(HObject line1, HObject line2, HTuple mat2d, bool xy)
        {
            HTuple area, row, column;
            HTuple area1, row1, column1;
            // AreaCenterPointsXld treats each contour as a point set, so its centre is the mean of
            // the contour points.
            HOperatorSet.AreaCenterPointsXld(line1, out area1, out row1, out column1);
            HOperatorSet.AreaCenterPointsXld(line2, out area, out row, out column);
            HTuple qx1, qy1, qx, qy;
            // Row and column are passed as the input pair, so qx holds the transformed first
            // coordinate and qy the second.
            HOperatorSet.AffineTransPoint2d(mat2d, row1, column1, out qx1, out qy1);
            HOperatorSet.AffineTransPoint2d(mat2d, row, column, out qx, out qy);
            HTuple m_distX, m_distY;
            // For example, transformed centres (10, 4) and (7, 9) give 3 for xy true and 5 for xy
            // false.
            HOperatorSet.TupleAbs(qx1 - qx, out m_distX);
            HOperatorSet.TupleAbs(qy1 - qy, out m_distY);
            return xy ? m_distX : m_distY;
        }



    }


}
