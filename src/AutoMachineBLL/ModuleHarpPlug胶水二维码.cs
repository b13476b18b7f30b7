/*
 * Checks a part for three defects with one vision job: a code region straying outside an allowed
 * rectangle (index 0), incomplete bright coverage of a thin ring (index 1) and bright overflow
 * around a ring (index 2). Rectangle placement and circle centres come from the intersection,
 * caliper and circle-caliper tools, and sizes are scaled by the configured PixelAccuracy. Each
 * check writes its own slot of Ok_NG. The final result, statistics, CSV and image name are all
 * derived from those three flags. Measured values are held in variables shared across the stages,
 * so later stages report whatever the earlier ones managed to compute.
 */
using System;
using System.Drawing;
using HalconDotNet;
using AutoMachineModel;
using AutoMachineDAL;

namespace AutoMachineBLL
{
    public class ModuleHarpPlug胶水二维码
    {
        private ModuleHarpPlug胶水二维码() { }
        public static ModuleHarpPlug胶水二维码 Instance { get; } = new ModuleHarpPlug胶水二维码();

        /// <summary>
        /// The display call passes the code area, then Outquejiao, then Outyijiao, then the code
        /// check flag, in that order.
        /// </summary>
        public delegate void DelThShow(double DataCodearea, double yijiao, double quejiao, bool CodeDataOKNG);
        public DelThShow DelShowMeasureData;

