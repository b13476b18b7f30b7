/*
 * Runs the vision job for one product, converts the edge positions found by its tools into
 * calibrated lengths, and judges ten symmetry checks against fixed limits. Woofer磁路同心度测试 on the
 * single instance creates the image folder, executes the job and dumps the window to a jpg. It
 * stops early with the re-fetch code when the presence tool fails. Otherwise it runs eight checks,
 * each pairing a tool with its "1" partner and comparing their distances to opposite base edges,
 * then two more that compare B and E results across pairs. Values and flags are drawn on the job
 * window, passed to DelShowMeasureData, and folded into one pass or fail code.
 */
using AutoMachineDAL;
using AutoMachineModel;
using HalconDotNet;
using System;
using System.Drawing;
using System.IO;

namespace AutoMachineBLL
{
    public class Woofer磁路同心度M330
    {
        /// <summary>
        /// Receives ten formatted difference strings and ten pass flags indexed by check: 0 to 7
        /// for the AA1 to HH1 pairs, 8 for BE and 9 for B1E1. Strings for checks that never
        /// produced a value arrive as null.
        /// </summary>
        public delegate void DelWoofer磁路同心度ShowMeasure(string[] m_val, bool[] m_res);
        /// <summary>
        /// Public field, so subscribers assign or combine handlers directly. It is invoked once per
        /// test near the end, and any exception thrown by a handler is swallowed there.
        /// </summary>
        public DelWoofer磁路同心度ShowMeasure DelShowMeasureData;

        /// <summary>
        /// Created eagerly when the type initializes. With the private constructor this is the only
        /// instance, so callers reach the test through Instance.
        /// </summary>
        private static Woofer磁路同心度M330 _Instance = new Woofer磁路同心度M330();
        public static Woofer磁路同心度M330 Instance
        {
            get { return _Instance; }
        }
        private Woofer磁路同心度M330()
        { }

