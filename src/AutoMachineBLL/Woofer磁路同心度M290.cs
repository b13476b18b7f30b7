/*
 * Measures a Woofer magnetic-circuit part by running two HALCON vision jobs, then turning pairs of
 * detected segments into distance differences that are checked against tolerances. For each pair,
 * the segment midpoints are measured to reference edges with DistancePl, scaled and offset, and
 * the difference is compared with a per-pair limit. Each check sets one slot of val_ccd and can
 * clear the overall result. The results are drawn on the job1 window, saved as snapshots, counted
 * into the bad-statistics config, written as one CSV row and pushed to DelShowMeasureData. The
 * method returns an ErrorCode value for success, NG or missing product.
 */
using AutoMachineDAL;
using AutoMachineModel;
using HalconDotNet;
using System;
using System.IO;
using VisonControl;

namespace AutoMachineBLL
{
    /// <summary>
    /// A single shared instance (Instance) does the whole measurement in Woofer磁路同心度测试; it keeps no
    /// per-run state, except the public callback, which every caller shares.
    /// </summary>
    public class Woofer磁路同心度M290
    {
        /// <summary>
        /// Receives the ten signed difference strings and the matching ten pass flags, in the same
        /// index order as MeasureData and val_ccd.
        /// </summary>
        public delegate void DelWoofer磁路同心度ShowMeasure(string[] m_val, bool[] m_res);
        /// <summary>
        /// Invoked once at the end of each run. Exceptions from a subscriber are swallowed and do
        /// not change the result. Slots for skipped checks arrive as null strings with a false
        /// flag.
        /// </summary>
        public DelWoofer磁路同心度ShowMeasure DelShowMeasureData;

        /// <summary>
        /// Created eagerly with the type, and the constructor is private, so Instance is the only
        /// way to get an object.
        /// </summary>
        private static Woofer磁路同心度M290 _instance = new Woofer磁路同心度M290();
        public static Woofer磁路同心度M290 Instance => _instance;

        private Woofer磁路同心度M290()
        {
        }

