/*
 * Inspects a captured image for material lying outside an expected load region and returns
 * Success, NG or a no-product code. The vision job runs first. Its presence tool decides whether
 * anything else happens. The search-region image is then segmented and the expected load ROI is
 * subtracted, leaving an area that decides OK/NG. After that, the defect counters are updated, a
 * window snapshot and a CSV row are saved, and subscribers are notified, each stage in its own try
 * block. An exception in the segmentation stage counts as NG, while failures in the later stages
 * are swallowed and do not change the result.
 */
using System;
using System.Drawing;
using HalconDotNet;
using AutoMachineModel;
using AutoMachineDAL;

namespace AutoMachineBLL
{
    public class ModelMesh位置度检测
    {
        /// <summary>
        /// Private constructor plus a static property initialised once gives a single shared
        /// instance, so the delegate field below is shared by all callers.
        /// </summary>
        private ModelMesh位置度检测() { }
        public static ModelMesh位置度检测 Instance { get; } = new ModelMesh位置度检测();

        public delegate void DelModelMeshShow(double Area);
        /// <summary>
        /// Public field set by the UI. The invocation is null-conditional, so leaving it unassigned
        /// is allowed.
        /// </summary>
        public DelModelMeshShow DelShowMeasureData;

        public int ModelMesh位置度检测测试()
        {
            // The part starts as OK and is only ever switched to NG. dataArea stays 0 when
            // processing throws before the area is read.
            bool Ok_NG = true;
            double dataArea = 0;
            //执行流程
            VisionJob job = AutoMachineDAL.ConfigManager.Instance.ConfigSave.LeftRight ? ConfigVision.GetVisionJobByName("ModuleMesh位置度检测") : ConfigVision.GetVisionJobByName("ModuleMesh位置度检测");
            // The job must run before any tool result is read, because every VisionTool lookup
            // below reads outputs produced by this call.
            VisionHandle.Instance.JobExe(job);    //执行拍照
            VisionTool VisyesnoJob = job.GetVisionToolByName("有无");
            if (VisyesnoJob.IsSuccess == false)
            {
                // Returning here skips statistics, image saving, CSV and display, so an empty
                // station leaves no record.
                return (int)ErrorCode.未收到产品;
            }
            try
            {
                VisionTool load = job.GetVisionToolByName("LoadRoi"), 
                    loadserach = job.GetVisionToolByName("Load搜索区域");
                HObject ImageReduced1, ScaleImage, Region2, RegionClosing, RegionFillUp, RegionErosion, RegionDifference;
                HTuple Threshold1;
                HOperatorSet.ReduceDomain(job.hwim.Image, loadserach.outRegion, out ImageReduced1);
                HOperatorSet.ScaleImage(ImageReduced1, out ScaleImage, 255, -64770);
                // The threshold is chosen automatically per image and the dark class is kept, so
                // no fixed grey level is configured here.
                HOperatorSet.BinaryThreshold(ScaleImage, out Region2, "max_separability", "dark", out Threshold1);
                // Closing with radius 5 bridges small gaps, FillUp closes holes, and erosion with
                // radius 10 pulls the boundary inward before comparison.
                HOperatorSet.ClosingCircle(Region2, out RegionClosing, 5);
                HOperatorSet.FillUp(RegionClosing, out RegionFillUp);
                HOperatorSet.ErosionCircle(RegionFillUp, out RegionErosion, 10);
                // Removing the load ROI leaves only the part of the segmented area that lies
                // outside the expected region.
                HOperatorSet.Difference(RegionErosion, load.outRegion, out RegionDifference);
                HTuple Area = new HTuple(), Row = new HTuple(), Column = new HTuple();
                // An empty difference gives an area of 0, which passes.
                HOperatorSet.AreaCenter(RegionDifference, out Area, out Row, out Column);
                dataArea = Area.D;
                // Strictly greater than 2000: an area of 2500 is NG and drawn in red, while
                // exactly 2000 passes.
                if (dataArea > 2000)
                {
                    Ok_NG = false;
                    job.hwim.DispObj(RegionDifference, System.Drawing.Color.Red);
                }
                ImageReduced1.Dispose();
                ScaleImage.Dispose();
                Region2.Dispose();
                RegionClosing.Dispose();
                RegionFillUp.Dispose();
                RegionErosion.Dispose();
                RegionDifference.Dispose();
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
                // Any processing exception is reported as NG, so the counters and CSV below record
                // it as a failed part.
                Ok_NG = false;
            }

            #region 缺陷统计
            #region MD统计
            try
            {
                // Counting happens only while the safety light curtain input is false. Otherwise
                // no total, NG count or alarm changes.
                if (IOBoardHandle.Instance.InPut[In.安全光栅] == false)
                {
                    // Per-trigger totals rise for every counted part, OK or NG, and form the
                    // denominator of the shift rate below.
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单节总数 = ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单节总数 + 1;
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数 = ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数 + 1;
                    if (Ok_NG == false)
                    {
                        BadStatisticsData TotalData = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, "area");
                        TotalData.单班NG数 = TotalData.单班NG数 + 1;
                        TotalData.单节NG数 = TotalData.单节NG数 + 1;
                        // Shift NG rate is NG count divided by the shift total, rounded to four
                        // decimal places.
                        TotalData.单班不良率 = Math.Round(TotalData.单班NG数 / ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数, 4);
                        // The alarm is logged whenever the section NG count exceeds its limit. The
                        // PLC output is only driven when AlarmActive is set, and nothing here
                        // resets it.
                        if (TotalData.单节NG数 > TotalData.每节课水位)
                        {
                            AutoMachineDAL.LogHelper.WriteAlarmLog("area单节水位超出");
                            if (AutoMachineDAL.ConfigManager.Instance.ConfigSave.SaveModel.AlarmActive)
                            {
                                IOBoardHandle.Instance.SetOutPut(Out.PLC报警, true);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            #endregion
            #endregion

            #region 保存检测图像
            try
            {
                //保存Image
                string ImageFilePath = GetSavePath.GetImageFile();                                  //获取当前文件保存路径

                // With an empty path no folder is created, but the path lookup and window dump
                // below still run, and any exception is swallowed.
                if (ImageFilePath != "")
                {
                    if (!System.IO.Directory.Exists(ImageFilePath))
                    {
                        System.IO.Directory.CreateDirectory(ImageFilePath);
                    }
                }

                string SaveImagePath_X = GetSavePath.GetImagePath(ImageFilePath, Ok_NG);           //返回当前图像绝对路径
                // Dumping the window rather than the raw image keeps the red defect overlay in the
                // saved picture.
                HOperatorSet.DumpWindow(job.hwim.HalconID, @"jpg", SaveImagePath_X);
            }
            catch
            {

            }
            #endregion

            #region 保存测量数据
            try
            {
                // Headers and values are paired by position, eight of each, so both arrays must
                // change together.
                string[] Des = new string[] { "OK/NG", "FIXTURENO", "CAVENO", "CODE", "Direction", "COILNO", "TIME","area" };
                string[] Str = new string[] {
                        Ok_NG==true? "OK":"NG",
                        RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "工装号").Value,
                        CurrentInfo.Trigger.ToString(),
                        RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "序列号" + CurrentInfo.Trigger.ToString()).Value,
                        ConfigManager.Instance.ConfigSave.LeftRight==true? "R":"L",
                        RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "绕线机号").Value,
                        DateTime.Now.ToString(),dataArea.ToString()
                    };
                SaveHandle.Instance.WriteCsv(Str, Des);
            }
            catch
            {
            }
            #endregion

            #region 显示数据
            try
            {
                DelShowMeasureData?.Invoke(dataArea);
            }
            catch
            {
            }
            #endregion
            return Ok_NG ? (int)ErrorCode.Success : (int)ErrorCode.NG;
        }
    }
}
