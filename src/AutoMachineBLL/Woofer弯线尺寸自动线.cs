/*
 * Runs one inspection of a part on each call. It executes the vision job, measures BE, HK and six
 * distances P1–P6 from the tool results, and runs two bright-pixel checks around the center point.
 * It then updates counters and defect statistics, writes a CSV row, saves a window snapshot on a
 * background task and replies OK or NG over the server link. The singleton keeps only timing
 * fields and UI delegates. Each result flows through the local m_res array, whose ten slots keep a
 * fixed item order that the counting, statistics and display code relies on. DistanceLL supplies
 * the single-axis distance used for P1 and P4 after the points are rotated into the center-line
 * frame.
 */
using AutoMachineDAL;
using AutoMachineModel;
using HalconDotNet;
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using VisonControl;

namespace AutoMachineBLL
{
    /// <summary>
    /// Singleton reached only through Instance, since the constructor is private; every caller
    /// shares the same timing fields and delegate slots.
    /// </summary>
    public class Woofer弯线尺寸自动线
    {
        /// <summary>
        /// Created once on first use of the type. Woofer弯线尺寸测试 writes CountSecond1, CountSecond2
        /// and time on this shared object, so overlapping calls overwrite each other's timing
        /// values.
        /// </summary>
        public static Woofer弯线尺寸自动线 Instance { get; } = new Woofer弯线尺寸自动线();

        /// <summary>
        /// UI callback fired near the end of each test with BE, HK, the six P values and the ten
        /// pass flags. It is invoked with ?. so an unassigned slot is skipped, and any exception it
        /// throws is swallowed.
        /// </summary>
        public Woofer弯线尺寸自动线.DelShowMeasure DelShowMeasureData;
        /// <summary>
        /// Called with the machine number and its OK and NG totals, only for machine numbers 1 to
        /// 4. It is called without a null check, so when unassigned the call throws, the per-item
        /// ClassCoil and DOE counting after it in the same try is skipped, and the exception is
        /// logged.
        /// </summary>
        public Woofer弯线尺寸自动线.DelShowYield DelShowColidNoYield;
        /// <summary>
        /// Both of these receive the shared ClassCoil and ClassDOECount instances after every
        /// counting attempt, even one that threw, because they are invoked outside that try.
        /// </summary>
        public Woofer弯线尺寸自动线.DelShowCoil DelShowColid;
        public Woofer弯线尺寸自动线.DelShowDOECount DelShowDoe;
        /// <summary>
        /// Start and end stamps from HALCON CountSeconds, in seconds, reused by every timed section
        /// of the test.
        /// </summary>
        HTuple CountSecond1 = new HTuple(), CountSecond2 = new HTuple();
        /// <summary>
        /// Elapsed milliseconds of the most recent timed section with two decimals; for example,
        /// 0.0123 s becomes "12.30ms". Each section overwrites it, so after a full test it holds
        /// the display-callback section.
        /// </summary>
        public string time = "0";
        /// <summary>
        /// PPd carries six values in P1–P6 order and m_res ten flags in the slot order set up in
        /// the test method.
        /// </summary>
        public delegate void DelShowMeasure(double BE, double HK, double[] PPd, bool[] m_res);
        public delegate void DelShowYield(int coilNo, double countOK, double countNG);
        public delegate void DelShowCoil(ClassCoil coil);

        public delegate void DelShowDOECount(ClassDOECount coil);

        private Woofer弯线尺寸自动线()
        {
        }