        public int ModuleHarpPlug胶水二维码检测()
        {
            //执行流程
            double PixelAccuracy = AutoMachineDAL.ConfigManager.Instance.ConfigSave.PixelAccuracy;     //当前相机检测精度
            // JobOK is cleared alongside every failure, but the returned code and records are
            // decided from Ok_NG alone.
            bool JobOK = true;
            bool[] Ok_NG = new bool[] { true, true, true };
            // The -1 start values stay in place when a check does not run, so the CSV and display
            // then show -1 for that measure.
            HTuple OutCodeArea = -1;
            HTuple Outquejiao = -1;
            double Outyijiao = 0.0;
            // LeftRight selects between two configured jobs, the one ending in 2 when true.
            VisionJob job = AutoMachineDAL.ConfigManager.Instance.ConfigSave.LeftRight ? ConfigVision.GetVisionJobByName("MoudelHarpPlug胶水二维码2") : ConfigVision.GetVisionJobByName("MoudelHarpPlug胶水二维码");
            VisionHandle.Instance.JobExe(job);    //执行拍照
            VisionTool VisyesnoJob = job.GetVisionToolByName("有无");
            if (VisyesnoJob.IsSuccess == false)
            {
                return (int)ErrorCode.未收到产品;
            }
             // Tool results are only valid after JobExe above, and every lookup here reads outputs
             // of that run.
             VisionTool ImpordTool = job.GetVisionToolByName("转换")
                , Vistool = job.GetVisionToolByName("二维码")
                , vis交点 = job.GetVisionToolByName("交点")
                ,Vis横向 = job.GetVisionToolByName("横向卡尺")
                , vis圆形卡尺 = job.GetVisionToolByName("圆形卡尺");
            try
            {
                // If the code tool failed, check 0 is NG without any geometry being computed.
                if (Vistool.IsSuccess)
                {
                    #region 计算位置
                    // Four corners offset from the intersection point, scaled by PixelAccuracy.
                    // With PixelAccuracy 0.01, rows become intersection row +474 and +949, and
                    // columns become intersection column −6009 and −5559.
                    HTuple Row2 = vis交点.outRow - (-4.74 / PixelAccuracy)
                        , Column2 = vis交点.outColumn + (-60.09 / PixelAccuracy)
                        , Row3 = vis交点.outRow - (-9.49 / PixelAccuracy)
                        , Column3 = vis交点.outColumn + (-60.09 / PixelAccuracy)
                        , Row4 = vis交点.outRow - (-4.74 / PixelAccuracy)
                        , Column4 = vis交点.outColumn + (-55.59 / PixelAccuracy)
                        , Row1 = vis交点.outRow - (-9.49 / PixelAccuracy)
                        , Column1 = vis交点.outColumn + (-55.59 / PixelAccuracy);
                    HObject ho_Conr, ho_Points, ho_Rect;
                    HOperatorSet.GenRegionPoints(out ho_Points, Row2.TupleConcat(Row3).TupleConcat(Row4).TupleConcat(Row1),
                        Column2.TupleConcat(Column3).TupleConcat(Column4).TupleConcat(Column1));
                    // The smallest enclosing rotated rectangle turns four single points into a
                    // filled area that can be subtracted.
                    HOperatorSet.ShapeTrans(ho_Points, out ho_Rect, "rectangle2");
                    ho_Points.Dispose();
                    HTuple hv_HomMat2D;
                    // The transform rotates about the intersection point from angle 0 to the
                    // horizontal caliper angle, with no shift, so the rectangle follows the part's
                    // rotation.
                    HOperatorSet.VectorAngleToRigid(vis交点.outRow, vis交点.outColumn, 0, vis交点.outRow, vis交点.outColumn, Vis横向.outAngle, out hv_HomMat2D);
                    HOperatorSet.AffineTransRegion(ho_Rect, out ho_Conr, hv_HomMat2D, "nearest_neighbor");
                    ho_Rect.Dispose();
                    job.hwim.DispObj(ho_Conr, Color.Blue);
                    System.Threading.Thread.Sleep(10);
                    HObject ho_RemoveArea;
                    // What remains is the part of the code region lying outside the allowed
                    // rectangle.
                    HOperatorSet.Difference(Vistool.outRegion, ho_Conr, out ho_RemoveArea);

                    HTuple hv_Row, hv_Column;
                    HOperatorSet.AreaCenter(ho_RemoveArea, out OutCodeArea, out hv_Row, out hv_Column);
                    // Any remaining area, even one pixel, fails check 0 and is drawn in red.
                    if (OutCodeArea > 0)
                    {
                        job.hwim.DispObj(ho_RemoveArea, Color.Red);
                        JobOK = false;
                        Ok_NG[0] = false;
                    }
                    #endregion
                    ho_Conr.Dispose();
                    ho_RemoveArea.Dispose();
                }
                else
                {
                    JobOK = false;
                    Ok_NG[0] = false;
                }

            }
            catch
            {
                JobOK = false;
                Ok_NG[0] = false;
            }
            try
            {
                #region 胶水
                // The glue checks need all three geometry tools. If any failed, checks 1 and 2 are
                // both marked NG in the else branch.
                if (vis交点.IsSuccess && Vis横向.IsSuccess && vis圆形卡尺.IsSuccess)
                {
                    HObject 实心圆, 大外圆, 小外圆, 外内圆, 外外圆, Outersingle;
                    HTuple OutArearea1, OutArearow1, OutAreacol1;
                    // Each value is a diameter divided by PixelAccuracy and halved to give a
                    // radius. With PixelAccuracy 0.01, 6.2 gives a radius of 310.
                    HOperatorSet.GenCircle(out 实心圆, vis圆形卡尺.outRow, vis圆形卡尺.outColumn, 6.2 / PixelAccuracy / 2.0);             //实心圆 

                    HOperatorSet.GenCircle(out 大外圆, vis圆形卡尺.outRow, vis圆形卡尺.outColumn, 5.2 / PixelAccuracy / 2.0);
                    HOperatorSet.GenCircle(out 小外圆, vis圆形卡尺.outRow, vis圆形卡尺.outColumn, 5 / PixelAccuracy / 2.0);         //小外圆
                    HOperatorSet.GenCircle(out 外内圆, vis圆形卡尺.outRow, vis圆形卡尺.outColumn, 4.5 / PixelAccuracy / 2.0);          //外内圆
                    HOperatorSet.GenCircle(out 外外圆, vis圆形卡尺.outRow, vis圆形卡尺.outColumn, 3.2 / PixelAccuracy / 2.0);

                    // The thin ring between the 5 and 4.5 diameters is the zone whose coverage is
                    // measured.
                    HOperatorSet.Difference(小外圆, 外内圆, out Outersingle);          //OuterSingle
                    HOperatorSet.AreaCenter(Outersingle, out OutArearea1, out OutArearow1, out OutAreacol1);

                    HObject ho_ImageReduced, ho_Region, ho_ImageReduced1, ho_Region2;
                    HOperatorSet.ReduceDomain(ImpordTool.outImage, Outersingle, out ho_ImageReduced);
                    // Only grey values 230 to 255 inside the ring are counted as covered.
                    HOperatorSet.Threshold(ho_ImageReduced, out ho_Region, 230, 255);
                    HTuple hv_Area;
                    // The row and column outputs are overwritten here. Only the area is used
                    // afterwards.
                    HOperatorSet.AreaCenter(ho_Region, out hv_Area, out OutArearow1, out OutAreacol1);
                    HObject ho_RegionDifference;
                    HOperatorSet.Difference(Outersingle, ho_Region, out ho_RegionDifference);
                    job.hwim.DispObj(Outersingle, Color.LimeGreen);
                    // Red shows the part of the ring that fell below the grey threshold.
                    job.hwim.DispObj(ho_RegionDifference, Color.Red);
                    // Coverage is bright area over ring area. 900 of 1000 gives 0.9, which passes,
                    // while 899 gives 0.899 and fails check 1.
                    Outyijiao = hv_Area.D / OutArearea1.D;
                    if ((hv_Area.D / OutArearea1.D) < 0.9)
                    {
                        JobOK = false;
                        Ok_NG[1] = false;
                    }
                    HOperatorSet.ReduceDomain(ImpordTool.outImage, 实心圆, out ho_ImageReduced1);
                    // Bright pixels anywhere in the 6.2 circle are collected for the overflow
                    // test.
                    HOperatorSet.Threshold(ho_ImageReduced1, out ho_Region2, 230, 255);
                    HObject ho_RegionDifference1;
                    // The ring between the 5.2 and 3.2 diameters is the tolerated band removed
                    // from the bright pixels.
                    HOperatorSet.Difference(大外圆, 外外圆, out ho_RegionDifference1);

                    HObject ho_Overflow;
                    HOperatorSet.Difference(ho_Region2, ho_RegionDifference1, out ho_Overflow);
                    HTuple  hv_OverflowRow, hv_OverflowColumn;
                    HOperatorSet.AreaCenter(ho_Overflow, out  Outquejiao, out  hv_OverflowRow,
                        out  hv_OverflowColumn);
                    job.hwim.DispObj(ho_RegionDifference1, Color.Orange);
                    job.hwim.DispObj(ho_Overflow, Color.Red);
                    // Bright area outside the tolerated band above 500 fails check 2. Exactly 500
                    // passes.
                    if (Outquejiao > 500)
                    {
                        JobOK = false;
                        Ok_NG[2] = false;

                    }
                    Outersingle.Dispose();
                    大外圆.Dispose();
                    小外圆.Dispose();
                    外内圆.Dispose();
                    外外圆.Dispose();
                    实心圆.Dispose();
                    ho_Overflow.Dispose();
                    ho_RegionDifference1.Dispose();
                    ho_Region.Dispose();
                    ho_RegionDifference.Dispose();
                    ho_ImageReduced.Dispose();
                    ho_ImageReduced1.Dispose();
                    ho_Region2.Dispose();
                }
                else
                {
                    #region 溢胶
                    // Without the geometry both glue checks fail, while check 0 keeps its earlier
                    // result.
                    Ok_NG[2] = false;

                    #endregion
                    #region 黑胶残留
                    Ok_NG[1] = false;
                    #endregion
                    JobOK = false;
                }
                #endregion
            }
            catch (Exception)
            {
                #region 溢胶
                // An exception in the glue stage fails checks 1 and 2 but leaves check 0
                // untouched. Outquejiao may still hold -1.
                Ok_NG[2] = false;

                #endregion
                #region 黑胶残留
                Ok_NG[1] = false;
                #endregion
                JobOK = false;
            }
            #region 缺陷统计
            #region 日统计

            try
                {

                    // Counting is gated by the safety light curtain input, the same way as the
                    // other inspections.
                    if (IOBoardHandle.Instance.InPut[In.安全光栅] == false)
                    {
                        ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单节总数 = ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单节总数 + 1;
                        ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数 = ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数 + 1;
                        // The Total entry receives one NG per part however many of the three
                        // checks failed.
                        BadStatisticsData TotalData = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, "Total");
                        if (!(Ok_NG[0] && Ok_NG[1] && Ok_NG[2]))
                        {
                            TotalData.单班NG数 = TotalData.单班NG数 + 1;
                            TotalData.单节NG数 = TotalData.单节NG数 + 1;
                        }
                        // Slot i of Ok_NG is charged to the counter named by the i-th configured
                        // BadStatistic entry, so that configured order decides which counter each
                        // check updates.
                        for (int i = 0; i < Ok_NG.Length; i++)
                        {
                            BadStatisticsData BadPmgData = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别);
                            if (Ok_NG[i] == false)
                            {
                                BadPmgData.单班NG数 = BadPmgData.单班NG数 + 1;
                                BadPmgData.单节NG数 = BadPmgData.单节NG数 + 1;
                                BadPmgData.单班不良率 = BadPmgData.单班NG数 / ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数;
                                // Per-defect alarms are raised here. The Total entry above has no
                                // limit check in this method.
                                if (BadPmgData.单节NG数 > BadPmgData.每节课水位)	  //水位
                                {
                                    AutoMachineDAL.LogHelper.WriteAlarmLog(ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别 + "单节水位超出");
                                    if (AutoMachineDAL.ConfigManager.Instance.ConfigSave.SaveModel.AlarmActive)
                                    {
                                        IOBoardHandle.Instance.SetOutPut(Out.PLC报警, true);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            #endregion
            #endregion

            #region 保存测量数据
            try
            {
                // Ten headers pair with ten values by position. The ranges in the header text are
                // labels only, while the limits applied are area > 0, ratio < 0.9 and overflow >
                // 500.
                string[] Des = new string[]{"OK/NG","FixtureNo",  "CaveNo", "Code", "Direction", "CoilNo", "Time","Area(0.0-0.0)","Lack of Glue(0.9-1.0)", "Glue over flow(0-500)" };
                string[] Str = new string[] {Ok_NG[0] && Ok_NG[1] && Ok_NG[2] ? "OK" : "NG",
                    RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "工装号").Value,
                    CurrentInfo.Trigger.ToString(), 
                    RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "序列号" + CurrentInfo.Trigger.ToString()).Value, 
                    ConfigManager.Instance.ConfigSave.LeftRight==true? "R":"L",
                    RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "绕线机号").Value,
                    DateTime.Now.ToString("HH:mm:ss"),
                    OutCodeArea.D.ToString(),Outyijiao.ToString(),
                    Outquejiao.D.ToString()
                };
                SaveHandle.Instance.WriteCsv(Str, Des);
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }
            #endregion

            #region 保存检测图像
            try
            {
                //保存Image
                string ImageFilePath = GetSavePath.GetImageFile();                                  //获取当前文件保存路径
                // The path is requested before the empty check, and the file is written only when
                // the folder path is non-empty.
                string SaveImagePath_X = GetSavePath.GetImagePath(ImageFilePath, Ok_NG[0] && Ok_NG[1] && Ok_NG[2]);           //返回当前图像绝对路径
                if (ImageFilePath != "")
                {
                    if (!System.IO.Directory.Exists(ImageFilePath))
                    {
                        System.IO.Directory.CreateDirectory(ImageFilePath);
                    }
                    // The suffix 2 is appended to whatever path GetImagePath returned.
                    HOperatorSet.DumpWindow(job.hwim.HalconID, "jpg", SaveImagePath_X+"2");
                }
            }
            catch (Exception)
            {
            }
            #endregion

            #region 显示
            try
            {
                double datacodearea = 0.0;
                // OutCodeArea holds a value whenever it was never computed, so a failed code tool
                // shows -1 here.
                if (OutCodeArea.Length != 0)
                {
                    datacodearea = OutCodeArea.D;
                }
                DelShowMeasureData?.Invoke(datacodearea, Outquejiao.D, Outyijiao, Ok_NG[0]);
            }
            catch (Exception)
            {
            }
            #endregion

            // All three checks must pass for Success. JobOK plays no part in the return.
            return (Ok_NG[0] && Ok_NG[1] && Ok_NG[2]) ? (int)ErrorCode.Success : (int)ErrorCode.NG;
        }
    }
}
