/*
 * Runs a vision job that measures FPC position, judges four values against fixed limits and
 * records the outcome. A1, B1 and C1 are the AA1, BB1 and CC1 tool sizes converted with
 * PixelAccuracy. D is the column distance between lines B and D after rotating them so that the
 * 横向卡尺 angle becomes zero. Each value sets one flag in IsResultInspection, and any single failure
 * makes the overall result NG. Statistics, CSV, image saving and the display callback each run in
 * their own try block. A failure in one is swallowed and the later steps still run.
 */
using AutoMachineDAL;
using AutoMachineModel;
using System;
using System.IO;

namespace AutoMachineBLL
{
    public class MoudelFPC位置检测
    {
        private MoudelFPC位置检测() { }

        private static MoudelFPC位置检测 instance = new MoudelFPC位置检测();
        public delegate void DelMoudelFPCShow(double aa1, double bb1, double cc1, double bd, bool[] m_res);
        /// <summary>
        /// Called after each run with the four measurements and the per-check flags, in the order
        /// A1, B1, C1, BD.
        /// </summary>
        public DelMoudelFPCShow DelShowMeasureData;
        public static MoudelFPC位置检测 Instance
        {
            get
            {
                return instance;
            }
        }

        public int MoudelFPC位置()
        {
            // Reloads the offset configuration from storage on every run, replacing the shared
            // instance.
            ConfigManager.Instance.ConfigOffset = ConfigOffset.Load();
            double PixelAccuracy = ConfigManager.Instance.ConfigSave.PixelAccuracy;
            // Holds one flag per check, indexed A1, B1, C1, BD. This order must match the
            // station's BadStatistic categories used in the counting loop.
            bool[] IsResultInspection = new bool[] {true,true,true,true};
            bool IsResultFinalInspection = true;
            double A1 = 0;
            double B1 = 0;
            double C1 = 0;
            double D = 0;
            VisionJob InspectionJob = ConfigManager.Instance.ConfigSave.LeftRight  ? ConfigVision.GetVisionJobByName("手动线Fpc位置度检测1") : ConfigVision.GetVisionJobByName("手动线Fpc位置度检测1");
            VisionHandle.Instance.JobExe(InspectionJob);
            VisionTool ToolFind = ConfigVision.GetVisionToolByName(InspectionJob, "有无");
            if (!ToolFind.IsSuccess)
            {
                // Returns before any measurement, statistics or saving, so an empty fixture is not
                // counted.
                return (int)ErrorCode.未收到产品;
            }          
            VisionTool outA = ConfigVision.GetVisionToolByName(InspectionJob, "AA1");
            VisionTool outB = ConfigVision.GetVisionToolByName(InspectionJob, "BB1");
            VisionTool outC = ConfigVision.GetVisionToolByName(InspectionJob, "CC1");
            VisionTool ToolA = ConfigVision.GetVisionToolByName(InspectionJob, "A");
            VisionTool ToolB = ConfigVision.GetVisionToolByName(InspectionJob, "B");
            VisionTool ToolC = ConfigVision.GetVisionToolByName(InspectionJob, "C");
            VisionTool ToolD = ConfigVision.GetVisionToolByName(InspectionJob, "D");
            VisionTool ToolI = ConfigVision.GetVisionToolByName(InspectionJob, "交点");
            VisionTool ToolIC = ConfigVision.GetVisionToolByName(InspectionJob, "横向卡尺");

            if (outA.IsSuccess)
            {
                // Multiplies the pixel size by PixelAccuracy: a tool size of 35 px at 0.01 gives
                // 0.35 and passes. Exactly 0.4 also passes, because only values above it fail.
                A1 = outA.outSize.D * PixelAccuracy;
                if (A1 > 0.4)
                {
                    IsResultFinalInspection = false;
                    IsResultInspection[0] = false;
                }
                // The value is drawn 100 pixels to the right of tool A's centre, in the pass or
                // fail colour.
                InspectionJob.hwim.DispMessage(Math.Round(A1, 3).ToString(), ToolA.outCenterRow, ToolA.outCenterColumn + 100, IsResultInspection[0] ? System.Drawing.Color.LimeGreen : System.Drawing.Color.Red);
            }
            else
            {
                // A tool that did not succeed counts as a failure and leaves A1 at 0 in the CSV.
                IsResultFinalInspection = false;
                IsResultInspection[0] = false;
            }
            if (outB.IsSuccess)
            {
                B1 = outB.outSize.D * PixelAccuracy;
                if (B1 > 0.4)
                {
                    IsResultFinalInspection = false;
                    IsResultInspection[1] = false;
                }
                InspectionJob.hwim.DispMessage(Math.Round(B1, 3).ToString(), ToolB.outCenterRow, ToolB.outCenterColumn + 100, IsResultInspection[1] ? System.Drawing.Color.LimeGreen : System.Drawing.Color.Red);
            }
            else
            {
                IsResultFinalInspection = false;
                IsResultInspection[1] = false;
            }
            if (outC.IsSuccess)
            {
                C1 = outC.outSize.D * PixelAccuracy;
                if (C1 > 0.4)
                {
                    IsResultFinalInspection = false;
                    IsResultInspection[2] = false;
                }
                InspectionJob.hwim.DispMessage(Math.Round(C1, 3).ToString(), ToolC.outCenterRow, ToolC.outCenterColumn + 100, IsResultInspection[2] ? System.Drawing.Color.LimeGreen : System.Drawing.Color.Red);
            }
            else
            {
                IsResultFinalInspection = false;
                IsResultInspection[2] = false;
            }
            try
            {
                HalconDotNet.HTuple hv_mat2d;
                // Builds a rigid transform that rotates about the intersection point from the
                // caliper angle to 0, so distances measured afterwards lie along the caliper's
                // axis.
                HalconDotNet.HOperatorSet.VectorAngleToRigid(ToolI.outRow, ToolI.outColumn, ToolIC.outAngle, ToolI.outRow, ToolI.outColumn, 0, out hv_mat2d);
                if (ToolB.IsSuccess && ToolD.IsSuccess)
                {
                    // false selects the column distance between the two line centres after the
                    // rotation.
                    var distance = DistanceLL(ToolB.outLine, ToolD.outLine, hv_mat2d, false);
                    D = distance.D * PixelAccuracy;
                    // Accepts 14.44 to 14.84 inclusive; for example, 1460 px at 0.01 gives 14.6
                    // and passes.
                    if (D < 14.44 || D > 14.84)
                    {
                        IsResultFinalInspection = false;
                        IsResultInspection[3] = false;
                    }
                    InspectionJob.hwim.DispMessage("BD:" + Math.Round(D, 3).ToString(), ToolD.outCenterRow, ToolD.outCenterColumn + 100, IsResultInspection[3] ? System.Drawing.Color.LimeGreen : System.Drawing.Color.Red);
                }
                else
                {
                    IsResultFinalInspection = false;
                    IsResultInspection[3] = false;
                }
            }
            catch
            {
                // Any HALCON error in the transform or distance step counts as a BD failure.
                IsResultFinalInspection = false;
                IsResultInspection[3] = false;
            }
            //仅在产品夹取之后统计数据生成表格
            try
            {
                // Totals and NG counts change only when In.安全光栅 is false; otherwise the run is
                // still judged and saved but not counted.
                if (!IOBoardHandle.Instance.InPut[In.安全光栅])
                {
                    //不良率数据处理
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单节总数 += 1;
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数 += 1;
                    //找到对应工位的不良率记录,汇总那总数
                    var TotalNumber = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, "Total");
                    //循环创建表格 A1,B1,C1,BD1
                    for (int i = 0; i < IsResultInspection.Length; i++)
                    {
                        // BadStatistic[i] supplies the category for IsResultInspection[i], so the
                        // station needs at least four categories, in this order.
                        BadStatisticsData bad = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别);
                        if (!IsResultInspection[i])
                        {
                            // The Total entry collects one NG per failed check, so a part failing
                            // two checks adds 2 to it.
                            TotalNumber.单班NG数 += 1;
                            TotalNumber.单节NG数 += 1;
                            bad.单班NG数 += 1;
                            bad.单节NG数 += 1;
                            // The rate divides this category's per-shift NG count by the station's
                            // per-shift total.
                            bad.单班不良率 = bad.单班NG数 / ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数;
                            if (bad.单节NG数 > bad.每节课水位)
                            {
                                LogHelper.WriteAlarmLog(ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别 + "单节水位超出");
                                if (ConfigManager.Instance.ConfigSave.SaveModel.AlarmActive)
                                {
                                    // Turns the alarm output on when a category's per-session NG
                                    // count passes its limit and alarms are enabled.
                                    IOBoardHandle.Instance.SetOutPut((int)EquipmentOutPut.PROGRAM_BOARD_OUT1_Beta, true);
                                }
                            }
                        }
                    }
                }

            }
            catch
            {

            }
            //保存csv文件
            //列名
            try
            {
                string[] csvColumns = { "OK/NG", "Fixtureno", "Caveno", "Code", "Direction", "Coilno", "Time","AA1","BB1","CC1","BD" };
                //数据
                string[] csvParameter = new string[8+3];
                // The row records the overall result, the RFID fields, the station index, L or R
                // from LeftRight, and the four measured values.
                csvParameter[0] = IsResultFinalInspection ? "OK" : "NG";
                csvParameter[1] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "工装号").Value;
                csvParameter[2] = CurrentInfo.Trigger.ToString();
                csvParameter[3] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "序列号" + CurrentInfo.Trigger.ToString()).Value; ;
                csvParameter[4] = ConfigManager.Instance.ConfigSave.LeftRight ? "R" : "L";
                csvParameter[5] = RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "绕线机号").Value;
                csvParameter[6] = DateTime.Now.ToString();
                csvParameter[7] = A1.ToString();
                csvParameter[8] = B1.ToString();
                csvParameter[9] = C1.ToString();
                csvParameter[10] = D.ToString();
                SaveHandle.Instance.WriteCsv(csvParameter, csvColumns);
            }
            catch
            {

            }

            try
            {
                //保存图像
                string PathImageFile = GetSavePath.GetImageFile();
                string PathPictrueOK = GetSavePath.GetImagePath(PathImageFile, IsResultFinalInspection);
                if (PathImageFile != "")
                {


                    if (!Directory.Exists(PathImageFile))
                    {
                        Directory.CreateDirectory(PathImageFile);
                    }
                    // Dumps the window with the drawn measurements under the GetImagePath name
                    // with "2" appended. Nothing is saved when GetImageFile returns an empty
                    // string.
                    HalconDotNet.HOperatorSet.DumpWindow(InspectionJob.hwim.HalconID, "jpg", PathPictrueOK + "2");
                }
            }
            catch
            {

            }
            
            try
            {
                DelShowMeasureData?.Invoke(A1,B1,C1,D, IsResultInspection);
            }
            catch { }
            return IsResultFinalInspection ? (int)ErrorCode.Success : (int)ErrorCode.NG;
        }
        /// <summary>
        /// 计算两条线段中心点经变换后的行或列距离
        /// </summary>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        /// <param name="mat2d"></param>
        /// <param name="xy">true 行距离  false 列距离</param>
        /// <returns></returns>
        public HalconDotNet.HTuple DistanceLL(HalconDotNet.HObject line1, HalconDotNet.HObject line2, HalconDotNet.HTuple mat2d,bool xy)
        {
            // Reduces each line to the centre of its contour points. Both centres are mapped
            // through mat2d, and the absolute row or column difference is returned; for example,
            // transformed columns 120 and 1580 give 1460.
            HalconDotNet.HTuple line1_area, line1_row, line1_column;
            HalconDotNet.HOperatorSet.AreaCenterPointsXld(line1, out line1_area, out line1_row, out line1_column);

            HalconDotNet.HTuple line2_area, line2_row, line2_column;
            HalconDotNet.HOperatorSet.AreaCenterPointsXld(line2, out line2_area, out line2_row, out line2_column);

            HalconDotNet.HTuple line1_row1, line1_column1;
            HalconDotNet.HOperatorSet.AffineTransPoint2d(mat2d, line1_row, line1_column, out line1_row1, out line1_column1);

            HalconDotNet.HTuple line2_row1, line2_column1;
            HalconDotNet.HOperatorSet.AffineTransPoint2d(mat2d, line2_row, line2_column, out line2_row1, out line2_column1);

            HalconDotNet.HTuple distanceRow,distanceColumn;
            // The absolute value makes the result independent of which line is passed first.
            HalconDotNet.HOperatorSet.TupleAbs(line1_row1 - line2_row1, out distanceRow);
            HalconDotNet.HOperatorSet.TupleAbs(line1_column1 - line2_column1, out distanceColumn);
            return xy ? distanceRow : distanceColumn;
        }
    }
}