        /// <summary>
        /// Returns ErrorCode.Success when every slot passes, ErrorCode.NG otherwise, or
        /// ErrorCode.未收到产品 when the presence tool fails. Each item runs in its own try, so an
        /// exception marks only that slot and the overall flag, and later items still run.
        /// </summary>
        public int Woofer弯线尺寸测试()
        {
            #region 方法内参数
            //测距误差修正
            double disPixEquivalent = ConfigManager.Instance.ConfigSave.PixelAccuracy;
            // isAllOk starts true and is only ever cleared, so a single failing slot makes the
            // whole run NG.
            bool isAllOk = true;
            // Slot order: 0 BE, 1 HK, 2–7 P1–P6, 8 and 9 the two region checks (counted later as
            // Loop1 and Loop2). Every slot starts passing and is only switched to false.
            bool[] m_res = new bool[10] { true, true, true, true, true, true, true, true, true, true };
            // Starts at -1 and is incremented before each item, so the first item writes slot 0.
            // Each path must advance it exactly once per item to keep later slots aligned.
            int number = -1;
            double BE = 0;
            double HK = 0;

            // PPd holds P1–P6 in millimetres and stays 0 for an item that could not be measured.
            double[] PPd = new double[6];
            // Fixed amounts added to each P value after rounding; for example, P1 gets -0.129 and
            // P2 gets nothing.
            double[] PPdd = new double[6] { -0.129, 0, -0.041, -0.134, 0.019, 0.012};

            #endregion
            #region 
            // Times the vision job only. The tools fetched below carry this run's results, so they
            // are read after JobExe.
            HOperatorSet.CountSeconds(out CountSecond1);
            VisionJob visionJob = ConfigVision.GetVisionJobByName("woofer弯线尺寸");
            VisionHandle.Instance.JobExe(visionJob);
            HOperatorSet.CountSeconds(out CountSecond2);
            time = ((CountSecond2 - CountSecond1) * 1000).TupleString("0.2f") + "ms";
            VisionTool visionToolRF = ConfigVision.GetVisionToolByName(visionJob, "有无");
            // Without a success from the presence tool nothing is measured. After a 30 ms pause
            // the server gets "NA", and the method returns before any counting, CSV, snapshot or
            // display.
            if (visionToolRF.IsSuccess == false)
            {
                Thread.Sleep(30);
                ServerHandal.Instance.ServerSend("RFID", "NA");
                return (int)ErrorCode.未收到产品;
            }
            // Starts timing the measurements and both region checks; the end stamp is taken just
            // before the CSV section.
            HOperatorSet.CountSeconds(out CountSecond1);
            #region B-E
            VisionTool visionToolB = AutoMachineDAL.ConfigVision.GetVisionToolByName(visionJob, "B");
            VisionTool visionToolE = AutoMachineDAL.ConfigVision.GetVisionToolByName(visionJob, "E");

            #region 6.2
            //B-E
            try
            {
                number++;
                // Both edge tools must succeed; otherwise slot 0 fails and BE is reported as 0.
                if (visionToolB.IsSuccess && visionToolE.IsSuccess)
                {
                    HTuple BEdistance, BEA;
                    // With point_to_point, DistanceCc returns the smallest distance between the
                    // two contours in pixels.
                    HOperatorSet.DistanceCc(visionToolB.outLine, visionToolE.outLine, "point_to_point", out BEdistance, out BEA);
                    // Converted to millimetres and shifted by -0.164. Example at 0.02 mm/px with
                    // 531 px: 10.62 − 0.164 = 10.456, which is below 10.46, so BE fails.
                    BE = BEdistance * disPixEquivalent + -0.164;
                    BE = Math.Abs(BE); BE = Math.Round(BE, 3);
                    // Passes from 10.46 to 10.54 inclusive. The same limits appear as text in the
                    // CSV header and must be changed together.
                    if (BE > 10.54 || BE < 10.46)
                    {
                        isAllOk &= false;
                        m_res[number] = false;
                    }
                    // Drawn at a fixed window position, green when the slot passes and red when it
                    // fails.
                    visionJob.hwim.DispMessage("BE:" + BE, 400, 2500, 20, m_res[number] ? Color.LimeGreen : Color.Red);
                }
                else
                {
                    isAllOk = false;
                    m_res[number] = false;
                    BE = 0;
                }
            }
            catch
            {
                isAllOk = false;
                m_res[number] = false;
                BE = 0;
            }
            #endregion

            #region 6.1A HK
            //H-K
            VisionTool visionToolH = AutoMachineDAL.ConfigVision.GetVisionToolByName(visionJob, "H");
            VisionTool visionToolK = AutoMachineDAL.ConfigVision.GetVisionToolByName(visionJob, "K");
            try
            {
                number++;
                // Needs both H and K; the K tool is also the reference for P1 and P4 below.
                if (visionToolH.IsSuccess && visionToolK.IsSuccess)
                {
                    HTuple HKdistance, HKA;
                    HOperatorSet.DistanceCc(visionToolH.outLine, visionToolK.outLine, "point_to_point", out HKdistance, out HKA);
                    // Same conversion as BE with a -0.304 shift. Example: 1275 px at 0.02 mm/px
                    // gives 25.5 − 0.304 = 25.196, under 25.243, so HK fails.
                    HK = HKdistance * disPixEquivalent + -0.304;
                    HK = Math.Abs(HK); HK = Math.Round(HK, 3);//测量HK值
                    // Passes from 25.243 to 25.343 inclusive, matching the HK header label.
                    if (HK > 25.343 || HK < 25.243)
                    {
                        isAllOk &= false;
                        m_res[number] = false;
                    }
                    visionJob.hwim.DispMessage("HK:" + HK, 1000, 2500, 20, m_res[number] ? Color.LimeGreen : Color.Red);
                }
                else
                {
                    isAllOk = false;
                    m_res[number] = false;
                    HK = 0;
                }
            }
            catch
            {
                isAllOk = false;
                m_res[number] = false;
                HK = 0;
            }
            #endregion

            #region P1d – P6d
            VisionTool visionToolA = ConfigVision.GetVisionToolByName(visionJob, "中心点");
            VisionTool visionToolMiddle = AutoMachineDAL.ConfigVision.GetVisionToolByName(visionJob, "中心线");
            VisionTool visionToolAcp = ConfigVision.GetVisionToolByName(visionJob, "采集");
            VisionTool visionToolAA = ConfigVision.GetVisionToolByName(visionJob, "旋转");
            VisionTool visionToolUp = ConfigVision.GetVisionToolByName(visionJob, "上卡尺");
            VisionTool visionToolDown = ConfigVision.GetVisionToolByName(visionJob, "下卡尺");
            VisionTool visionToolP1 = ConfigVision.GetVisionToolByName(visionJob, "P1");
            VisionTool visionToolP2 = ConfigVision.GetVisionToolByName(visionJob, "P2");
            VisionTool visionToolP3 = ConfigVision.GetVisionToolByName(visionJob, "P3");
            VisionTool visionToolP4 = ConfigVision.GetVisionToolByName(visionJob, "P4");
            VisionTool visionToolP5 = ConfigVision.GetVisionToolByName(visionJob, "P5");
            VisionTool visionToolP6 = ConfigVision.GetVisionToolByName(visionJob, "P6");


            #region P1
            // P1–P6 need both the center point and the center line. If either fails, slots 2–7 are
            // all marked NG, PPd stays at zero, and number jumps six so the region checks still
            // land in slots 8 and 9.
            if (visionToolA.IsSuccess && visionToolMiddle.IsSuccess)
            {
                HTuple hv_MovePara;
                HOperatorSet.TupleRad(90, out hv_MovePara);
                HTuple hv_HomMat2D;
                // Rigid rotation about the center point that takes the center line's angle to 0.
                // Afterwards the line runs along the column axis, so row differences measure
                // across it and column differences along it.
                HOperatorSet.VectorAngleToRigid(visionToolA.outRow, visionToolA.outColumn, visionToolMiddle.outAngle, visionToolA.outRow, visionToolA.outColumn, 0, out hv_HomMat2D);
                HObject ho_Line1;//上下卡尺对齐后
                // The rotated center line is only drawn in blue and released at once; the
                // measurements use hv_HomMat2D directly.
                HOperatorSet.AffineTransContourXld(visionToolMiddle.outLine, out ho_Line1, hv_HomMat2D);
                visionJob.hwim.DispObj(ho_Line1, Color.Blue);
                ho_Line1.Dispose();
                try
                {
                    number++;
                    if (visionToolP1.IsSuccess && visionToolK.IsSuccess)
                    {

                        // Column gap between the centroids of the P1 and K contours after
                        // rotation, that is, the distance along the center line.
                        HTuple P1distance = DistanceLL(visionToolP1.outLine, visionToolK.outLine, hv_HomMat2D, false);
                        // Rounded millimetres plus PPdd[0]. Example: 540 px at 0.02 mm/px gives
                        // 10.8 − 0.129 = 10.671, inside 10.6–10.9, so P1 passes.
                        PPd[0] = Math.Round(P1distance.D * disPixEquivalent,3) + PPdd[0];
                        if (PPd[0] < 10.6 || PPd[0] > 10.9)
                        {
                            isAllOk = false;
                            m_res[number] = false;
                        }
                        // The label is placed at the P1 tool's center row and column.
                        visionJob.hwim.DispMessage("P1:" + PPd[0], visionToolP1.outCenterRow, visionToolP1.outCenterColumn, m_res[number] ? Color.LimeGreen : Color.Red);

                    }
                    else
                    {
                        isAllOk = false;
                        m_res[number] = false;
                        PPd[0] = 0;
                    }
                }
                catch
                {
                    isAllOk = false;
                    m_res[number] = false;
                    PPd[0] = 0;
                }

                #endregion
                #region P2
                try
                {
                    number++;
                    if (visionToolP2.IsSuccess && visionToolDown.IsSuccess)
                    {
                        HTuple P2distance = DistanceLL(visionToolP2.outLine, visionToolDown.outLine, hv_HomMat2D, true);
                        // The value kept for P2 is the perpendicular pixel distance from the P2
                        // tool's center to the infinite line through the lower caliper's two end
                        // points, as returned by DistancePl.
                        HOperatorSet.DistancePl(visionToolP2.outCenterRow, visionToolP2.outCenterColumn, visionToolDown.outRow, visionToolDown.outColumn,
                            visionToolDown.outRow2, visionToolDown.outColumn2, out P2distance);//勿改
                        // PPdd[1] is 0, so P2 is just the rounded millimetre value, accepted from
                        // 1.76 to 2.06.
                        PPd[1] = Math.Round(P2distance.D * disPixEquivalent, 3) + PPdd[1];
                        if (PPd[1] < 1.76 || PPd[1] > 2.06)
                        {
                            isAllOk = false;
                            m_res[number] = false;
                        }
                        visionJob.hwim.DispMessage("P2:" + PPd[1], visionToolP2.outCenterRow, visionToolP2.outCenterColumn, m_res[number] ? Color.LimeGreen : Color.Red);

                    }
                    else
                    {
                        isAllOk = false;
                        m_res[number] = false;
                        PPd[1] = 0;
                    }

                }
                catch
                {
                    isAllOk = false;
                    m_res[number] = false;
                    PPd[1] = 0;
                }
                #endregion
                #region P3

                try
                {
                    number++;
                    if (visionToolP3.IsSuccess && visionToolDown.IsSuccess)
                    {

                        // P3 is measured the same way against the lower caliper line, offset by
                        // -0.041 and accepted from 1.70 to 2.00.
                        HTuple P3distance = DistanceLL(visionToolP3.outLine, visionToolDown.outLine, hv_HomMat2D, true);
                        HOperatorSet.DistancePl(visionToolP3.outCenterRow, visionToolP3.outCenterColumn, visionToolDown.outRow, visionToolDown.outColumn,
                            visionToolDown.outRow2, visionToolDown.outColumn2, out P3distance);//勿改
                        PPd[2] = Math.Round(P3distance.D * disPixEquivalent, 3) + PPdd[2];
                        if (PPd[2] < 1.70 || PPd[2] > 2.00)
                        {
                            isAllOk = false;
                            m_res[number] = false;
                        }
                        visionJob.hwim.DispMessage("P3:" + PPd[2], visionToolP3.outCenterRow, visionToolP3.outCenterColumn, m_res[number] ? Color.LimeGreen : Color.Red);

                    }
                    else
                    {
                        isAllOk = false;
                        m_res[number] = false;
                        PPd[2] = 0;
                    }

                }
                catch
                {
                    isAllOk = false;
                    m_res[number] = false;
                    PPd[2] = 0;
                }
                #endregion
                #region P4
                try
                {
                    number++;
                    if (visionToolP4.IsSuccess && visionToolK.IsSuccess)
                    {

                        // P4 is the column gap to the K contour like P1, offset by -0.134, with
                        // the same 10.6–10.9 window.
                        HTuple P4distance = DistanceLL(visionToolP4.outLine, visionToolK.outLine, hv_HomMat2D, false);
                        PPd[3] = Math.Round(P4distance.D * disPixEquivalent, 3) + PPdd[3];
                        if (PPd[3] < 10.6 || PPd[3] > 10.9)
                        {
                            isAllOk = false;
                            m_res[number] = false;
                        }
                        visionJob.hwim.DispMessage("P4:" + PPd[3], visionToolP4.outCenterRow, visionToolP4.outCenterColumn, m_res[number] ? Color.LimeGreen : Color.Red);
                    }
                    else
                    {
                        isAllOk = false;
                        m_res[number] = false;
                        PPd[3] = 0;
                    }


                }
                catch
                {
                    isAllOk = false;
                    m_res[number] = false;
                    PPd[3] = 0;
                }
                #endregion
                #region P5
                try
                {
                    number++;
                    if (visionToolP5.IsSuccess && visionToolUp.IsSuccess)
                    {

                        // P5 and P6 measure to the upper caliper line instead of the lower one.
                        // Their offsets are 0.019 and 0.012, and they use the same windows as P2
                        // and P3.
                        HTuple P5distance = DistanceLL(visionToolP5.outLine, visionToolUp.outLine, hv_HomMat2D, true);
                        HOperatorSet.DistancePl(visionToolP5.outCenterRow, visionToolP5.outCenterColumn, visionToolUp.outRow, visionToolUp.outColumn,
                            visionToolUp.outRow2, visionToolUp.outColumn2, out P5distance);//勿改
                        PPd[4] = Math.Round(P5distance.D * disPixEquivalent, 3) + PPdd[4];
                        if (PPd[4] < 1.76 || PPd[4] > 2.06)
                        {
                            isAllOk = false;
                            m_res[number] = false;
                        }
                        visionJob.hwim.DispMessage("P5:" + PPd[4], visionToolP5.outCenterRow, visionToolP5.outCenterColumn, m_res[number] ? Color.LimeGreen : Color.Red);

                    }
                    else
                    {
                        isAllOk = false;
                        m_res[number] = false;
                        PPd[4] = 0;
                    }

                }
                catch
                {
                    isAllOk = false;
                    m_res[number] = false;
                    PPd[4] = 0;
                }
                #endregion
                #region P6
                try
                {
                    number++;
                    if (visionToolP6.IsSuccess && visionToolUp.IsSuccess)
                    {

                        HTuple P6distance = DistanceLL(visionToolP6.outLine, visionToolUp.outLine, hv_HomMat2D, true);
                        HOperatorSet.DistancePl(visionToolP6.outCenterRow, visionToolP6.outCenterColumn, visionToolUp.outRow, visionToolUp.outColumn,
                            visionToolUp.outRow2, visionToolUp.outColumn2, out P6distance);//勿改
                        PPd[5] = Math.Round(P6distance.D * disPixEquivalent, 3) + PPdd[5];
                        if (PPd[5] < 1.70 || PPd[5] > 2.00)
                        {
                            isAllOk = false;
                            m_res[number] = false;
                        }
                        visionJob.hwim.DispMessage("P6:" + PPd[5], visionToolP6.outCenterRow, visionToolP6.outCenterColumn, m_res[number] ? Color.LimeGreen : Color.Red);

                    }
                    else
                    {
                        isAllOk = false;
                        m_res[number] = false;
                        PPd[5] = 0;
                    }
                }
                catch
                {
                    isAllOk = false;
                    m_res[number] = false;
                    PPd[5] = 0;
                }
                #endregion
            }
            else
            {
                isAllOk = false;
                m_res[2] = false;
                m_res[3] = false;
                m_res[4] = false;
                m_res[5] = false;
                m_res[6] = false;
                m_res[7] = false;
                number += 6;

            }
            #endregion
            #region 引脚区域
            // Slot 8 compares bright pixels inside two quadrilaterals, one above and one below the
            // center point.
            number++;
            // Declared outside the try because the next block rotates its regions with it. If this
            // try throws before the VectorAngleToRigid below, the next block receives this empty
            // tuple.
            HTuple HomMat2D1 = new HTuple();
            try
            {
                // Corners are millimetre offsets from the center point converted to pixels; for
                // example, at 0.02 mm/px, 15.18 mm becomes 759 columns to the right. The lower
                // shape mirrors the upper one in rows and shares its columns, and both are laid
                // out in image axes without rotation.
                double[] upColumns =
                {
                    visionToolA.outColumn.D + 15.18 / disPixEquivalent,
                    visionToolA.outColumn.D + 15.96 / disPixEquivalent,
                    visionToolA.outColumn.D + 15.33 / disPixEquivalent,
                    visionToolA.outColumn.D + 14.60 / disPixEquivalent
                };
                double[] upRows =
                {
                    visionToolA.outRow.D - 6.24 / disPixEquivalent,
                    visionToolA.outRow.D - 5.79 / disPixEquivalent,
                    visionToolA.outRow.D - 4.72 / disPixEquivalent,
                    visionToolA.outRow.D - 5.16 / disPixEquivalent
                };
                double[] downColumns =
                {
                    visionToolA.outColumn.D + 15.18 / disPixEquivalent,
                    visionToolA.outColumn.D + 15.96 / disPixEquivalent,
                    visionToolA.outColumn.D + 15.33 / disPixEquivalent,
                    visionToolA.outColumn.D + 14.60 / disPixEquivalent
                };
                double[] downRows =
                {
                    visionToolA.outRow.D + 6.24 / disPixEquivalent,
                    visionToolA.outRow.D + 5.79 / disPixEquivalent,
                    visionToolA.outRow.D + 4.72 / disPixEquivalent,
                    visionToolA.outRow.D + 5.16 / disPixEquivalent
                };
                HObject lineup, linedown, Ass, Ass2;
                // GenRegionLine draws one segment per index, from corner i to corner i+1, with the
                // last segment wrapping back to corner 0. The result is a closed four-sided
                // outline.
                HOperatorSet.GenRegionLine(out lineup, new HTuple(upRows[0]).TupleConcat(upRows[1]).TupleConcat(upRows[2]).TupleConcat(upRows[3])
                    , new HTuple(upColumns[0]).TupleConcat(upColumns[1]).TupleConcat(upColumns[2]).TupleConcat(upColumns[3])
                    , new HTuple(upRows[1]).TupleConcat(upRows[2]).TupleConcat(upRows[3]).TupleConcat(upRows[0])
                    , new HTuple(upColumns[1]).TupleConcat(upColumns[2]).TupleConcat(upColumns[3]).TupleConcat(upColumns[0]));
                HOperatorSet.GenRegionLine(out linedown, new HTuple(downRows[0]).TupleConcat(downRows[1]).TupleConcat(downRows[2]).TupleConcat(downRows[3])
                    , new HTuple(downColumns[0]).TupleConcat(downColumns[1]).TupleConcat(downColumns[2]).TupleConcat(downColumns[3])
                    , new HTuple(downRows[1]).TupleConcat(downRows[2]).TupleConcat(downRows[3]).TupleConcat(downRows[0])
                    , new HTuple(downColumns[1]).TupleConcat(downColumns[2]).TupleConcat(downColumns[3]).TupleConcat(downColumns[0]));
                // Global HALCON setting: regions are no longer clipped to the image size, and this
                // stays in effect for later operators in the process.
                HOperatorSet.SetSystem("clip_region", "false");

                // Rotation about the center point from 0 to the center-line angle, the reverse of
                // hv_HomMat2D. Only the next block uses it.
                HOperatorSet.VectorAngleToRigid(visionToolA.outRow, visionToolA.outColumn, 0,
                                                                visionToolA.outRow, visionToolA.outColumn, visionToolMiddle.outAngle, out HomMat2D1);

                // Union1 merges the four segments, and the convex shape transform turns the
                // outline into the filled convex hull of the quadrilateral.
                HOperatorSet.Union1(lineup, out lineup);
                HOperatorSet.ShapeTrans(lineup, out Ass, "convex");

                #region  对ready
                HTuple A1, A2, Aarea;
                HOperatorSet.AreaCenter(Ass, out Aarea, out A1, out A2);
                HTuple Phi;
                HOperatorSet.OrientationRegion(Ass, out Phi);
                HTuple hv_HomMat2D1;
                // Rotates the hull about its own centroid by its orientation so its main axis lies
                // along the columns. The dilations below then grow it along and across that axis
                // instead of along the image axes.
                HOperatorSet.VectorAngleToRigid(A1, A2, Phi, A1, A2, 0, out hv_HomMat2D1);
                HOperatorSet.AffineTransRegion(Ass, out Ass, hv_HomMat2D1, "nearest_neighbor");
                #endregion
                HObject Eas;
                // DilationRectangle1 takes width, then height. Eas is the hull stretched 100 px
                // along its axis, and Ass is the hull thickened 10 px across it. Eas must be built
                // before Ass is overwritten.
                HOperatorSet.DilationRectangle1(Ass, out Eas, 100, 1);
                HOperatorSet.DilationRectangle1(Ass, out Ass, 1, 10);

                #region 回对
                HTuple HomMat2D;
                // The reverse rotation about the same centroid puts both grown regions back in
                // image position.
                HOperatorSet.VectorAngleToRigid(A1, A2, 0,
                                         A1, A2, Phi, out HomMat2D);
                HOperatorSet.AffineTransRegion(Ass, out Ass, HomMat2D, "nearest_neighbor");

                HOperatorSet.AffineTransRegion(Eas, out Eas, HomMat2D, "nearest_neighbor");
                #endregion

                #region 检测P1/P3
                HObject objectP1Out;
                // P1area counts pixels from 150 to 255 inside the upper thickened region; fewer
                // than 1000 fails slot 8.
                HOperatorSet.ReduceDomain(visionToolAcp.outImage, Ass, out objectP1Out);
                HObject hv_imageBIn;
                HOperatorSet.Threshold(objectP1Out, out hv_imageBIn, 150, 255);
                HTuple P1area, P1row, P1column;
                HOperatorSet.AreaCenter(hv_imageBIn, out P1area, out P1row, out P1column);
                #endregion
                #region 检测P4/P6
                HOperatorSet.Union1(linedown, out linedown);
                HOperatorSet.ShapeTrans(linedown, out Ass2, "convex");
                #region  对ready
                HTuple B1, B2, Barea;
                HOperatorSet.AreaCenter(Ass2, out Barea, out B1, out B2);
                // Phi is reused, so from here on it holds the lower region's orientation, and
                // HomMat2D is rebuilt from it for the return rotation.
                HOperatorSet.OrientationRegion(Ass2, out Phi);
                HTuple hv_HomMat2Db;
                HOperatorSet.VectorAngleToRigid(B1, B2, Phi, B1, B2, 0, out hv_HomMat2Db);
                HOperatorSet.AffineTransRegion(Ass2, out Ass2, hv_HomMat2Db, "nearest_neighbor");
                #endregion
                HObject Eass;
                HOperatorSet.DilationRectangle1(Ass2, out Eass, 100, 1);
                HOperatorSet.DilationRectangle1(Ass2, out Ass2, 1, 10);

                #region 回对
                HOperatorSet.VectorAngleToRigid(B1, B2, 0,
                                        B1, B2, Phi, out HomMat2D);
                HOperatorSet.AffineTransRegion(Ass2, out Ass2, HomMat2D, "nearest_neighbor");

                HOperatorSet.AffineTransRegion(Eass, out Eass, HomMat2D, "nearest_neighbor");
                #endregion
                HObject OutP6;
                HOperatorSet.ReduceDomain(visionToolAcp.outImage, Ass2, out OutP6);
                HObject im_bin1;
                HOperatorSet.Threshold(OutP6, out im_bin1, 150, 255);
                HTuple P6area, P6row, P6column;
                HOperatorSet.AreaCenter(im_bin1, out P6area, out P6row, out P6column);
                #endregion
                HObject PD1a, PD1E;

                // The upper and lower results are merged in pairs so one threshold covers both:
                // PD1a holds the thickened regions and PD1E the stretched ones.
                HOperatorSet.ConcatObj(Ass, Ass2, out PD1a);
                HOperatorSet.Union1(PD1a, out PD1a);
                HOperatorSet.ConcatObj(Eas, Eass, out PD1E);
                HOperatorSet.Union1(PD1E, out PD1E);
                HObject RIN;
                HOperatorSet.ReduceDomain(visionToolAcp.outImage, PD1a, out RIN);
                HObject RIN2;
                HOperatorSet.ReduceDomain(visionToolAcp.outImage, PD1E, out RIN2);
                visionJob.hwim.DispObj(PD1a, Color.Blue);
                HObject ob, ob1; HTuple P1d, P1f, P1g;

                HOperatorSet.Threshold(RIN, out ob1, 150, 255);
                HOperatorSet.Threshold(RIN2, out ob, 150, 255); HTuple P6d, P6f, P6g;
                // P1d is the bright area inside the thickened pair and P6d the bright area inside
                // the stretched pair; the row and column outputs are not used.
                HOperatorSet.AreaCenter(ob1, out P1d, out P1f, out P1g); HOperatorSet.AreaCenter(ob, out P6d, out P6f, out P6g);
                HObject objectOut;
                // Bright pixels found only in the stretched pair are drawn in red for the
                // operator.
                HOperatorSet.Difference(ob, ob1, out objectOut);
                visionJob.hwim.DispObj(ob1, Color.LimeGreen);
                visionJob.hwim.DispObj(objectOut, Color.Red);
                visionJob.hwim.DispObj(PD1E, Color.Orange);


                // Slot 8 fails when the stretched pair holds more bright pixels than the thickened
                // pair, for example 4200 against 3900; equal areas pass.
                if (P1d.D < P6d.D)
                {
                    isAllOk = false;
                    m_res[number] = false;
                }
                // The slot also fails when either thickened region alone has fewer than 1000
                // bright pixels.
                if (P1area.D < 1000 || P6area.D < 1000)
                {
                    isAllOk = false;
                    m_res[number] = false;
                }
                lineup.Dispose(); linedown.Dispose(); Ass.Dispose(); Ass2.Dispose();
                Eas.Dispose(); Eass.Dispose(); PD1a.Dispose(); PD1E.Dispose();
                RIN.Dispose(); RIN2.Dispose(); ob1.Dispose(); ob.Dispose(); objectOut.Dispose();
                objectP1Out.Dispose(); hv_imageBIn.Dispose(); OutP6.Dispose(); im_bin1.Dispose();
            }
            catch
            {
                isAllOk = false;
                m_res[number] = false;
            }
            #endregion

            #region 引脚缺料
            // Slot 9 looks for bright pixels lying on a set of drawn lines inside two outlined
            // areas near the center point, after the layout is rotated to the center-line angle.
            number++;
            try
            {
                // Thirteen points given as millimetre offsets from the center point. yaw_min_m5
                // holds their columns and xaw_min_m5 their rows.
                double[] yaw_min_m5 =
                {
                    visionToolA.outColumn.D + 3.08 / disPixEquivalent,
                    visionToolA.outColumn.D + 2.16 / disPixEquivalent,
                    visionToolA.outColumn.D + 2.16 / disPixEquivalent,
                    visionToolA.outColumn.D + 1.40 / disPixEquivalent,
                    visionToolA.outColumn.D + 1.40 / disPixEquivalent,
                    visionToolA.outColumn.D + 3.08 / disPixEquivalent,
                    visionToolA.outColumn.D + 2.16 / disPixEquivalent,
                    visionToolA.outColumn.D + 2.16 / disPixEquivalent,
                    visionToolA.outColumn.D + 1.40 / disPixEquivalent,
                    visionToolA.outColumn.D + 1.40 / disPixEquivalent,
                    visionToolA.outColumn.D + 1.87 / disPixEquivalent,
                    visionToolA.outColumn.D + 1.61 / disPixEquivalent,
                    visionToolA.outColumn.D + 1.75 / disPixEquivalent
                };
                // Points 5–9 repeat points 0–4 with their row offsets negated, which mirrors them
                // across the center row. Points 10–12 form a small triangle on the positive-row
                // side.
                double[] xaw_min_m5 =
                {
                    visionToolA.outRow.D + 5.96 / disPixEquivalent,
                    visionToolA.outRow.D + 6.20 / disPixEquivalent,
                    visionToolA.outRow.D + 6.88 / disPixEquivalent,
                    visionToolA.outRow.D + 5.96 / disPixEquivalent,
                    visionToolA.outRow.D + 6.88 / disPixEquivalent,
                    visionToolA.outRow.D + -5.96 / disPixEquivalent,
                    visionToolA.outRow.D + -6.20 / disPixEquivalent,
                    visionToolA.outRow.D + -6.88 / disPixEquivalent,
                    visionToolA.outRow.D + -5.96 / disPixEquivalent,
                    visionToolA.outRow.D + -6.88 / disPixEquivalent,
                    visionToolA.outRow.D + 5.89 / disPixEquivalent,
                    visionToolA.outRow.D + 6.08 / disPixEquivalent,
                    visionToolA.outRow.D + 6.08 / disPixEquivalent
                };

                HObject Ass1, ho_Line111, ho_Line1A;
                // Polyline from point 0 through 1 to 2.
                HOperatorSet.GenRegionLine(out Ass1, new HTuple(xaw_min_m5[0]).TupleConcat(xaw_min_m5[1])
                    , new HTuple(yaw_min_m5[0]).TupleConcat(yaw_min_m5[1])
                    , new HTuple(xaw_min_m5[1]).TupleConcat(xaw_min_m5[2])
                    , new HTuple(yaw_min_m5[1]).TupleConcat(yaw_min_m5[2]));
                // Two segments, from point 4 to the midpoint of points 4 and 3, then on to point
                // 3. The midpoint only splits the segment; for example, rows 100 and 60 give a
                // midpoint row of 80.
                HOperatorSet.GenRegionLine(out ho_Line111, new HTuple(xaw_min_m5[4]).TupleConcat((xaw_min_m5[4] + xaw_min_m5[3]) / 2)
                    , new HTuple(yaw_min_m5[4]).TupleConcat((yaw_min_m5[4] + yaw_min_m5[3]) / 2)
                    , new HTuple((xaw_min_m5[4] + xaw_min_m5[3]) / 2).TupleConcat(xaw_min_m5[3])
                    , new HTuple((yaw_min_m5[4] + yaw_min_m5[3]) / 2).TupleConcat(yaw_min_m5[3]));
                HObject ho_Line2, ho_Line3;
                // Mirror of the first polyline, from point 5 through 6 to 7.
                HOperatorSet.GenRegionLine(out ho_Line2, new HTuple(xaw_min_m5[5]).TupleConcat(xaw_min_m5[6])
                    , new HTuple(yaw_min_m5[5]).TupleConcat(yaw_min_m5[6])
                    , new HTuple(xaw_min_m5[6]).TupleConcat(xaw_min_m5[7])
                    , new HTuple(yaw_min_m5[6]).TupleConcat(yaw_min_m5[7]));
                // Mirror of the split segment, running between points 9 and 8.
                HOperatorSet.GenRegionLine(out ho_Line3, new HTuple(xaw_min_m5[9]).TupleConcat((xaw_min_m5[9] + xaw_min_m5[8]) / 2)
                    , new HTuple(yaw_min_m5[9]).TupleConcat((yaw_min_m5[9] + yaw_min_m5[8]) / 2)
                    , new HTuple((xaw_min_m5[9] + xaw_min_m5[8]) / 2).TupleConcat(xaw_min_m5[8])
                    , new HTuple((yaw_min_m5[9] + yaw_min_m5[8]) / 2).TupleConcat(yaw_min_m5[8]));
                HObject ho_Line51, ho_Line52, ho_Line53;
                // These three segments close the triangle formed by points 10, 11 and 12.
                HOperatorSet.GenRegionLine(out ho_Line51, new HTuple(xaw_min_m5[10])
                    , new HTuple(yaw_min_m5[10])
                    , new HTuple(xaw_min_m5[11])
                    , new HTuple(yaw_min_m5[11]));
                HOperatorSet.GenRegionLine(out ho_Line52, new HTuple(xaw_min_m5[11])
                    , new HTuple(yaw_min_m5[11])
                    , new HTuple(xaw_min_m5[12])
                    , new HTuple(yaw_min_m5[12]));
                HOperatorSet.GenRegionLine(out ho_Line53, new HTuple(xaw_min_m5[12])
                    , new HTuple(yaw_min_m5[12])
                    , new HTuple(xaw_min_m5[10]) 
                    , new HTuple(yaw_min_m5[10]));
                HObject ho_Edge1, ho_Edge2;
                // Closed outline 0→1→2→3→midpoint→4→0 around the first group of points; FillUp
                // later turns it into a solid mask.
                HOperatorSet.GenRegionLine(out ho_Edge1, new HTuple(xaw_min_m5[0]).TupleConcat(xaw_min_m5[1]).TupleConcat(xaw_min_m5[2]).TupleConcat(xaw_min_m5[3]).TupleConcat((xaw_min_m5[3] + xaw_min_m5[4]) / 2).TupleConcat(xaw_min_m5[4])
                    , new HTuple(yaw_min_m5[0]).TupleConcat(yaw_min_m5[1]).TupleConcat(yaw_min_m5[2]).TupleConcat(yaw_min_m5[3]).TupleConcat((yaw_min_m5[3] + yaw_min_m5[4]) / 2).TupleConcat(yaw_min_m5[4])
                    , new HTuple(xaw_min_m5[1]).TupleConcat(xaw_min_m5[2]).TupleConcat(xaw_min_m5[3]).TupleConcat((xaw_min_m5[3] + xaw_min_m5[4]) / 2).TupleConcat(xaw_min_m5[4]).TupleConcat(xaw_min_m5[0])
                    , new HTuple(yaw_min_m5[1]).TupleConcat(yaw_min_m5[2]).TupleConcat(yaw_min_m5[3]).TupleConcat((yaw_min_m5[3] + yaw_min_m5[4]) / 2).TupleConcat(yaw_min_m5[4]).TupleConcat(yaw_min_m5[0]));
                // The same closed outline for the mirrored points 5–9.
                HOperatorSet.GenRegionLine(out ho_Edge2, new HTuple(xaw_min_m5[5]).TupleConcat(xaw_min_m5[6]).TupleConcat(xaw_min_m5[7]).TupleConcat(xaw_min_m5[8]).TupleConcat((xaw_min_m5[8] + xaw_min_m5[9]) / 2).TupleConcat(xaw_min_m5[9])
                    , new HTuple(yaw_min_m5[5]).TupleConcat(yaw_min_m5[6]).TupleConcat(yaw_min_m5[7]).TupleConcat(yaw_min_m5[8]).TupleConcat((yaw_min_m5[8] + yaw_min_m5[9]) / 2).TupleConcat(yaw_min_m5[9])
                    , new HTuple(xaw_min_m5[6]).TupleConcat(xaw_min_m5[7]).TupleConcat(xaw_min_m5[8]).TupleConcat((xaw_min_m5[8] + xaw_min_m5[9]) / 2).TupleConcat(xaw_min_m5[9]).TupleConcat(xaw_min_m5[5])
                    , new HTuple(yaw_min_m5[6]).TupleConcat(yaw_min_m5[7]).TupleConcat(yaw_min_m5[8]).TupleConcat((yaw_min_m5[8] + yaw_min_m5[9]) / 2).TupleConcat(yaw_min_m5[9]).TupleConcat(yaw_min_m5[5]));
                #region dd
                HObject ho_LineAll;
                HOperatorSet.ConcatObj(Ass1, ho_Line111, out ho_LineAll);
                HOperatorSet.ConcatObj(ho_Line2, ho_LineAll, out ho_LineAll);
                HOperatorSet.ConcatObj(ho_Line3, ho_LineAll, out ho_LineAll);
                HOperatorSet.ConcatObj(ho_Line51, ho_LineAll, out ho_LineAll);
                HOperatorSet.ConcatObj(ho_Line52, ho_LineAll, out ho_LineAll);
                HOperatorSet.ConcatObj(ho_Line53, ho_LineAll, out ho_LineAll);
                // All check lines are rotated about the center point by the center-line angle
                // using HomMat2D1 from the previous block, aligning the layout with the part.
                HOperatorSet.AffineTransRegion(ho_LineAll, out ho_LineAll, HomMat2D1, "nearest_neighbor");
                HObject RegionDilation, ImageReduced, brightRegion;
                HOperatorSet.ConcatObj(ho_Edge1, ho_Edge2, out ho_Line1A);
                // The two outlines are merged, filled solid and rotated the same way, so the mask
                // and the lines share one frame.
                HOperatorSet.Union1(ho_Line1A, out ho_Line1A);
                HOperatorSet.FillUp(ho_Line1A, out ho_Line1A);
                HOperatorSet.AffineTransRegion(ho_Line1A, out ho_Line1A, HomMat2D1, "nearest_neighbor");
                // The mask grows by a 3 px radius and keeps only pixels from 230 to 255. The
                // opening then removes bright specks and strips narrower than a radius-3 circle.
                HOperatorSet.DilationCircle(ho_Line1A, out RegionDilation, 3);
                HOperatorSet.ReduceDomain(visionToolAcp.outImage, RegionDilation, out ImageReduced);
                HOperatorSet.Threshold(ImageReduced, out brightRegion, 230, 255);
                HOperatorSet.OpeningCircle(brightRegion, out brightRegion, 3);
                #endregion

                HObject ho_Remain;
                // ho_Remain is brightRegion minus the lines, so the area gap below equals the
                // bright pixels lying on the lines.
                HOperatorSet.Difference(brightRegion, ho_LineAll, out ho_Remain);
                HTuple remainArea, remainRow, remainColumn, brightArea, brightRow, brightColumn;
                HOperatorSet.AreaCenter(ho_Remain, out remainArea, out remainRow, out remainColumn);
                HOperatorSet.AreaCenter(brightRegion, out brightArea, out brightRow, out brightColumn);
                // More than 50 bright pixels on the lines fails slot 9. Example: bright 5000 and
                // remain 4930 leave 70, so NG; remain 4960 leaves 40, so pass.
                if (Math.Abs(remainArea.D - brightArea.D) > 50)
                {
                    m_res[number] = false;
                    isAllOk = false;
                }

                visionJob.hwim.DispObj(ho_LineAll, m_res[number] ? Color.Blue : Color.Red);
                visionJob.hwim.DispObj(brightRegion, Color.LimeGreen);
                HObject defect;
                // Bright pixels outside the filled mask are only drawn in red; they do not affect
                // the result.
                HOperatorSet.Difference(brightRegion, ho_Line1A, out defect);
                visionJob.hwim.DispObj(defect, Color.Red);

                Ass1.Dispose(); ho_Line111.Dispose(); ho_Line2.Dispose(); ho_Line3.Dispose();
                ho_LineAll.Dispose(); ho_Edge1.Dispose(); ho_Edge2.Dispose(); ho_Line1A.Dispose();
                ImageReduced.Dispose(); brightRegion.Dispose(); ho_Remain.Dispose(); RegionDilation.Dispose();
                defect.Dispose(); ho_Line51.Dispose(); ho_Line52.Dispose(); ho_Line53.Dispose();
            }
            catch
            {
                isAllOk = false;
                m_res[number] = false;
            }
            #endregion
            #endregion
            #region csv
            // Ends the measurement timing started after the presence check.
            HOperatorSet.CountSeconds(out CountSecond2);
            time = ((CountSecond2 - CountSecond1) * 1000).TupleString("0.2f") + "ms";
            try
            {
                // The machine number from RFID field 绕线机号 must be an optional minus sign followed
                // by digits; anything else becomes 999, which matches no case below.
                string value = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "绕线机号").Value;
                System.Text.RegularExpressions.Regex reg =
               new System.Text.RegularExpressions.Regex("^(-?[0-9]+)$");
                int CVN;
                if (reg.IsMatch(value))
                {
                    // A digit string too large for Int32 makes Convert throw, which skips all
                    // counting in this try and is logged.
                    CVN = Convert.ToInt32(value);
                }
                else
                {
                    CVN = 999;
                }
                // Machine numbers 1–4 map to OkNumber and NgNumber slots 6–9; for example, machine
                // 3 updates index 8. Other numbers leave those totals and the yield display
                // untouched.
                switch (CVN)
                {
                    case 1:
                        if (isAllOk)
                        {
                            AutoMachineDAL.ConfigManager.Instance.ConfigSave.SaveModel.OkNumber[6]++;
                        }
                        else
                        {
                            AutoMachineDAL.ConfigManager.Instance.ConfigSave.SaveModel.NgNumber[6]++;
                        }
                        DelShowColidNoYield(CVN, AutoMachineDAL.ConfigManager.Instance.ConfigSave.SaveModel.OkNumber[6], AutoMachineDAL.ConfigManager.Instance.ConfigSave.SaveModel.NgNumber[6]); break;
                    case 2:
                        if (isAllOk)
                        {
                            AutoMachineDAL.ConfigManager.Instance.ConfigSave.SaveModel.OkNumber[7]++;
                        }
                        else
                        {
                            AutoMachineDAL.ConfigManager.Instance.ConfigSave.SaveModel.NgNumber[7]++;
                        }
                        DelShowColidNoYield(CVN, AutoMachineDAL.ConfigManager.Instance.ConfigSave.SaveModel.OkNumber[7], AutoMachineDAL.ConfigManager.Instance.ConfigSave.SaveModel.NgNumber[7]);
                        break;
                    case 3:
                        if (isAllOk)
                        {
                            AutoMachineDAL.ConfigManager.Instance.ConfigSave.SaveModel.OkNumber[8]++;
                        }
                        else
                        {
                            AutoMachineDAL.ConfigManager.Instance.ConfigSave.SaveModel.NgNumber[8]++;
                        }
                        DelShowColidNoYield(CVN, AutoMachineDAL.ConfigManager.Instance.ConfigSave.SaveModel.OkNumber[8], AutoMachineDAL.ConfigManager.Instance.ConfigSave.SaveModel.NgNumber[8]);
                        break;
                    case 4:
                        if (isAllOk)
                        {
                            AutoMachineDAL.ConfigManager.Instance.ConfigSave.SaveModel.OkNumber[9]++;
                        }
                        else
                        {
                            AutoMachineDAL.ConfigManager.Instance.ConfigSave.SaveModel.NgNumber[9]++;
                        }
                        DelShowColidNoYield(CVN, AutoMachineDAL.ConfigManager.Instance.ConfigSave.SaveModel.OkNumber[9], AutoMachineDAL.ConfigManager.Instance.ConfigSave.SaveModel.NgNumber[9]);
                        break;
                }
                // Per-item counts follow the fixed m_res order, so the names passed here must stay
                // matched to slots 0–9. AllCount follows the overall result.
                ClassCoil.Instance.GetItemCount("BE", m_res[0], CVN);
                ClassCoil.Instance.GetItemCount("HK", m_res[1], CVN);
                ClassCoil.Instance.GetItemCount("P1", m_res[2], CVN);
                ClassCoil.Instance.GetItemCount("P2", m_res[3], CVN);
                ClassCoil.Instance.GetItemCount("P3", m_res[4], CVN);
                ClassCoil.Instance.GetItemCount("P4", m_res[5], CVN);
                ClassCoil.Instance.GetItemCount("P5", m_res[6], CVN);
                ClassCoil.Instance.GetItemCount("P6", m_res[7], CVN);
                ClassCoil.Instance.GetItemCount("Loop1", m_res[8], CVN);
                ClassCoil.Instance.GetItemCount("Loop2", m_res[9], CVN);
                ClassCoil.Instance.GetItemCount("AllCount", isAllOk, CVN);
                ClassDOECount.Instance.GetItemCount("DOE", isAllOk);
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }
            // Called after the try so both displays refresh even when counting threw.
            DelShowColid?.Invoke(ClassCoil.Instance);
            DelShowDoe?.Invoke(ClassDOECount.Instance);
            HOperatorSet.CountSeconds(out CountSecond1);
            try
            {
                // Defect statistics are updated only while the In.安全光栅 input reads false;
                // otherwise this run is not counted in BadStatistics.
                if (!IOBoardHandle.Instance.InPut[In.安全光栅])
                {
                    // Totals for the current trigger rise once per run before any rate is
                    // computed, so each rate includes the current run in its denominator.
                    ConfigManager.Instance.ConfigSave.BadStatistics[AutoMachineModel.CurrentInfo.Trigger].单节总数 += 1;
                    ConfigManager.Instance.ConfigSave.BadStatistics[AutoMachineModel.CurrentInfo.Trigger].单班总数 += 1;
                    BadStatisticsData sumData = ConfigSave.GetBadStatisticsDataByName(AutoMachineModel.CurrentInfo.Trigger, "Total");
                    // Walks all ten slots. BadStatistic entry i names the defect for m_res[i], so
                    // that list needs at least ten entries in the same order; otherwise indexing
                    // throws, and the exception is logged.
                    for (int i = 0; i < m_res.Length; i++)
                    {
                        BadStatisticsData obj = ConfigSave.GetBadStatisticsDataByName(AutoMachineModel.CurrentInfo.Trigger, ConfigManager.Instance.ConfigSave.BadStatistics[AutoMachineModel.CurrentInfo.Trigger].BadStatistic[i].缺点别);
                        if (!m_res[i])
                        {
                            obj.单班NG数 += 1;
                            obj.单节NG数 += 1;
                            // Shift NG rate rounded to three places; for example, 3 NG out of 200
                            // runs gives 0.015.
                            obj.单班不良率 = Math.Round(obj.单班NG数 / ConfigManager.Instance.ConfigSave.BadStatistics[AutoMachineModel.CurrentInfo.Trigger].单班总数, 3);
                            // Once the period NG count is above its configured limit, every
                            // further NG for that item logs an alarm. The PLC alarm output is set
                            // only when AlarmActive is on.
                            if (obj.单节NG数 > obj.每节课水位)
                            {
                                // 通知警报
                                LogHelper.WriteAlarmLog(ConfigManager.Instance.ConfigSave.BadStatistics[AutoMachineModel.CurrentInfo.Trigger].BadStatistic[i].缺点别 + "单节水位超出");
                                if (ConfigManager.Instance.ConfigSave.SaveModel.AlarmActive)
                                {
                                    IOBoardHandle.Instance.SetOutPut(Out.PLC报警, true);
                                }
                            }
                        }
                    }
                    // The Total entry counts a run once when any slot failed, independent of how
                    // many slots failed.
                    if (!isAllOk)
                    {
                        sumData.单班NG数 += 1d;
                        sumData.单节NG数 += 1d;
                        sumData.单班不良率 = Math.Round(sumData.单班NG数 / ConfigManager.Instance.ConfigSave.BadStatistics[AutoMachineModel.CurrentInfo.Trigger].单班总数, 3);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
                VisionHandle.Instance.ShowVisionLog?.Invoke(ex.Message);
            }
            HOperatorSet.CountSeconds(out CountSecond2);
            time = ((CountSecond2 - CountSecond1) * 1000).TupleString("0.2f") + "ms";

            HOperatorSet.CountSeconds(out CountSecond1);
            try
            {
                // Header labels carry the pass limits as plain text and are not read back. Both
                // arrays must keep the same length and order for WriteCsv to line columns up.
                string[] str =
                    {
                        "OK/NG",
                        "FixtureNO",
                        "CaveNo",
                        "Code",
                        "Direction",
                        "CoilNO",
                        "Time",
                        "BE(10.46-10.54)",
                        "HK(25.243-25.343)",
                        "P1(10.60-10.90)",
                        "P2(1.76-2.06)",
                        "P3(1.70-2.00)",
                        "P4(10.60-10.90)",
                        "P5(1.76-2.06)",
                        "P6(1.70-2.00)"
                    };
                // Values follow the header order. CaveNo is the current trigger, and Code is read
                // from the RFID field named 序列号 followed by that trigger, so trigger 2 reads 序列号2.
                // Direction is "R" when LeftRight is true.
                string[] strs =
                    {
                        isAllOk?"OK":"NG",
                        RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "工装号").Value,
                        AutoMachineModel.CurrentInfo.Trigger.ToString(),
                        RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "序列号"+ AutoMachineModel.CurrentInfo.Trigger.ToString()).Value,
                        ConfigManager.Instance.ConfigSave.LeftRight?"R":"L",
                        RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "绕线机号").Value,
                        DateTime.Now.ToString("HH:mm:ss"),
                        BE.ToString(),
                        HK.ToString(),
                        PPd[0].ToString(),
                        PPd[1].ToString(),
                        PPd[2].ToString(),
                        PPd[3].ToString(),
                        PPd[4].ToString(),
                        PPd[5].ToString()};
                SaveHandle.Instance.WriteCsv(strs, str);
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
                VisionHandle.Instance.ShowVisionLog?.Invoke(ex.Message);
                // A CSV failure sends "ER", yet the method still sends OK or NG at the end, so the
                // receiver can get both.
                ServerHandal.Instance.ServerSend("RFID", "ER");
            }
            HOperatorSet.CountSeconds(out CountSecond2);
            time = ((CountSecond2 - CountSecond1) * 1000).TupleString("0.2f") + "ms";