        /// <summary>
        /// Runs one full inspection and returns a MachineSubErrorEnum value cast to int. That is
        /// the re-fetch code when the presence tool fails, the success code only when all ten
        /// checks passed, and the failure code otherwise. All working arrays are locals, so each
        /// call starts clean, and only the delegate field is shared between calls.
        /// </summary>
        public int Woofer磁路同心度测试()
        { //返回值表示检测结果  0成功 1下料 10下一主程序
            // Multiplies every pixel distance before its offset is added, so this one factor
            // converts all sixteen measurements; for example, 100 pixels become 0.534 before the
            // offset.
            double m_fAllocLen = 0.00534;
            // Starts true and is cleared by any check that fails or cannot be measured; nothing
            // sets it back to true.
            bool m_bAllRes = true;
            bool[] m_bIsPass = new bool[10];
            // Sixteen additive offsets: index k (0 to 7) goes to the first tool of pair k and
            // index k+8 to its partner, so A uses 0.027 while A1 uses entry 8, which is 0.026.
            double[] m_fValueOffset = new double[] { 0.027, 0.027, 0.026, 0.055, 0.055, 0.054, 0.052, 0.013, 0.026, 0.027,
                                                     0.026, 0.064, 0.062, 0.064, 0.075, 0.04};
            // Limits per check index. Checks 0 to 7 compare the absolute difference against the
            // maximum only, while checks 8 and 9 require it to lie between 0.57 and 1.77
            // inclusive.
            double[] m_fRangeMin = new double[] { -0.08, -0.08, -0.08, -0.06, -0.06, -0.06, -0.08, -0.06, 0.57, 0.57 };
            double[] m_fRangeMax = new double[] { 0.08, 0.08, 0.08, 0.06, 0.06, 0.06, 0.08, 0.06, 1.77, 1.77 };

            // Converted distances of A to F to the upper base edge, indexed 0 to 5; an entry stays
            // null when its block does not reach the DistancePl call.
            HTuple[] m_fBaseValue = new HTuple[6];
            // Partner distances of A1 to F1 to the lower base edge, using the same indexing as
            // m_fBaseValue.
            HTuple[] m_fRodLeftValue = new HTuple[6];
            // G and H distances to the left base edge sit at indexes 0 and 1 here, and
            // m_fMagVarValue holds the G1 and H1 distances to the right base edge.
            HTuple[] m_fRodTopBottomValue = new HTuple[2];
            HTuple[] m_fMagVarValue = new HTuple[2];

            // m_szSymmetryValue keeps absolute differences for checks 0 to 7, while m_szValue
            // keeps signed differences for all ten; only m_szValue is passed to the delegate.
            string[] m_szSymmetryValue = new string[8];
            string[] m_szValue = new string[10];
            string[] m_szImgValue = new string[2];

            string dir = GetSavePath.GetImageFile();
            try
            {
                // An empty path skips directory creation, and any exception from the check or the
                // creation is ignored so the inspection still runs.
                if (dir != "")
                {
                    if (!Directory.Exists(dir)) //没有相应的目录第一次检测
                    {
                        Directory.CreateDirectory(dir); //创建这个目录
                    }
                }
            }
            catch { }
            // The job is looked up by name and executed. Its boolean result is used only to pick
            // the image path, and the measurements are read afterwards from the job's tools.
            VisionJob job = ConfigVision.GetVisionJobByName("Woofer磁路同心度");
            bool result = VisionHandle.Instance.JobExe(job);

            #region 保存图片
            try
            {
                // Dumps whatever the job window shows at this point, before this method draws its
                // own labels. The character 1 is appended to the path, and any failure is
                // swallowed.
                string path = GetSavePath.GetImagePath(dir, result);
                //保存图片
                HOperatorSet.DumpWindow(job.hwim.HalconID, "jpg", path + '1');
            }
            catch { }

            #endregion

            #region 赋值
            VisionTool m_tool有无 = ConfigVision.GetVisionToolByName(job, "有无");
            // Without the presence tool the product is treated as absent. The method returns the
            // re-fetch code before any measurement, display or delegate call, though the image has
            // already been saved.
            if (m_tool有无.IsSuccess == false)
            {
                return (int)MachineSubErrorEnum.Product产品重新获料;
            }
            // Tools are fetched by the names configured in the job. The four base edges are the
            // reference lines: upper and lower for pairs A to F, left and right for G and H.
            VisionTool m_tool上基准边 = ConfigVision.GetVisionToolByName(job, "上基准边");
            VisionTool m_tool下基准边 = ConfigVision.GetVisionToolByName(job, "下基准边");
            VisionTool m_tool左基准边 = ConfigVision.GetVisionToolByName(job, "左基准边");
            VisionTool m_tool右基准边 = ConfigVision.GetVisionToolByName(job, "右基准边");

            VisionTool m_tool_A = ConfigVision.GetVisionToolByName(job, "A");
            VisionTool m_tool_A1 = ConfigVision.GetVisionToolByName(job, "A1");
            VisionTool m_tool_B = ConfigVision.GetVisionToolByName(job, "B");
            VisionTool m_tool_B1 = ConfigVision.GetVisionToolByName(job, "B1");
            VisionTool m_tool_C = ConfigVision.GetVisionToolByName(job, "C");
            VisionTool m_tool_C1 = ConfigVision.GetVisionToolByName(job, "C1");
            VisionTool m_tool_D = ConfigVision.GetVisionToolByName(job, "D");
            VisionTool m_tool_D1 = ConfigVision.GetVisionToolByName(job, "D1");
            VisionTool m_tool_E = ConfigVision.GetVisionToolByName(job, "E");
            VisionTool m_tool_E1 = ConfigVision.GetVisionToolByName(job, "E1");
            VisionTool m_tool_F = ConfigVision.GetVisionToolByName(job, "F");
            VisionTool m_tool_F1 = ConfigVision.GetVisionToolByName(job, "F1");
            VisionTool m_tool_G = ConfigVision.GetVisionToolByName(job, "G");
            VisionTool m_tool_G1 = ConfigVision.GetVisionToolByName(job, "G1");
            VisionTool m_tool_H = ConfigVision.GetVisionToolByName(job, "H");
            VisionTool m_tool_H1 = ConfigVision.GetVisionToolByName(job, "H1");

            #endregion

            #region 像素转换
            try
            {
                // Each pair block needs both tools and both reference edges, or the check fails
                // without a value. Each block has its own try, so an exception fails only that
                // check and the later checks still run.
                if (m_tool_A.IsSuccess && m_tool_A1.IsSuccess && m_tool上基准边.IsSuccess && m_tool下基准边.IsSuccess)
                {
                    // The midpoint of tool A's output segment, the average of its two row and
                    // column ends, is measured to the upper edge line with DistancePl; the next
                    // call measures A1's midpoint to the lower edge the same way.
                    HOperatorSet.DistancePl((m_tool_A.outRow + m_tool_A.outRow2) / 2, (m_tool_A.outColumn + m_tool_A.outColumn2) / 2, m_tool上基准边.outRow, m_tool上基准边.outColumn,
                        m_tool上基准边.outRow2, m_tool上基准边.outColumn2, out m_fBaseValue[0]);
                    HOperatorSet.DistancePl((m_tool_A1.outRow + m_tool_A1.outRow2) / 2, (m_tool_A1.outColumn + m_tool_A1.outColumn2) / 2, m_tool下基准边.outRow, m_tool下基准边.outColumn,
                        m_tool下基准边.outRow2, m_tool下基准边.outColumn2, out m_fRodLeftValue[0]);
                    // Pixel distance times m_fAllocLen plus the offset, rounded to 4 places.
                    // Example: 100 px for A gives 0.534 + 0.027 = 0.561, and 100 px for A1 gives
                    // 0.534 + 0.026 = 0.560.
                    m_fBaseValue[0] = Math.Round(m_fBaseValue[0].D * m_fAllocLen + m_fValueOffset[0], 4);
                    m_fRodLeftValue[0] = Math.Round(m_fRodLeftValue[0].D * m_fAllocLen + m_fValueOffset[8], 4);
                    m_bIsPass[0] = true;
                    // The absolute difference, rounded to 3 places, must not exceed 0.08; in the
                    // example |0.561 - 0.560| = 0.001 passes. Exactly 0.08 also passes because the
                    // test is strictly greater.
                    if (Math.Round(Math.Abs(m_fBaseValue[0].D - m_fRodLeftValue[0].D), 3) > m_fRangeMax[0])
                    {
                        m_bAllRes = false;
                        m_bIsPass[0] = false;
                    }
                    // The signed difference keeps which side is larger, while the symmetry string
                    // stores only its magnitude.
                    m_szValue[0] = Math.Round((m_fBaseValue[0].D - m_fRodLeftValue[0].D), 3).ToString();
                    m_szSymmetryValue[0] = Math.Round(Math.Abs(m_fBaseValue[0].D - m_fRodLeftValue[0].D), 3).ToString();
                    // Each check writes at fixed positions. The second argument steps by 150 per
                    // check, from 200 here to 1550 for B1E1. The third argument is 4000 for the
                    // difference and 1000 and 2500 for the two values, so a new check needs its
                    // own step.
                    job.hwim.DispMessage("AA1对称度:" + m_szValue[0], 200, 4000, 20, m_bIsPass[0] ? Color.LimeGreen : Color.Red);
                    job.hwim.DispMessage("A:" + m_fBaseValue[0], 200, 1000, 20, Color.LimeGreen);
                    job.hwim.DispMessage("A1:" + m_fRodLeftValue[0], 200, 2500, 20, Color.LimeGreen);
                }
                else
                {
                    // A missing tool or edge result fails the check and leaves its strings null.
                    m_bAllRes = false;
                    m_bIsPass[0] = false;
                }
            }
            catch { m_bAllRes = false; m_bIsPass[0] = false; }
            try
            {
                // Same computation as the A pair with index 1 and offsets 1 and 9. The B and B1
                // results are reused by the BE and B1E1 checks further down.
                if (m_tool_B.IsSuccess && m_tool_B1.IsSuccess && m_tool上基准边.IsSuccess && m_tool下基准边.IsSuccess)
                {
                    HOperatorSet.DistancePl((m_tool_B.outRow + m_tool_B.outRow2) / 2, (m_tool_B.outColumn + m_tool_B.outColumn2) / 2, m_tool上基准边.outRow, m_tool上基准边.outColumn,
                        m_tool上基准边.outRow2, m_tool上基准边.outColumn2, out m_fBaseValue[1]);
                    HOperatorSet.DistancePl((m_tool_B1.outRow + m_tool_B1.outRow2) / 2, (m_tool_B1.outColumn + m_tool_B1.outColumn2) / 2, m_tool下基准边.outRow, m_tool下基准边.outColumn,
                        m_tool下基准边.outRow2, m_tool下基准边.outColumn2, out m_fRodLeftValue[1]);
                    m_fBaseValue[1] = Math.Round(m_fBaseValue[1].D * m_fAllocLen + m_fValueOffset[1], 4);
                    m_fRodLeftValue[1] = Math.Round(m_fRodLeftValue[1].D * m_fAllocLen + m_fValueOffset[9], 4);
                    m_bIsPass[1] = true;
                    if (Math.Round(Math.Abs(m_fBaseValue[1].D - m_fRodLeftValue[1].D), 3) > m_fRangeMax[1])
                    {
                        m_bAllRes = false;
                        m_bIsPass[1] = false;
                    }
                    m_szValue[1] = Math.Round((m_fBaseValue[1].D - m_fRodLeftValue[1].D), 3).ToString();
                    m_szSymmetryValue[1] = Math.Round(Math.Abs(m_fBaseValue[1].D - m_fRodLeftValue[1].D), 3).ToString();
                    job.hwim.DispMessage("BB1对称度:" + m_szValue[1], 350, 4000, 20, m_bIsPass[1] ? Color.LimeGreen : Color.Red);
                    job.hwim.DispMessage("B:" + m_fBaseValue[1], 350, 1000, 20, Color.LimeGreen);
                    job.hwim.DispMessage("B1:" + m_fRodLeftValue[1], 350, 2500, 20, Color.LimeGreen);
                }
                else
                {
                    m_bAllRes = false;
                    m_bIsPass[1] = false;
                }
            }
            catch { m_bAllRes = false; m_bIsPass[1] = false; }
            try
            {
                // Index 2 with offsets 2 and 10. Unlike the AA1 and BB1 labels, the CC1 label
                // shows the absolute value.
                if (m_tool_C.IsSuccess && m_tool_C1.IsSuccess && m_tool上基准边.IsSuccess && m_tool下基准边.IsSuccess)
                {
                    HOperatorSet.DistancePl((m_tool_C.outRow + m_tool_C.outRow2) / 2, (m_tool_C.outColumn + m_tool_C.outColumn2) / 2, m_tool上基准边.outRow, m_tool上基准边.outColumn,
                        m_tool上基准边.outRow2, m_tool上基准边.outColumn2, out m_fBaseValue[2]);
                    HOperatorSet.DistancePl((m_tool_C1.outRow + m_tool_C1.outRow2) / 2, (m_tool_C1.outColumn + m_tool_C1.outColumn2) / 2, m_tool下基准边.outRow, m_tool下基准边.outColumn,
                        m_tool下基准边.outRow2, m_tool下基准边.outColumn2, out m_fRodLeftValue[2]);
                    m_fBaseValue[2] = Math.Round(m_fBaseValue[2].D * m_fAllocLen + m_fValueOffset[2], 4);
                    m_fRodLeftValue[2] = Math.Round(m_fRodLeftValue[2].D * m_fAllocLen + m_fValueOffset[10], 4);
                    m_bIsPass[2] = true;
                    if (Math.Round(Math.Abs(m_fBaseValue[2].D - m_fRodLeftValue[2].D), 3) > m_fRangeMax[2])
                    {
                        m_bAllRes = false;
                        m_bIsPass[2] = false;
                    }
                    m_szValue[2] = Math.Round((m_fBaseValue[2].D - m_fRodLeftValue[2].D), 3).ToString();
                    m_szSymmetryValue[2] = Math.Round(Math.Abs(m_fBaseValue[2].D - m_fRodLeftValue[2].D), 3).ToString();
                    job.hwim.DispMessage("CC1对称度:" + m_szSymmetryValue[2], 500, 4000, 20, m_bIsPass[2] ? Color.LimeGreen : Color.Red);
                    job.hwim.DispMessage("C:" + m_fBaseValue[2], 500, 1000, 20, Color.LimeGreen);
                    job.hwim.DispMessage("C1:" + m_fRodLeftValue[2], 500, 2500, 20, Color.LimeGreen);
                }
                else
                {
                    m_bAllRes = false;
                    m_bIsPass[2] = false;
                }
            }
            catch { m_bAllRes = false; m_bIsPass[2] = false; }
            try
            {
                // Index 3 with offsets 3 and 11 and a 0.06 limit; its label also shows the
                // absolute value.
                if (m_tool_D.IsSuccess && m_tool_D1.IsSuccess && m_tool上基准边.IsSuccess && m_tool下基准边.IsSuccess)
                {
                    HOperatorSet.DistancePl((m_tool_D.outRow + m_tool_D.outRow2) / 2, (m_tool_D.outColumn + m_tool_D.outColumn2) / 2, m_tool上基准边.outRow, m_tool上基准边.outColumn,
                        m_tool上基准边.outRow2, m_tool上基准边.outColumn2, out m_fBaseValue[3]);
                    HOperatorSet.DistancePl((m_tool_D1.outRow + m_tool_D1.outRow2) / 2, (m_tool_D1.outColumn + m_tool_D1.outColumn2) / 2, m_tool下基准边.outRow, m_tool下基准边.outColumn,
                        m_tool下基准边.outRow2, m_tool下基准边.outColumn2, out m_fRodLeftValue[3]);
                    m_fBaseValue[3] = Math.Round(m_fBaseValue[3].D * m_fAllocLen + m_fValueOffset[3], 4);
                    m_fRodLeftValue[3] = Math.Round(m_fRodLeftValue[3].D * m_fAllocLen + m_fValueOffset[11], 4);
                    m_bIsPass[3] = true;
                    if (Math.Round(Math.Abs(m_fBaseValue[3].D - m_fRodLeftValue[3].D), 3) > m_fRangeMax[3])
                    {
                        m_bAllRes = false;
                        m_bIsPass[3] = false;
                    }
                    m_szValue[3] = Math.Round((m_fBaseValue[3].D - m_fRodLeftValue[3].D), 3).ToString();
                    m_szSymmetryValue[3] = Math.Round(Math.Abs(m_fBaseValue[3].D - m_fRodLeftValue[3].D), 3).ToString();
                    job.hwim.DispMessage("DD1对称度:" + m_szSymmetryValue[3], 650, 4000, 20, m_bIsPass[3] ? Color.LimeGreen : Color.Red);

                    job.hwim.DispMessage("D:" + m_fBaseValue[3], 650, 1000, 20, Color.LimeGreen);
                    job.hwim.DispMessage("D1:" + m_fRodLeftValue[3], 650, 2500, 20, Color.LimeGreen);
                }
                else
                {
                    m_bAllRes = false;
                    m_bIsPass[3] = false;
                }
            }
            catch { m_bAllRes = false; m_bIsPass[3] = false; }
            try
            {
                // Index 4 with offsets 4 and 12 and a 0.06 limit. If this block leaves its values
                // unset, the BE and B1E1 checks also fail.
                if (m_tool_E.IsSuccess && m_tool_E1.IsSuccess && m_tool上基准边.IsSuccess && m_tool下基准边.IsSuccess)
                {
                    HOperatorSet.DistancePl((m_tool_E.outRow + m_tool_E.outRow2) / 2, (m_tool_E.outColumn + m_tool_E.outColumn2) / 2, m_tool上基准边.outRow, m_tool上基准边.outColumn,
                        m_tool上基准边.outRow2, m_tool上基准边.outColumn2, out m_fBaseValue[4]);
                    HOperatorSet.DistancePl((m_tool_E1.outRow + m_tool_E1.outRow2) / 2, (m_tool_E1.outColumn + m_tool_E1.outColumn2) / 2, m_tool下基准边.outRow, m_tool下基准边.outColumn,
                        m_tool下基准边.outRow2, m_tool下基准边.outColumn2, out m_fRodLeftValue[4]);
                    m_fBaseValue[4] = Math.Round(m_fBaseValue[4].D * m_fAllocLen + m_fValueOffset[4], 4);
                    m_fRodLeftValue[4] = Math.Round(m_fRodLeftValue[4].D * m_fAllocLen + m_fValueOffset[12], 4);
                    m_bIsPass[4] = true;
                    if (Math.Round(Math.Abs(m_fBaseValue[4].D - m_fRodLeftValue[4].D), 3) > m_fRangeMax[4])
                    {
                        m_bAllRes = false;
                        m_bIsPass[4] = false;
                    }
                    m_szValue[4] = Math.Round((m_fBaseValue[4].D - m_fRodLeftValue[4].D), 3).ToString();
                    m_szSymmetryValue[4] = Math.Round(Math.Abs(m_fBaseValue[4].D - m_fRodLeftValue[4].D), 3).ToString();
                    job.hwim.DispMessage("EE1对称度:" + m_szValue[4], 800, 4000, 20, m_bIsPass[4] ? Color.LimeGreen : Color.Red);
                    job.hwim.DispMessage("E:" + m_fBaseValue[4], 800, 1000, 20, Color.LimeGreen);
                    job.hwim.DispMessage("E1:" + m_fRodLeftValue[4], 800, 2500, 20, Color.LimeGreen);
                }
                else
                {
                    m_bAllRes = false;
                    m_bIsPass[4] = false;
                }
            }
            catch { m_bAllRes = false; m_bIsPass[4] = false; }
            try
            {
                // Index 5 with offsets 5 and 13 and a 0.06 limit.
                if (m_tool_F.IsSuccess && m_tool_F1.IsSuccess && m_tool上基准边.IsSuccess && m_tool下基准边.IsSuccess)
                {
                    HOperatorSet.DistancePl((m_tool_F.outRow + m_tool_F.outRow2) / 2, (m_tool_F.outColumn + m_tool_F.outColumn2) / 2, m_tool上基准边.outRow, m_tool上基准边.outColumn,
                        m_tool上基准边.outRow2, m_tool上基准边.outColumn2, out m_fBaseValue[5]);
                    HOperatorSet.DistancePl((m_tool_F1.outRow + m_tool_F1.outRow2) / 2, (m_tool_F1.outColumn + m_tool_F1.outColumn2) / 2, m_tool下基准边.outRow, m_tool下基准边.outColumn,
                        m_tool下基准边.outRow2, m_tool下基准边.outColumn2, out m_fRodLeftValue[5]);
                    m_fBaseValue[5] = Math.Round(m_fBaseValue[5].D * m_fAllocLen + m_fValueOffset[5], 4);
                    m_fRodLeftValue[5] = Math.Round(m_fRodLeftValue[5].D * m_fAllocLen + m_fValueOffset[13], 4);
                    m_bIsPass[5] = true;
                    if (Math.Round(Math.Abs(m_fBaseValue[5].D - m_fRodLeftValue[5].D), 3) > m_fRangeMax[5])
                    {
                        m_bAllRes = false;
                        m_bIsPass[5] = false;
                    }
                    m_szValue[5] = Math.Round(m_fBaseValue[5].D - m_fRodLeftValue[5].D, 3).ToString();
                    m_szSymmetryValue[5] = Math.Round(Math.Abs(m_fBaseValue[5].D - m_fRodLeftValue[5].D), 3).ToString();
                    job.hwim.DispMessage("FF1对称度:" + m_szValue[5], 950, 4000, 20, m_bIsPass[5] ? Color.LimeGreen : Color.Red);
                    job.hwim.DispMessage("F:" + m_fBaseValue[5], 950, 1000, 20, Color.LimeGreen);
                    job.hwim.DispMessage("F1:" + m_fRodLeftValue[5], 950, 2500, 20, Color.LimeGreen);
                }
                else
                {
                    m_bAllRes = false;
                    m_bIsPass[5] = false;
                }
            }
            catch { m_bAllRes = false; m_bIsPass[5] = false; }
            try
            {
                // G and H are measured against the left and right edges instead, using offsets 6
                // with 14 and 7 with 15, and their results fill flag and string index 6 and 7.
                if (m_tool_G.IsSuccess && m_tool_G1.IsSuccess && m_tool左基准边.IsSuccess && m_tool右基准边.IsSuccess)
                {
                    HOperatorSet.DistancePl((m_tool_G.outRow + m_tool_G.outRow2) / 2, (m_tool_G.outColumn + m_tool_G.outColumn2) / 2, m_tool左基准边.outRow, m_tool左基准边.outColumn,
                        m_tool左基准边.outRow2, m_tool左基准边.outColumn2, out m_fRodTopBottomValue[0]);
                    HOperatorSet.DistancePl((m_tool_G1.outRow + m_tool_G1.outRow2) / 2, (m_tool_G1.outColumn + m_tool_G1.outColumn2) / 2, m_tool右基准边.outRow, m_tool右基准边.outColumn,
                        m_tool右基准边.outRow2, m_tool右基准边.outColumn2, out m_fMagVarValue[0]);
                    // Example: 100 px for both G and G1 gives 0.586 and 0.609. The signed string
                    // is then -0.023 and the absolute 0.023 passes the 0.08 limit.
                    m_fRodTopBottomValue[0] = Math.Round(m_fRodTopBottomValue[0].D * m_fAllocLen + m_fValueOffset[6], 4);
                    m_fMagVarValue[0] = Math.Round(m_fMagVarValue[0].D * m_fAllocLen + m_fValueOffset[14], 4);
                    m_szSymmetryValue[6] = Math.Round(Math.Abs(m_fRodTopBottomValue[0].D - m_fMagVarValue[0].D), 3).ToString();
                    m_szValue[6] = Math.Round(m_fRodTopBottomValue[0].D - m_fMagVarValue[0].D, 3).ToString();
                    m_bIsPass[6] = true;
                    if (Math.Round(Math.Abs(m_fRodTopBottomValue[0].D - m_fMagVarValue[0].D), 3) > m_fRangeMax[6])
                    {
                        m_bAllRes = false;
                        m_bIsPass[6] = false;
                    }
                    job.hwim.DispMessage("GG1对称度:" + m_szValue[6], 1100, 4000, 20, m_bIsPass[6] ? Color.LimeGreen : Color.Red);
                    job.hwim.DispMessage("G:" + m_fRodTopBottomValue[0], 1100, 1000, 20, Color.LimeGreen);
                    job.hwim.DispMessage("G1:" + m_fMagVarValue[0], 1100, 2500, 20, Color.LimeGreen);
                }
                else
                {
                    m_bAllRes = false;
                    m_bIsPass[6] = false;
                }
            }
            catch { m_bAllRes = false; m_bIsPass[6] = false; }
            try
            {
                // Same as G with index 7, offsets 7 and 15, and a 0.06 limit.
                if (m_tool_H.IsSuccess && m_tool_H1.IsSuccess && m_tool左基准边.IsSuccess && m_tool右基准边.IsSuccess)
                {
                    HOperatorSet.DistancePl((m_tool_H.outRow + m_tool_H.outRow2) / 2, (m_tool_H.outColumn + m_tool_H.outColumn2) / 2, m_tool左基准边.outRow, m_tool左基准边.outColumn,
                        m_tool左基准边.outRow2, m_tool左基准边.outColumn2, out m_fRodTopBottomValue[1]);
                    HOperatorSet.DistancePl((m_tool_H1.outRow + m_tool_H1.outRow2) / 2, (m_tool_H1.outColumn + m_tool_H1.outColumn2) / 2, m_tool右基准边.outRow, m_tool右基准边.outColumn,
                        m_tool右基准边.outRow2, m_tool右基准边.outColumn2, out m_fMagVarValue[1]);
                    m_fRodTopBottomValue[1] = Math.Round(m_fRodTopBottomValue[1].D * m_fAllocLen + m_fValueOffset[7], 4);
                    m_fMagVarValue[1] = Math.Round(m_fMagVarValue[1].D * m_fAllocLen + m_fValueOffset[15], 4);
                    m_szSymmetryValue[7] = Math.Round(Math.Abs(m_fRodTopBottomValue[1].D - m_fMagVarValue[1].D), 3).ToString();
                    m_szValue[7] = Math.Round((m_fRodTopBottomValue[1].D - m_fMagVarValue[1].D), 3).ToString();
                    m_bIsPass[7] = true;
                    if (Math.Round(Math.Abs(m_fRodTopBottomValue[1].D - m_fMagVarValue[1].D), 3) > m_fRangeMax[7])
                    {
                        m_bAllRes = false;
                        m_bIsPass[7] = false;
                    }
                    job.hwim.DispMessage("HH1对称度:" + m_szValue[7], 1250, 4000, 20, m_bIsPass[7] ? Color.LimeGreen : Color.Red);
                    job.hwim.DispMessage("H:" + m_fRodTopBottomValue[1], 1250, 1000, 20, Color.LimeGreen);
                    job.hwim.DispMessage("H1:" + m_fMagVarValue[1], 1250, 2500, 20, Color.LimeGreen);
                }
                else
                {
                    m_bAllRes = false;
                    m_bIsPass[7] = false;
                }
            }
            catch { m_bAllRes = false; m_bIsPass[7] = false; }
            try
            {
                // Compares the B and E upper-edge distances stored by the earlier blocks. Only the
                // tool flags are tested here; if those blocks left the entries null, reading .D
                // throws and the catch fails this check.
                if (m_tool_B.IsSuccess && m_tool_E.IsSuccess)
                {
                    m_szValue[8] = Math.Round(m_fBaseValue[1].D - m_fBaseValue[4].D, 3).ToString();
                    m_bIsPass[8] = true;
                    // Passes only when the rounded absolute difference lies between 0.57 and 1.77.
                    // For example, B at 1.600 and E at 0.500 give 1.1 and pass, while a gap of 0.5
                    // fails the minimum.
                    if (Math.Round(Math.Abs(m_fBaseValue[1].D - m_fBaseValue[4].D), 3) > m_fRangeMax[8] || Math.Round(Math.Abs(m_fBaseValue[1].D - m_fBaseValue[4].D), 3) < m_fRangeMin[8])
                    {
                        m_bAllRes = false;
                        m_bIsPass[8] = false;
                    }
                    job.hwim.DispMessage("BE   :" + m_szValue[8], 1400, 4000, 20, m_bIsPass[8] ? Color.LimeGreen : Color.Red);
                }
                else
                {
                    m_bAllRes = false;
                    m_bIsPass[8] = false;
                }
            }
            catch { m_bAllRes = false; m_bIsPass[8] = false; }
            try
            {
                if (m_tool_B1.IsSuccess && m_tool_E1.IsSuccess)
                {
                    // The same band test, applied to the lower-edge distances of B1 and E1, with
                    // the result stored at index 9.
                    m_szValue[9] = Math.Round((m_fRodLeftValue[1].D - m_fRodLeftValue[4].D), 3).ToString();
                    m_bIsPass[9] = true;
                    if (Math.Round(Math.Abs(m_fRodLeftValue[1].D - m_fRodLeftValue[4].D), 3) > m_fRangeMax[9] || Math.Round(Math.Abs(m_fRodLeftValue[1].D - m_fRodLeftValue[4].D), 3) < m_fRangeMin[9])
                    {
                        m_bAllRes = false;
                        m_bIsPass[9] = false;
                    }
                    job.hwim.DispMessage("B1E1 :" + m_szValue[9], 1550, 4000, 20, m_bIsPass[9] ? Color.LimeGreen : Color.Red);

                }
                else
                {
                    m_bAllRes = false;
                    m_bIsPass[9] = false;
                }
            }
            catch { m_bAllRes = false; m_bIsPass[9] = false; }
            #endregion

            #region 轮廓显示
            // Outlines and name labels are drawn for A, B, C, G and their partners only, with each
            // name placed at its tool's output centre; these calls are not inside a try.
            job.hwim.DispObj(m_tool_A.outLine, Color.LimeGreen);
            job.hwim.DispObj(m_tool_B.outLine, Color.LimeGreen);
            job.hwim.DispObj(m_tool_C.outLine, Color.LimeGreen);
            job.hwim.DispObj(m_tool_G.outLine, Color.LimeGreen);
            job.hwim.DispObj(m_tool_A1.outLine, Color.LimeGreen);
            job.hwim.DispObj(m_tool_B1.outLine, Color.LimeGreen);
            job.hwim.DispObj(m_tool_C1.outLine, Color.LimeGreen);
            job.hwim.DispObj(m_tool_G1.outLine, Color.LimeGreen);

            job.hwim.DispMessage("A", m_tool_A.outCenterRow, m_tool_A.outCenterColumn, 20, Color.LimeGreen);
            job.hwim.DispMessage("B", m_tool_B.outCenterRow, m_tool_B.outCenterColumn, 20, Color.LimeGreen);
            job.hwim.DispMessage("C", m_tool_C.outCenterRow, m_tool_C.outCenterColumn, 20, Color.LimeGreen);
            job.hwim.DispMessage("G", m_tool_G.outCenterRow, m_tool_G.outCenterColumn, 20, Color.LimeGreen);
            job.hwim.DispMessage("A1", m_tool_A1.outCenterRow, m_tool_A1.outCenterColumn, 20, Color.LimeGreen);
            job.hwim.DispMessage("B1", m_tool_B1.outCenterRow, m_tool_B1.outCenterColumn, 20, Color.LimeGreen);
            job.hwim.DispMessage("C1", m_tool_C1.outCenterRow, m_tool_C1.outCenterColumn, 20, Color.LimeGreen);
            job.hwim.DispMessage("G1", m_tool_G1.outCenterRow, m_tool_G1.outCenterColumn, 20, Color.LimeGreen);

            #endregion

            try
            {
                // Called whether or not checks failed, with the same arrays that decide the
                // result, so subscribers see null strings for checks that produced no value.
                if (DelShowMeasureData != null)
                {
                    DelShowMeasureData(m_szValue, m_bIsPass);
                }
            }
            catch { }


            // Any single failed check gives the failure code; the success code needs all ten flags
            // to have been set true.
            return m_bAllRes ? (int)MachineSubErrorEnum.Product检测成功 : (int)MachineSubErrorEnum.Product检测失败;


        }
    }
}