        /// <returns>0:成功</returns>
        public int Woofer磁路同心度测试()
        {
            // Scale factor applied to every raw DistancePl pixel distance before the offset is
            // added. Worked example: a raw distance of 100 gives 100*0.00534 = 0.534, plus
            // mPos_ccd[0] 0.027, which is 0.561.
            double mPixSize = 0.00534;
            bool result = true;
            // One pass flag per check: slots 0 to 5 are the pairs A to F, 6 and 7 are G and H, 8
            // is BE and 9 is B1E1. A slot stays false unless its section reaches its "= true" line
            // and passes the limit.
            bool[] val_ccd = new bool[10];
            // Additive offsets indexed by point: the first member of pair k uses mPos_ccd[k] and
            // its "1" partner uses mPos_ccd[k + 8]. For example, B uses [1] and B1 uses [9]; H
            // uses [7] and H1 uses [15].
            double[] mPos_ccd = new double[16] { 0.027, 0.027, 0.026, 0.055, 0.055, 0.054, 0.052, 0.013, 0.026, 0.027, 0.026, 0.064, 0.062, 0.064, 0.075, 0.04 };
            // Lower limits. Only slots 8 and 9 are read, in the BE and B1E1 range checks; the
            // other entries are not used by any comparison.
            double[] magerr2 = new double[10] { -0.08, -0.08, -0.08, -0.06, -0.06, -0.06, -0.08, -0.06, 0.57, 0.57 };
            // Upper limits on the rounded absolute difference, one per val_ccd slot. The CSV
            // header text repeats these same limits, so both must be edited together.
            double[] magerr = new double[10] { 0.08, 0.08, 0.08, 0.06, 0.06, 0.06, 0.08, 0.06, 1.77, 1.77 };

            // Scaled distances of A to F measured to the 上基准边 line, indexed 0 to 5. An entry stays
            // null if its section is skipped.
            HTuple[] hv_measureDistance = new HTuple[6];
            HTuple[] hv_measureDistance1 = new HTuple[6];
            // G and H use separate two-element arrays, measured to the 左基准边 and 右基准边 lines. Index
            // 0 is G and index 1 is H.
            HTuple[] hv_measureDistance_7 = new HTuple[2];
            HTuple[] hv_measureDistance1_7 = new HTuple[2];

            // Absolute differences rounded to three decimals. They are written but only read back
            // by the C and D on-screen messages.
            string[] strValue = new string[8];
            // Signed differences (first member minus the "1" member), one per val_ccd slot. These
            // go to the CSV and to the callback; a skipped check leaves its entry null.
            string[] MeasureData = new string[10];
            // Declared but never read or written in this method.
            string[] measureData_early_late_segment = new string[2];


            // An empty path skips directory creation. Any IO failure while creating the folder is
            // ignored, and the later image saves are wrapped in their own try.
            string filePath = GetSavePath.GetImageFile();
            try
            {
                if (filePath != "")
                {
                    if (!Directory.Exists(filePath))
                    {
                        Directory.CreateDirectory(filePath);
                    }
                }
            }
            catch
            {

            }

            // The first job must run before its tools are read. Its result flag only chooses the
            // save path for the first snapshot; it does not stop the measurement.
            VisionJob job = ConfigVision.GetVisionJobByName("Woofer磁路同心度");
            bool success = VisionHandle.Instance.JobExe(job);
            try
            {
                // The snapshot path depends on the job's success flag. The "1" suffix keeps this
                // raw snapshot apart from the "2" snapshot taken after the checks.
                string strPath1 = GetSavePath.GetImagePath(filePath, success);
                HOperatorSet.DumpWindow(job.hwim.HalconID, "jpg", strPath1 + "1");
            }
            catch
            {
            }

            // The second job supplies tools D, E, F and H and their "1" partners. Its window is
            // where all the result text and overlays are drawn.
            VisionJob job1 = ConfigVision.GetVisionJobByName("Woofer磁路同心度2");
            VisionHandle.Instance.JobExe(job1);

            // When the presence tool "有无" fails, the method returns at once. No checks,
            // statistics, CSV row or callback happen for that run.
            VisionTool visionTool_Value = ConfigVision.GetVisionToolByName(job, "有无");
            if (!visionTool_Value.IsSuccess)
            {
                return (int)ErrorCode.未收到产品;
            }
            // These four reference lines are shared by all pairs: A to F use 上基准边 and 下基准边, while
            // G and H use 左基准边 and 右基准边.
            VisionTool visionTool上基准边 = ConfigVision.GetVisionToolByName(job, "上基准边");
            VisionTool visionTool下基准边 = ConfigVision.GetVisionToolByName(job, "下基准边");
            VisionTool visionTool左基准边 = ConfigVision.GetVisionToolByName(job, "左基准边");
            VisionTool visionTool右基准边 = ConfigVision.GetVisionToolByName(job, "右基准边");

            // Tools A to C and G come from the first job; D to F and H come from job1. Each tool's
            // output segment (outRow, outColumn to outRow2, outColumn2) is reduced to its midpoint
            // before measuring.
            VisionTool visionToolA = ConfigVision.GetVisionToolByName(job, "A");             //A 抓取点制品上
            VisionTool visionToolA1 = ConfigVision.GetVisionToolByName(job, "A1");             //A1 磁路内径
            VisionTool visionToolB = ConfigVision.GetVisionToolByName(job, "B");             //B 抓取点制品上
            VisionTool visionToolB1 = ConfigVision.GetVisionToolByName(job, "B1");             //B1 磁路内径
            VisionTool visionToolC = ConfigVision.GetVisionToolByName(job, "C");             //C 抓取点制品上
            VisionTool visionToolC1 = ConfigVision.GetVisionToolByName(job, "C1");             //C1 磁路内径
            VisionTool visionToolD = ConfigVision.GetVisionToolByName(job1, "D");             //D 抓取点制品下
            VisionTool visionToolD1 = ConfigVision.GetVisionToolByName(job1, "D1");             //D1 磁路内径
            VisionTool visionToolE = ConfigVision.GetVisionToolByName(job1, "E");             //E 抓取点制品下
            VisionTool visionToolE1 = ConfigVision.GetVisionToolByName(job1, "E1");             //E1 磁路内径
            VisionTool visionToolF = ConfigVision.GetVisionToolByName(job1, "F");             //F 抓取点制品下
            VisionTool visionToolF1 = ConfigVision.GetVisionToolByName(job1, "F1");             //F1 磁路内径
            VisionTool visionToolG = ConfigVision.GetVisionToolByName(job, "G");             //G 抓取点制品侧
            VisionTool visionToolG1 = ConfigVision.GetVisionToolByName(job, "G1");             //G1 磁路外径
            VisionTool visionToolH = ConfigVision.GetVisionToolByName(job1, "H");             //H 抓取点制品侧
            VisionTool visionToolH1 = ConfigVision.GetVisionToolByName(job1, "H1");             //H1 磁路外径

            // Each pair section follows the same pattern: it needs all four tools to succeed, it
            // measures, it applies the limit, and it displays. A missing tool or any exception
            // only fails that slot and the overall result; later sections still run.
            try
            {
                if (visionToolA.IsSuccess && visionToolA1.IsSuccess && visionTool上基准边.IsSuccess && visionTool下基准边.IsSuccess)
                {
                    // DistancePl gives the perpendicular pixel distance from the midpoint of A's
                    // segment to the infinite line through the 上基准边 segment. A1 is measured the
                    // same way to 下基准边.
                    HOperatorSet.DistancePl((visionToolA.outRow + visionToolA.outRow2) / 2, (visionToolA.outColumn + visionToolA.outColumn2) / 2, visionTool上基准边.outRow, visionTool上基准边.outColumn, visionTool上基准边.outRow2, visionTool上基准边.outColumn2, out hv_measureDistance[0]);
                    HOperatorSet.DistancePl((visionToolA1.outRow + visionToolA1.outRow2) / 2, (visionToolA1.outColumn + visionToolA1.outColumn2) / 2, visionTool下基准边.outRow, visionTool下基准边.outColumn, visionTool下基准边.outRow2, visionTool下基准边.outColumn2, out hv_measureDistance1[0]);
                    // The HTuple from DistancePl is replaced with the scaled, offset value rounded
                    // to four decimals. Later code, the BE check and the CSV read this value.
                    hv_measureDistance[0] = Math.Round(hv_measureDistance[0].D * mPixSize + mPos_ccd[0], 4);
                    hv_measureDistance1[0] = Math.Round(hv_measureDistance1[0].D * mPixSize + mPos_ccd[8], 4);
                    val_ccd[0] = true;
                    // Pass rule: the rounded absolute difference must not exceed magerr. Example:
                    // A = 0.561 and A1 = 0.5493 give 0.012, which is within 0.08, so the pair
                    // passes.
                    if (Math.Round(Math.Abs(hv_measureDistance[0].D - hv_measureDistance1[0].D), 3) > magerr[0])
                    {
                        result = false;
                        val_ccd[0] = false;
                    }
                    // Signed value for reporting. Its sign shows which side is larger, while the
                    // limit check only uses the absolute value.
                    MeasureData[0] = Math.Round(hv_measureDistance[0].D - hv_measureDistance1[0].D, 3).ToString();
                    strValue[0] = Math.Round(Math.Abs(hv_measureDistance[0].D - hv_measureDistance1[0].D), 3).ToString();
                    // Text rows step by 150 pixels per check, from 200 for AA1 down to 1550 for
                    // B1E1. Text is green when the slot passed and red when it failed.
                    job1.hwim.DispMessage("AA1对称度:" + MeasureData[0], 200, 4000, 20, val_ccd[0] == true ? System.Drawing.Color.LimeGreen : System.Drawing.Color.Red);
                    job1.hwim.DispMessage((HTuple)"A:" + hv_measureDistance[0], 200, 1000, 20, System.Drawing.Color.LimeGreen);
                    job1.hwim.DispMessage((HTuple)"A1:" + hv_measureDistance1[0], 200, 2500, 20, System.Drawing.Color.LimeGreen);
                }
                else
                {
                    // A failed tool is treated as NG for this pair, not as a missing part. The
                    // slot's strings stay null.
                    result = false;
                    val_ccd[0] = false;
                }
            }
            catch
            {
                result = false;
                val_ccd[0] = false;
            }

            try
            {
                // Same pattern as A, with offsets mPos_ccd[1] and [9]. The B and B1 distances are
                // reused later by the BE and B1E1 checks.
                if (visionToolB.IsSuccess && visionToolB1.IsSuccess && visionTool上基准边.IsSuccess && visionTool下基准边.IsSuccess)
                {
                    HOperatorSet.DistancePl((visionToolB.outRow + visionToolB.outRow2) / 2, (visionToolB.outColumn + visionToolB.outColumn2) / 2, visionTool上基准边.outRow, visionTool上基准边.outColumn, visionTool上基准边.outRow2, visionTool上基准边.outColumn2, out hv_measureDistance[1]);
                    HOperatorSet.DistancePl((visionToolB1.outRow + visionToolB1.outRow2) / 2, (visionToolB1.outColumn + visionToolB1.outColumn2) / 2, visionTool下基准边.outRow, visionTool下基准边.outColumn, visionTool下基准边.outRow2, visionTool下基准边.outColumn2, out hv_measureDistance1[1]);
                    hv_measureDistance[1] = Math.Round(hv_measureDistance[1].D * mPixSize + mPos_ccd[1], 4);
                    hv_measureDistance1[1] = Math.Round(hv_measureDistance1[1].D * mPixSize + mPos_ccd[9], 4);
                    val_ccd[1] = true;
                    if (Math.Round(Math.Abs(hv_measureDistance[1].D - hv_measureDistance1[1].D), 3) > magerr[1])
                    {
                        result = false;
                        val_ccd[1] = false;
                    }
                    MeasureData[1] = Math.Round(hv_measureDistance[1].D - hv_measureDistance1[1].D, 3).ToString();
                    strValue[1] = Math.Round(Math.Abs(hv_measureDistance[1].D - hv_measureDistance1[1].D), 3).ToString();
                    job1.hwim.DispMessage("BB1对称度:" + MeasureData[1], 350, 4000, 20, val_ccd[1] == true ? System.Drawing.Color.LimeGreen : System.Drawing.Color.Red);
                    job1.hwim.DispMessage((HTuple)"B:" + hv_measureDistance[1], 350, 1000, 20, System.Drawing.Color.LimeGreen);
                    job1.hwim.DispMessage((HTuple)"B1:" + hv_measureDistance1[1], 350, 2500, 20, System.Drawing.Color.LimeGreen);
                }
                else
                {
                    result = false;
                    val_ccd[1] = false;
                }
            }
            catch
            {
                result = false;
                val_ccd[1] = false;
            }

            try
            {
                // Same pattern, with offsets [2] and [10]. Its on-screen message shows the
                // absolute value in strValue, not the signed one.
                if (visionToolC.IsSuccess && visionToolC1.IsSuccess && visionTool上基准边.IsSuccess && visionTool下基准边.IsSuccess)
                {
                    HOperatorSet.DistancePl((visionToolC.outRow + visionToolC.outRow2) / 2, (visionToolC.outColumn + visionToolC.outColumn2) / 2, visionTool上基准边.outRow, visionTool上基准边.outColumn, visionTool上基准边.outRow2, visionTool上基准边.outColumn2, out hv_measureDistance[2]);
                    HOperatorSet.DistancePl((visionToolC1.outRow + visionToolC1.outRow2) / 2, (visionToolC1.outColumn + visionToolC1.outColumn2) / 2, visionTool下基准边.outRow, visionTool下基准边.outColumn, visionTool下基准边.outRow2, visionTool下基准边.outColumn2, out hv_measureDistance1[2]);
                    hv_measureDistance[2] = Math.Round(hv_measureDistance[2].D * mPixSize + mPos_ccd[2], 4);
                    hv_measureDistance1[2] = Math.Round(hv_measureDistance1[2].D * mPixSize + mPos_ccd[10], 4);
                    val_ccd[2] = true;
                    if (Math.Round(Math.Abs(hv_measureDistance[2].D - hv_measureDistance1[2].D), 3) > magerr[2])
                    {
                        result = false;
                        val_ccd[2] = false;
                    }
                    MeasureData[2] = Math.Round(hv_measureDistance[2].D - hv_measureDistance1[2].D, 3).ToString();
                    strValue[2] = Math.Round(Math.Abs(hv_measureDistance[2].D - hv_measureDistance1[2].D), 3).ToString();
                    job1.hwim.DispMessage("CC1对称度:" + strValue[2], 500, 4000, 20, val_ccd[2] == true ? System.Drawing.Color.LimeGreen : System.Drawing.Color.Red);
                    job1.hwim.DispMessage((HTuple)"C:" + hv_measureDistance[2], 500, 1000, 20, System.Drawing.Color.LimeGreen);
                    job1.hwim.DispMessage((HTuple)"C1:" + hv_measureDistance1[2], 500, 2500, 20, System.Drawing.Color.LimeGreen);
                }
                else
                {
                    result = false;
                    val_ccd[2] = false;
                }
            }
            catch
            {
                result = false;
                val_ccd[2] = false;
            }

            try
            {
                // D, E and F use the same 上基准边 and 下基准边 lines from the first job, but their own
                // tools come from job1. D also displays the absolute value.
                if (visionToolD.IsSuccess && visionToolD1.IsSuccess && visionTool上基准边.IsSuccess && visionTool下基准边.IsSuccess)
                {
                    HOperatorSet.DistancePl((visionToolD.outRow + visionToolD.outRow2) / 2, (visionToolD.outColumn + visionToolD.outColumn2) / 2, visionTool上基准边.outRow, visionTool上基准边.outColumn, visionTool上基准边.outRow2, visionTool上基准边.outColumn2, out hv_measureDistance[3]);
                    HOperatorSet.DistancePl((visionToolD1.outRow + visionToolD1.outRow2) / 2, (visionToolD1.outColumn + visionToolD1.outColumn2) / 2, visionTool下基准边.outRow, visionTool下基准边.outColumn, visionTool下基准边.outRow2, visionTool下基准边.outColumn2, out hv_measureDistance1[3]);
                    hv_measureDistance[3] = Math.Round(hv_measureDistance[3].D * mPixSize + mPos_ccd[3], 4);
                    hv_measureDistance1[3] = Math.Round(hv_measureDistance1[3].D * mPixSize + mPos_ccd[11], 4);
                    val_ccd[3] = true;
                    if (Math.Round(Math.Abs(hv_measureDistance[3].D - hv_measureDistance1[3].D), 3) > magerr[3])
                    {
                        result = false;
                        val_ccd[3] = false;
                    }
                    MeasureData[3] = Math.Round(hv_measureDistance[3].D - hv_measureDistance1[3].D, 3).ToString();
                    strValue[3] = Math.Round(Math.Abs(hv_measureDistance[3].D - hv_measureDistance1[3].D), 3).ToString();
                    job1.hwim.DispMessage("DD1对称度:" + strValue[3], 650, 4000, 20, val_ccd[3] == true ? System.Drawing.Color.LimeGreen : System.Drawing.Color.Red);
                    job1.hwim.DispMessage((HTuple)"D:" + hv_measureDistance[3], 650, 1000, 20, System.Drawing.Color.LimeGreen);
                    job1.hwim.DispMessage((HTuple)"D1:" + hv_measureDistance1[3], 650, 2500, 20, System.Drawing.Color.LimeGreen);
                }
                else
                {
                    result = false;
                    val_ccd[3] = false;
                }
            }
            catch
            {
                result = false;
                val_ccd[3] = false;
            }

            try
            {
                // E's distances (index 4) are reused by the BE and B1E1 checks below.
                if (visionToolE.IsSuccess && visionToolE1.IsSuccess && visionTool上基准边.IsSuccess && visionTool下基准边.IsSuccess)
                {
                    HOperatorSet.DistancePl((visionToolE.outRow + visionToolE.outRow2) / 2, (visionToolE.outColumn + visionToolE.outColumn2) / 2, visionTool上基准边.outRow, visionTool上基准边.outColumn, visionTool上基准边.outRow2, visionTool上基准边.outColumn2, out hv_measureDistance[4]);
                    HOperatorSet.DistancePl((visionToolE1.outRow + visionToolE1.outRow2) / 2, (visionToolE1.outColumn + visionToolE1.outColumn2) / 2, visionTool下基准边.outRow, visionTool下基准边.outColumn, visionTool下基准边.outRow2, visionTool下基准边.outColumn2, out hv_measureDistance1[4]);
                    hv_measureDistance[4] = Math.Round(hv_measureDistance[4].D * mPixSize + mPos_ccd[4], 4);
                    hv_measureDistance1[4] = Math.Round(hv_measureDistance1[4].D * mPixSize + mPos_ccd[12], 4);
                    val_ccd[4] = true;
                    if (Math.Round(Math.Abs(hv_measureDistance[4].D - hv_measureDistance1[4].D), 3) > magerr[4])
                    {
                        result = false;
                        val_ccd[4] = false;
                    }
                    MeasureData[4] = Math.Round(hv_measureDistance[4].D - hv_measureDistance1[4].D, 3).ToString();
                    strValue[4] = Math.Round(Math.Abs(hv_measureDistance[4].D - hv_measureDistance1[4].D), 3).ToString();
                    job1.hwim.DispMessage("EE1对称度:" + MeasureData[4], 800, 4000, 20, val_ccd[4] == true ? System.Drawing.Color.LimeGreen : System.Drawing.Color.Red);
                    job1.hwim.DispMessage((HTuple)"E:" + hv_measureDistance[4], 800, 1000, 20, System.Drawing.Color.LimeGreen);
                    job1.hwim.DispMessage((HTuple)"E1:" + hv_measureDistance1[4], 800, 2500, 20, System.Drawing.Color.LimeGreen);
                }
                else
                {
                    result = false;
                    val_ccd[4] = false;
                }
            }
            catch
            {
                result = false;
                val_ccd[4] = false;
            }

            try
            {
                if (visionToolF.IsSuccess && visionToolF1.IsSuccess && visionTool上基准边.IsSuccess && visionTool下基准边.IsSuccess)
                {
                    HOperatorSet.DistancePl((visionToolF.outRow + visionToolF.outRow2) / 2, (visionToolF.outColumn + visionToolF.outColumn2) / 2, visionTool上基准边.outRow, visionTool上基准边.outColumn, visionTool上基准边.outRow2, visionTool上基准边.outColumn2, out hv_measureDistance[5]);
                    HOperatorSet.DistancePl((visionToolF1.outRow + visionToolF1.outRow2) / 2, (visionToolF1.outColumn + visionToolF1.outColumn2) / 2, visionTool下基准边.outRow, visionTool下基准边.outColumn, visionTool下基准边.outRow2, visionTool下基准边.outColumn2, out hv_measureDistance1[5]);
                    hv_measureDistance[5] = Math.Round(hv_measureDistance[5].D * mPixSize + mPos_ccd[5], 4);
                    hv_measureDistance1[5] = Math.Round(hv_measureDistance1[5].D * mPixSize + mPos_ccd[13], 4);
                    val_ccd[5] = true;
                    if (Math.Round(Math.Abs(hv_measureDistance[5].D - hv_measureDistance1[5].D), 3) > magerr[5])
                    {
                        result = false;
                        val_ccd[5] = false;
                    }
                    MeasureData[5] = Math.Round(hv_measureDistance[5].D - hv_measureDistance1[5].D, 3).ToString();
                    strValue[5] = Math.Round(Math.Abs(hv_measureDistance[5].D - hv_measureDistance1[5].D), 3).ToString();
                    job1.hwim.DispMessage("FF1对称度:" + MeasureData[5], 950, 4000, 20, val_ccd[5] == true ? System.Drawing.Color.LimeGreen : System.Drawing.Color.Red);
                    job1.hwim.DispMessage((HTuple)"F:" + hv_measureDistance[5], 950, 1000, 20, System.Drawing.Color.LimeGreen);
                    job1.hwim.DispMessage((HTuple)"F1:" + hv_measureDistance1[5], 950, 2500, 20, System.Drawing.Color.LimeGreen);
                }
                else
                {
                    result = false;
                    val_ccd[5] = false;
                }
            }
            catch
            {
                result = false;
                val_ccd[5] = false;
            }

            try
            {
                // G and its partner are measured to the left and right reference lines instead of
                // the top and bottom ones. They use offsets [6] and [14] and limit magerr[6].
                if (visionToolG.IsSuccess && visionToolG1.IsSuccess && visionTool左基准边.IsSuccess && visionTool右基准边.IsSuccess)
                {
                    // G's midpoint goes to 左基准边 and G1's midpoint goes to 右基准边. Their results land
                    // in the two-element _7 arrays, not in the six-element ones.
                    HOperatorSet.DistancePl((visionToolG.outRow + visionToolG.outRow2) / 2, (visionToolG.outColumn + visionToolG.outColumn2) / 2, visionTool左基准边.outRow, visionTool左基准边.outColumn, visionTool左基准边.outRow2, visionTool左基准边.outColumn2, out hv_measureDistance_7[0]);
                    HOperatorSet.DistancePl((visionToolG1.outRow + visionToolG1.outRow2) / 2, (visionToolG1.outColumn + visionToolG1.outColumn2) / 2, visionTool右基准边.outRow, visionTool右基准边.outColumn, visionTool右基准边.outRow2, visionTool右基准边.outColumn2, out hv_measureDistance1_7[0]);
                    hv_measureDistance_7[0] = Math.Round(hv_measureDistance_7[0].D * mPixSize + mPos_ccd[6], 4);
                    hv_measureDistance1_7[0] = Math.Round(hv_measureDistance1_7[0].D * mPixSize + mPos_ccd[14], 4);
                    // Here the strings are filled before the limit check, unlike the A to F
                    // sections. The order does not change the outcome.
                    strValue[6] = Math.Round(Math.Abs(hv_measureDistance_7[0].D - hv_measureDistance1_7[0].D), 3).ToString();
                    MeasureData[6] = Math.Round(hv_measureDistance_7[0].D - hv_measureDistance1_7[0].D, 3).ToString();
                    val_ccd[6] = true;
                    if (Math.Round(Math.Abs(hv_measureDistance_7[0].D - hv_measureDistance1_7[0].D), 3) > magerr[6])
                    {
                        result = false;
                        val_ccd[6] = false;
                    }
                    job1.hwim.DispMessage("GG1对称度:" + MeasureData[6], 1100, 4000, 20, val_ccd[6] == true ? System.Drawing.Color.LimeGreen : System.Drawing.Color.Red);
                    job1.hwim.DispMessage((HTuple)"G:" + hv_measureDistance_7[0], 1100, 1000, 20, System.Drawing.Color.LimeGreen);
                    job1.hwim.DispMessage((HTuple)"G1:" + hv_measureDistance1_7[0], 1100, 2500, 20, System.Drawing.Color.LimeGreen);
                }
                else
                {
                    result = false;
                    val_ccd[6] = false;
                }
            }
            catch
            {
                result = false;
                val_ccd[6] = false;
            }

            try
            {
                // H mirrors G with index 1 of the _7 arrays, offsets [7] and [15], and limit
                // magerr[7].
                if (visionToolH.IsSuccess && visionToolH1.IsSuccess && visionTool左基准边.IsSuccess && visionTool右基准边.IsSuccess)
                {
                    HOperatorSet.DistancePl((visionToolH.outRow + visionToolH.outRow2) / 2, (visionToolH.outColumn + visionToolH.outColumn2) / 2, visionTool左基准边.outRow, visionTool左基准边.outColumn, visionTool左基准边.outRow2, visionTool左基准边.outColumn2, out hv_measureDistance_7[1]);
                    HOperatorSet.DistancePl((visionToolH1.outRow + visionToolH1.outRow2) / 2, (visionToolH1.outColumn + visionToolH1.outColumn2) / 2, visionTool右基准边.outRow, visionTool右基准边.outColumn, visionTool右基准边.outRow2, visionTool右基准边.outColumn2, out hv_measureDistance1_7[1]);
                    hv_measureDistance_7[1] = Math.Round(hv_measureDistance_7[1].D * mPixSize + mPos_ccd[7], 4);
                    hv_measureDistance1_7[1] = Math.Round(hv_measureDistance1_7[1].D * mPixSize + mPos_ccd[15], 4);
                    strValue[7] = Math.Round(Math.Abs(hv_measureDistance_7[1].D - hv_measureDistance1_7[1].D), 3).ToString();
                    MeasureData[7] = Math.Round(hv_measureDistance_7[1].D - hv_measureDistance1_7[1].D, 3).ToString();
                    val_ccd[7] = true;
                    if (Math.Round(Math.Abs(hv_measureDistance_7[1].D - hv_measureDistance1_7[1].D), 3) > magerr[7])
                    {
                        result = false;
                        val_ccd[7] = false;
                    }
                    job1.hwim.DispMessage("HH1对称度:" + MeasureData[7], 1250, 4000, 20, val_ccd[7] == true ? System.Drawing.Color.LimeGreen : System.Drawing.Color.Red);
                    job1.hwim.DispMessage((HTuple)"H:" + hv_measureDistance_7[1], 1250, 1000, 20, System.Drawing.Color.LimeGreen);
                    job1.hwim.DispMessage((HTuple)"H1:" + hv_measureDistance1_7[1], 1250, 2500, 20, System.Drawing.Color.LimeGreen);
                }
                else
                {
                    result = false;
                    val_ccd[7] = false;
                }
            }
            catch
            {
                result = false;
                val_ccd[7] = false;
            }

            try
            {
                // Only the two tools' flags are checked, not B1 or E1. If the B or E section was
                // skipped, its HTuple is still null, reading .D throws, and the catch marks slot 8
                // NG.
                if (visionToolB.IsSuccess && visionToolE.IsSuccess)
                {
                    // Compares two top-side distances, B minus E. For example, 1.2 - 0.3 = 0.9.
                    MeasureData[8] = Math.Round(hv_measureDistance[1].D - hv_measureDistance[4].D, 3).ToString();
                    val_ccd[8] = true;
                    // Range check: the rounded absolute difference must lie between magerr2[8] and
                    // magerr[8]. A value of 0.9 lies between 0.57 and 1.77, so it passes; 0.5 is
                    // below the lower limit and fails.
                    if (Math.Round(Math.Abs(hv_measureDistance[1].D - hv_measureDistance[4].D), 3) > magerr[8] || Math.Round(Math.Abs(hv_measureDistance[1].D - hv_measureDistance[4].D), 3) < magerr2[8])
                    {
                        result = false;
                        val_ccd[8] = false;
                    }
                    job1.hwim.DispMessage("BE   :" + MeasureData[8], 1400, 4000, 20, val_ccd[8] == true ? System.Drawing.Color.LimeGreen : System.Drawing.Color.Red);
                }
                else
                {
                    result = false;
                    val_ccd[8] = false;
                }
            }
            catch
            {
                result = false;
                val_ccd[8] = false;
            }

            try
            {
                if (visionToolB1.IsSuccess && visionToolE1.IsSuccess)
                {
                    // Same range check on the "1" side, B1 minus E1, using limits magerr2[9] and
                    // magerr[9].
                    MeasureData[9] = Math.Round(hv_measureDistance1[1].D - hv_measureDistance1[4].D, 3).ToString();
                    val_ccd[9] = true;
                    if (Math.Round(Math.Abs(hv_measureDistance1[1].D - hv_measureDistance1[4].D), 3) > magerr[9] || Math.Round(Math.Abs(hv_measureDistance1[1].D - hv_measureDistance1[4].D), 3) < magerr2[9])
                    {
                        result = false;
                        val_ccd[9] = false;
                    }
                    job1.hwim.DispMessage("B1E1 :" + MeasureData[9], 1550, 4000, 20, val_ccd[9] == true ? System.Drawing.Color.LimeGreen : System.Drawing.Color.Red);
                }
                else
                {
                    result = false;
                    val_ccd[9] = false;
                }
            }
            catch
            {
                result = false;
                val_ccd[9] = false;
            }

            // These overlay calls run outside any try. An exception here goes to the caller, and
            // the snapshot, statistics, CSV row and callback for this run are not reached.
            job1.hwim.DispObj(visionToolA.outLine, System.Drawing.Color.LimeGreen);
            job1.hwim.DispObj(visionToolB.outLine, System.Drawing.Color.LimeGreen);
            job1.hwim.DispObj(visionToolC.outLine, System.Drawing.Color.LimeGreen);
            job1.hwim.DispObj(visionToolG.outLine, System.Drawing.Color.LimeGreen);

            job1.hwim.DispObj(visionToolA1.outLine, System.Drawing.Color.LimeGreen);
            job1.hwim.DispObj(visionToolB1.outLine, System.Drawing.Color.LimeGreen);
            job1.hwim.DispObj(visionToolC1.outLine, System.Drawing.Color.LimeGreen);
            job1.hwim.DispObj(visionToolG1.outLine, System.Drawing.Color.LimeGreen);

            // Each label is drawn at the tool's reported center point, next to its segment.
            job1.hwim.DispMessage("A", visionToolA.outCenterRow, visionToolA.outCenterColumn, 20, System.Drawing.Color.LimeGreen);
            job1.hwim.DispMessage("B", visionToolB.outCenterRow, visionToolB.outCenterColumn, 20, System.Drawing.Color.LimeGreen);
            job1.hwim.DispMessage("C", visionToolC.outCenterRow, visionToolC.outCenterColumn, 20, System.Drawing.Color.LimeGreen);
            job1.hwim.DispMessage("G", visionToolG.outCenterRow, visionToolG.outCenterColumn, 20, System.Drawing.Color.LimeGreen);

            job1.hwim.DispMessage("A1", visionToolA1.outCenterRow, visionToolA1.outCenterColumn, 20, System.Drawing.Color.LimeGreen);
            job1.hwim.DispMessage("B1", visionToolB1.outCenterRow, visionToolB1.outCenterColumn, 20, System.Drawing.Color.LimeGreen);
            job1.hwim.DispMessage("C1", visionToolC1.outCenterRow, visionToolC1.outCenterColumn, 20, System.Drawing.Color.LimeGreen);
            job1.hwim.DispMessage("G1", visionToolG1.outCenterRow, visionToolG1.outCenterColumn, 20, System.Drawing.Color.LimeGreen);

            try
            {
                // The second snapshot's path is chosen by the overall result, not by the job's
                // success flag.
                string strPath2 = GetSavePath.GetImagePath(filePath, result);
                HOperatorSet.DumpWindow(job.hwim.HalconID, "jpg", strPath2 + "2");
            }
            catch
            {
            }
            try
            {
                // Statistics are only updated while the In.安全光栅 input reads false.
                if (!IOBoardHandle.Instance.InPut[In.安全光栅])
                {
                    // Both running totals rise once per measured part, whether it passed or
                    // failed. The rates below divide by the 单班总数 total.
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单节总数 += 1;
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数 += 1;
                    // The "Total" entry is fetched before the loop and only updated after it, from
                    // the overall result.
                    BadStatisticsData badTotal = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, "Total");
                    for (int i = 0; i < val_ccd.Length; i++)
                    {
                        // Entry i of the configured BadStatistic list is matched to val_ccd slot i
                        // by position. The list therefore needs at least ten entries in check
                        // order; otherwise indexing throws, the error is logged and the remaining
                        // updates are skipped.
                        BadStatisticsData bs = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别);
                        if (!val_ccd[i])
                        {
                            bs.单班NG数 += 1;
                            bs.单节NG数 += 1;
                            // The rate uses the total already increased for this part. For
                            // example, 3 NG out of 60 gives 3/60.
                            bs.单班不良率 = bs.单班NG数 / ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数;
                            // When the per-section NG count goes above 每节课水位, an alarm log is
                            // written. The PLC alarm output is set only if AlarmActive is enabled.
                            // Nothing here clears that output.
                            if (bs.单节NG数 > bs.每节课水位)
                            {
                                LogHelper.WriteAlarmLog(ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别 + "单节水位超出");
                                if (ConfigManager.Instance.ConfigSave.SaveModel.AlarmActive)
                                {
                                    IOBoardHandle.Instance.SetOutPut(Out.PLC报警, true);
                                }
                            }
                        }
                    }
                    // The total's NG counters rise once per failed part, however many slots
                    // failed.
                    if (!result)
                    {
                        badTotal.单班NG数 += 1;
                        badTotal.单节NG数 += 1;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }

            try
            {
                // 33 columns: 7 info fields, then the ten signed differences in val_ccd order,
                // then the 16 scaled distances as A to H followed by A1 to H1.
                string[] arryHeaderName = new string[33] { "OK/NG", "FixtureNo", "CaveNo", "Code", "Direction", "CoilNo", "Time",
                                                       "AA1(-0.08/+0.08)", "BB1(-0.08/+0.08)", "CC1(-0.08/+0.08)", "DD1(-0.06/+0.06)", "EE1(-0.06/+0.06)", "FF1(-0.06/+0.06)", "GG1(-0.08/+0.08)", "HH1(-0.06/+0.06)", "BE(+0.57/+1.77)", "B1E1(+0.57/+1.77)",
                                                        "A","B","C","D","E","F","G","H","A1","B1","C1","D1","E1","F1","G1","H1" };
                string[] arryValue = new string[arryHeaderName.Length];
                arryValue[0] = result ? "OK" : "NG";
                // Fixture number, serial number and coil-machine number come from the RFID config.
                // The serial-number key is suffixed with the trigger number, for example "序列号1".
                arryValue[1] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "工装号").Value;
                arryValue[2] = CurrentInfo.Trigger.ToString();
                arryValue[3] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "序列号" + CurrentInfo.Trigger.ToString()).Value;
                arryValue[4] = "N";
                arryValue[5] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "绕线机号").Value;
                // Only the time of day is recorded in the row.
                arryValue[6] = DateTime.Now.ToString("HH:mm:ss");
                // MeasureData[i] lands in column 7 + i, so AA1 is column 7 and B1E1 is column 16.
                for (int i = 0; i < MeasureData.Length; i++)
                {
                    arryValue[7 + i] = MeasureData[i];
                }
                // i / 8 picks the first-member array (0) or the "1" array (1); i % 8 picks the
                // point A to H. Example: i = 9 reads hv_measureDistance1[1] into column 7 + 9 + 10
                // = 26, whose header is "B1".
                for (int i = 0; i < 16; i++)
                {
                    // Points 0 to 5 (A to F) sit in the six-element arrays; 6 and 7 (G and H) sit
                    // in the _7 arrays.
                    if (i % 8 < 6)
                    {
                        if (i / 8 == 0) arryValue[7 + i + MeasureData.Length] = hv_measureDistance[i % 8]?.D.ToString();
                        if (i / 8 == 1) arryValue[7 + i + MeasureData.Length] = hv_measureDistance1[i % 8]?.D.ToString();
                    }
                    else
                    {
                        // Example: i = 7 reads hv_measureDistance_7[1], which is H, into column
                        // 24. The null-conditional leaves the cell null when that section was
                        // skipped.
                        if (i / 8 == 0) arryValue[7 + i + MeasureData.Length] = hv_measureDistance_7[i % 8 - 6]?.D.ToString();
                        if (i / 8 == 1) arryValue[7 + i + MeasureData.Length] = hv_measureDistance1_7[i % 8 - 6]?.D.ToString();
                    }
                }
                // A CSV failure is only logged and does not change the returned result.
                SaveHandle.Instance.WriteCsv(arryValue, arryHeaderName);
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }

            try
            {
                // Runs after the CSV row is written. Subscribers get the same arrays the method
                // filled, including null entries for skipped checks.
                DelShowMeasureData?.Invoke(MeasureData, val_ccd);
            }
            catch
            {
            }
            // NG is returned when any of the ten checks failed or was skipped. The missing-product
            // code is only returned by the early exit above.
            return result == true ? (int)ErrorCode.Success : (int)ErrorCode.NG;
        }
    }
}