            #region 图片保存杂度多线程大文件
            HOperatorSet.CountSeconds(out CountSecond1);
            // The snapshot runs on a task that is started and never awaited, so the method can
            // reply before the image is written. The timing around it covers only the task start.
            var biaojiTask = new Task(() =>
            {
                try
                {
                    string biaoji = GetSavePath.GetImageFile();
                    // An empty path skips directory creation, but GetImagePath is still called
                    // with it.
                    if (biaoji != "")
                    {
                        if (!Directory.Exists(biaoji))
                        {
                            DirectoryInfo biaojiM = Directory.CreateDirectory(biaoji);
                        }
                    }
                    string biaojiACC = GetSavePath.GetImagePath(biaoji, isAllOk);
                    visionJob.hwim.resetWindowImage();
                    // After resetWindowImage, DumpWindow writes the window contents as jpg to the
                    // GetImagePath result with "2" appended. It runs on another thread and reads
                    // the window as it is at that moment.
                    HOperatorSet.DumpWindow(visionJob.hwim.HalconID, "jpg", biaojiACC + "2");
                }
                catch (Exception ex)
                {
                    LogHelper.WriteErrorLog(ex);
                    VisionHandle.Instance.ShowVisionLog?.Invoke(ex.Message);
                    // Errors here also send "ER", possibly after the final OK or NG has already
                    // gone out.
                    ServerHandal.Instance.ServerSend("RFID", "ER");
                }
            });
            biaojiTask.Start();
            HOperatorSet.CountSeconds(out CountSecond2);
            time = ((CountSecond2 - CountSecond1) * 1000).TupleString("0.2f") + "ms";
            #endregion
            #region 显示
            HOperatorSet.CountSeconds(out CountSecond1);
            try
            {
                // Exceptions from the display callback are discarded so they cannot stop the final
                // reply below.
                DelShowMeasureData?.Invoke(BE, HK, PPd, m_res);
            }
            catch
            {
            }
            HOperatorSet.CountSeconds(out CountSecond2);
            time = ((CountSecond2 - CountSecond1) * 1000).TupleString("0.2f") + "ms";
            #region server
            // The final reply is "OK" only when every slot passed.
            if (isAllOk)
            {
                ServerHandal.Instance.ServerSend("RFID", "OK");
            }
            else
            {
                ServerHandal.Instance.ServerSend("RFID", "NG");
            }
            #endregion
            #endregion
            #endregion
            #endregion
            return isAllOk ? (int)ErrorCode.Success : (int)ErrorCode.NG;
        }

        /// <summary>
        /// Takes the centroid of each contour's points, maps both through mat2d, and returns the
        /// absolute row difference when xy is true or the absolute column difference when false.
        /// Example: rotated centroids (100, 200) and (130, 740) give 30 for true and 540 for false.
        /// </summary>
        public HTuple DistanceLL(HObject line1, HObject line2, HTuple mat2d, bool xy)
        {
            HTuple Area1, Row1, Column1;
            HTuple Area2, Row2, Column2;
            HOperatorSet.AreaCenterPointsXld(line1, out Area1, out Row1, out Column1);
            HOperatorSet.AreaCenterPointsXld(line2, out Area2, out Row2, out Column2);
            HTuple hv_TransPosy1, hv_TransPosx1, hv_TransPosy2, hv_TransPosx2;

            // Both centroids go through the same transform, so a rigid rotation keeps the distance
            // between them and only changes which axis each part of it falls on.
            HOperatorSet.AffineTransPoint2d(mat2d, Row1, Column1, out hv_TransPosy1, out hv_TransPosx1);
            HOperatorSet.AffineTransPoint2d(mat2d, Row2, Column2, out hv_TransPosy2, out hv_TransPosx2);
            HTuple distanceRow, distanceColumn;    
            HOperatorSet.TupleAbs(hv_TransPosy1 - hv_TransPosy2, out distanceRow);
            HOperatorSet.TupleAbs(hv_TransPosx1-hv_TransPosx2, out distanceColumn);
            return xy ? distanceRow : distanceColumn;
        }
    }
}
