using AutoMachineDAL;
using HalconDotNet;
using System;
using System.Collections.Generic;
using System.Drawing;
using AutoMachineModel;
using System.Threading;
using System.IO;

namespace AutoMachineBLL
{
    /// <summary>
    /// 音圈尺寸同心度检测 6个点ABCDEF 左到右
    /// </summary>
    public class Tweeter音圈尺寸同心度
    {
        public static Tweeter音圈尺寸同心度 Instance { get; } = new Tweeter音圈尺寸同心度();

        public delegate void DelTweeter音圈尺寸同心度Show(string AC, string BD, string EF,bool[] m_res);

        public DelTweeter音圈尺寸同心度Show DelShowMeasureData;

        private Tweeter音圈尺寸同心度()
        { }

        /// <summary>
        ///  音圈尺寸同心度检测
        /// </summary>
        /// <returns></returns>
        public  int Tweeter音圈尺寸同心度检测()
        {
            ConfigManager.Instance.ConfigOffset =ConfigOffset.Load();
            Dictionary<string, double> offsets = ConfigManager.Instance.ConfigOffset.Dic;
            string FilePath = GetSavePath.GetImageFile();

            if (FilePath != "")
            {
                if (!Directory.Exists(FilePath))
                {
                    Directory.CreateDirectory(FilePath);
                }
            }
            double AcFa = ConfigManager.Instance.ConfigSave.PixelAccuracy;

            HTuple Homat2D = new HTuple();
            bool isAllOk = true;
            bool[] res = new bool[] { true, true, true };
            double AC = 0, BD = 0, EF = 0,AA1=0,BB1=0,CC1=0,DD1=0,EE1=0,FF1=0;


            IOBoardHandle.Instance.SetOutPut(6, false);
            VisionJob visionJob = ConfigVision.GetVisionJobByName("Tweeter音圈尺寸同心度1");
            VisionJob visionJob1 = ConfigVision.GetVisionJobByName("Tweeter音圈尺寸同心度2");
            try
            {
               
                bool isSuccess = VisionHandle.Instance.JobExe(visionJob);
                try
                {
                    string picPath = GetSavePath.GetImagePath(FilePath,isSuccess);
                    HOperatorSet.DumpWindow(visionJob.hwim.HalconID, "jpg", picPath + "1");
                }
                catch (Exception ex)
                {
                    LogHelper.WriteErrorLog(ex);
                }
                IOBoardHandle.Instance.SetOutPut(6, true);
                for (int i = 0; i < 200; i++)
                {
                    if (!IOBoardHandle.Instance.ReadInPut(6))
                    {
                        Thread.Sleep(10);
                    }
                    else
                    {
                        break;
                    }
                }
                VisionHandle.Instance.JobExe(visionJob1);

                VisionTool visionToolC11 = ConfigVision.GetVisionToolByName(visionJob, "有无");
                if (!visionToolC11.IsSuccess)
                {
                    return (int)ErrorCode.未收到产品;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }

            VisionTool visionToolC4 = ConfigVision.GetVisionToolByName(visionJob, "中心点");
            VisionTool visionToolC5 = ConfigVision.GetVisionToolByName(visionJob, "基准角度");
            if (visionToolC4.IsSuccess && visionToolC5.IsSuccess)
            {
                HOperatorSet.VectorAngleToRigid(visionToolC4.outRow, visionToolC4.outColumn,
                 visionToolC5.outAngle, visionToolC4.outRow, visionToolC4.outColumn, 0, out Homat2D);
            }
            else
            {
                return (int)ErrorCode.NG;
            }

            VisionTool visionToolC6 = ConfigVision.GetVisionToolByName(visionJob, "左下到右上");
            VisionTool visionToolC7 = ConfigVision.GetVisionToolByName(visionJob, "左上到右下");
            VisionTool visionToolC8 = ConfigVision.GetVisionToolByName(visionJob, "A1");
            VisionTool visionToolC9 = ConfigVision.GetVisionToolByName(visionJob, "B1");
            VisionTool visionToolC10 = ConfigVision.GetVisionToolByName(visionJob, "C1");
            VisionTool visionToolC12 = ConfigVision.GetVisionToolByName(visionJob, "D1");
            VisionTool visionToolC13 = ConfigVision.GetVisionToolByName(visionJob, "E1");
            VisionTool visionToolC14 = ConfigVision.GetVisionToolByName(visionJob, "F1");

            VisionTool visionToolC20 = ConfigVision.GetVisionToolByName(visionJob1, "A1");
            VisionTool visionToolC21 = ConfigVision.GetVisionToolByName(visionJob1, "B1");
            VisionTool visionToolC22 = ConfigVision.GetVisionToolByName(visionJob1, "C1");
            VisionTool visionToolC23 = ConfigVision.GetVisionToolByName(visionJob1, "D1");
            VisionTool visionToolC24 = ConfigVision.GetVisionToolByName(visionJob1, "E1");
            VisionTool visionToolC25 = ConfigVision.GetVisionToolByName(visionJob1, "F1");


            try
            {
                if (visionToolC8.IsSuccess && visionToolC20.IsSuccess && visionToolC10.IsSuccess && visionToolC22.IsSuccess)
                {

                    HOperatorSet.DistancePl((visionToolC8.outRow + visionToolC8.outRow2) / 2, (visionToolC8.outColumn + visionToolC8.outColumn2) / 2, visionToolC20.outRow, visionToolC20.outColumn, visionToolC20.outRow2, visionToolC20.outColumn2, out HTuple dist1);
                    HOperatorSet.DistancePl((visionToolC10.outRow + visionToolC10.outRow2) / 2, (visionToolC10.outColumn + visionToolC10.outColumn2) / 2, visionToolC22.outRow, visionToolC22.outColumn, visionToolC22.outRow2, visionToolC22.outColumn2, out HTuple dist3);

                    dist1 = DistanceLL(visionToolC8.outLine, visionToolC20.outLine, Homat2D, true);
                    dist3 = DistanceLL(visionToolC10.outLine, visionToolC22.outLine, Homat2D, true);

                    AA1 = Math.Round(dist1.D * AcFa, 3) + offsets["AA11"];
                    CC1=Math.Round(dist3.D * AcFa, 3) + offsets["CC11"];

                    AC = (dist1 - dist3) * AcFa;
                    AC = Math.Abs(AC);
                    AC = Math.Round(AC, 3);
                    if (AC > 0.1)
                    {
                        res[0] = false;
                        isAllOk = false;
                    }
                }
                else
                {
                    isAllOk = false;
                    res[0] = false;
                }
            }
            catch
            {
                isAllOk = false;
                res[0] = false;
            }


            try
            {
                if (visionToolC9.IsSuccess && visionToolC21.IsSuccess && visionToolC12.IsSuccess && visionToolC23.IsSuccess)
                {
                    HOperatorSet.DistancePl((visionToolC9.outRow + visionToolC9.outRow2) / 2, (visionToolC9.outColumn + visionToolC9.outColumn2) / 2, visionToolC21.outRow, visionToolC21.outColumn, visionToolC21.outRow2, visionToolC21.outColumn2, out HTuple dist1);
                    HOperatorSet.DistancePl((visionToolC12.outRow + visionToolC12.outRow2) / 2, (visionToolC12.outColumn + visionToolC12.outColumn2) / 2, visionToolC23.outRow, visionToolC23.outColumn, visionToolC23.outRow2, visionToolC23.outColumn2, out HTuple dist3);

                    dist1 = DistanceLL(visionToolC9.outLine, visionToolC21.outLine, Homat2D, true);
                    dist3 = DistanceLL(visionToolC12.outLine, visionToolC23.outLine, Homat2D, true);

                    BB1 = Math.Round(dist1.D * AcFa, 3) + offsets["BB11"];
                    DD1 = Math.Round(dist3.D * AcFa, 3) + offsets["DD11"];

                    BD = (dist1 - dist3) * AcFa;
                    BD = Math.Abs(BD);
                    BD = Math.Round(BD, 3);
                    if (BD > 0.1)
                    {
                        res[1] = false;
                        isAllOk = false;
                    }
                }
                else
                {
                    isAllOk = false;
                    res[1] = false;
                }
            }
            catch
            {
                isAllOk = false;
                res[1] = false;
            }

            try
            {
                if (visionToolC13.IsSuccess && visionToolC24.IsSuccess && visionToolC14.IsSuccess && visionToolC25.IsSuccess)
                {
                    HOperatorSet.DistancePl((visionToolC13.outRow + visionToolC13.outRow2) / 2, (visionToolC13.outColumn + visionToolC13.outColumn2) / 2, visionToolC24.outRow, visionToolC24.outColumn, visionToolC24.outRow2, visionToolC24.outColumn2, out HTuple dist1);
                    HOperatorSet.DistancePl((visionToolC14.outRow + visionToolC14.outRow2) / 2, (visionToolC14.outColumn + visionToolC14.outColumn2) / 2, visionToolC25.outRow, visionToolC25.outColumn, visionToolC25.outRow2, visionToolC25.outColumn2, out HTuple dist3);

                    dist1 = DistanceLL(visionToolC13.outLine, visionToolC24.outLine, Homat2D, false);
                    dist3 = DistanceLL(visionToolC14.outLine, visionToolC25.outLine, Homat2D, false);

                    EE1 = Math.Round(dist1.D * AcFa, 3) + offsets["EE11"];
                    FF1 = Math.Round(dist3.D * AcFa, 3) + offsets["FF11"];

                    EF = (dist1 - dist3) * AcFa;
                    EF = Math.Abs(EF);
                    EF = Math.Round(EF, 3);
                    if (EF > 0.1)
                    {
                        res[2] = false;
                        isAllOk = false;
                    }
                }
                else
                {
                    isAllOk = false;
                    res[2] = false;
                }
            }
            catch
            {
                isAllOk = false;
                res[2] = false;
            }
            try
            {
                VisionTool[] stationsCs = new VisionTool[]
                {
                visionToolC8, visionToolC9, visionToolC10, visionToolC12 , visionToolC13 ,visionToolC14 };
                string[] strA = new string[] { "A", "B", "C", "D", "E", "F" };

                for (int i = 0; i < stationsCs.Length; i++)
                {
                    if (stationsCs[i].IsSuccess)
                    {
                        visionJob1.hwim.DispObj(stationsCs[i].outLine, Color.Orange);
                        visionJob1.hwim.DispMessage(strA[i], stationsCs[i].outCenterRow, stationsCs[i].outCenterColumn, 20, Color.LimeGreen, false);
                    }
                }

                visionJob1.hwim.DispMessage("AA1 - CC1:" + AC, 500, 2500, 20, res[0] ? Color.LimeGreen : Color.Red, false);
                visionJob1.hwim.DispMessage("BB1 - DD1:" + BD, 600, 2500, 20, res[1] ? Color.LimeGreen : Color.Red, false);
                visionJob1.hwim.DispMessage("EE1 - FF1:" + EF, 700, 2500, 20, res[2] ? Color.LimeGreen : Color.Red, false);

                visionJob1.hwim.DispObj(visionToolC6.outLine, Color.Blue);

                visionJob1.hwim.DispObj(visionToolC6.outLine, Color.Blue);

                visionJob1.hwim.DispObj(visionToolC6.outLine, Color.Blue);

                visionJob1.hwim.DispObj(visionToolC7.outLine, Color.Blue);


                string picPath = GetSavePath.GetImagePath(FilePath,isAllOk);

                HOperatorSet.DumpWindow(visionJob.hwim.HalconID, "jpg", picPath + "2");
            }
            catch
            {
            }

            try
            {
                if (!IOBoardHandle.Instance.InPut[In.安全光栅])
                {
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单节总数 += 1;
                    ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数 += 1;


                    BadStatisticsData TotalStatisticsData = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, "Total");
                    if (!isAllOk)
                    {
                        TotalStatisticsData.单班NG数 += 1;
                        TotalStatisticsData.单节NG数 += 1;
                    }
                    for (int i = 0; i < res.Length; i++)
                    {
                        BadStatisticsData StatisticsData = ConfigSave.GetBadStatisticsDataByName(CurrentInfo.Trigger, ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别);
                        if (!res[i])
                        {
                            StatisticsData.单班NG数 += 1;
                            StatisticsData.单节NG数 += 1;

                            StatisticsData.单班不良率 = Math.Round(StatisticsData.单班NG数 / ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].单班总数, 4);
                            if (StatisticsData.单节NG数 > StatisticsData.每节课水位)
                            {

                                LogHelper.WriteAlarmLog(ConfigManager.Instance.ConfigSave.BadStatistics[CurrentInfo.Trigger].BadStatistic[i].缺点别  + "单节水位超出" );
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


                string[] strHead = new string[]{
                "OK/NG", "FIXTURENO", "CAVENO", "CODE", "Direction", "COILNO", "TIME", "AA1-CC1", "BB1-DD1", "EE1-FF1","AA11",
                " BB11"," CC11", " DD11", " EE11", " FF11", "AC", "BD", "EF","GH"
              };
                string[] strV = new string[]
                        {
                 isAllOk?"OK":"NG",RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid,"工装号").Value, CurrentInfo.Trigger.ToString(),RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "序列号" + CurrentInfo.Trigger.ToString()).Value
                       , "N", RFIDDataHandle.GetRfidByName(ConfigManager.Instance.ConfigRfid, "绕线机号").Value ,System.DateTime.Now.ToString(),  AC.ToString(), BD.ToString(), EF.ToString(),
                        AA1.ToString(), BB1.ToString(), CC1.ToString(),DD1.ToString(),EE1.ToString(),FF1.ToString()
                        };
                SaveHandle.Instance.WriteCsv(strV, strHead);
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
            }

            try
            {
                DelShowMeasureData?.Invoke(AC.ToString(), BD.ToString(), EF.ToString(),res);
                
            }
            catch
            { }

            return isAllOk ? (int)ErrorCode.Success : (int)ErrorCode.NG;
        }




        /// <summary>
        /// 距离计算
        /// </summary>
        /// <param name="line1">直线1</param>
        /// <param name="line2">直线2</param>
        /// <param name="mat2d">矫正</param>
        /// <param name="xy">true取第一方向距离,false取第二方向距离</param>
        /// <returns></returns>
        public HTuple DistanceLL(HObject line1, HObject line2, HTuple mat2d, bool xy)
        {
            HOperatorSet.AreaCenterPointsXld(line1, out _, out HTuple r1, out HTuple c1);
            HOperatorSet.AreaCenterPointsXld(line2, out _, out HTuple r2, out HTuple c2);
            HOperatorSet.AffineTransPoint2d(mat2d, r1, c1, out HTuple newr1, out HTuple newc1);
            HOperatorSet.AffineTransPoint2d(mat2d, r2, c2, out HTuple newr2, out HTuple newc2);
            HOperatorSet.TupleAbs(newr1 - newr2, out HTuple x);
            HOperatorSet.TupleAbs(newc1 - newc2, out HTuple y);
            return xy ? x : y;
        }
  
    }

}
