/*
 * Holds save paths, station count, and the production and defect statistics saved with this
 * configuration. The defaults size the counters and defect lists from StationNumber, and
 * GetBadStatisticsDataByName reads the defect lists of the loaded configuration.
 */
using System;
using AutoMachineModel;

namespace AutoMachineDAL
{
    /// <summary>
    /// 保存与统计配置
    /// </summary>
    public class ConfigSave : IConfigDefault
    {
        /// <summary>穴位数（每个工装的产品数）</summary>
        public int StationNumber { get; set; } = 4;
        /// <summary>像素当量 mm/pixel</summary>
        public double PixelAccuracy { get; set; } = 1;
        /// <summary>true 右机 R，false 左机 L</summary>
        public bool LeftRight { get; set; }
        /// <summary>
        /// Plain concatenation relies on AppPath ending with a separator.
        /// </summary>
        public string SavePath { get; set; } = FolderHelper.AppPath + "Image";
        public bool SaveActive { get; set; }
        /// <summary>点检（输入4）时的图片路径</summary>
        public string DummySavePath { get; set; } = FolderHelper.AppPath + "DummyImage";
        public bool DummySaveActive { get; set; }
        /// <summary>产量统计</summary>
        public SaveModel SaveModel { get; set; } = new SaveModel();
        /// <summary>缺点统计，下标为穴位 0..StationNumber</summary>
        public BadStatistics[] BadStatistics { get; set; }

        /// <summary>
        /// 默认：统计数组覆盖穴位 0..StationNumber 与绕线机计数 6..9；
        /// 每穴的缺点别为 缺点1..缺点13（各流程按下标取用）及 Total、area
        /// </summary>
        public void SetDefault()
        {
            // SetDefault runs right after construction, so StationNumber is still 4 here: n =
            // max(5, 10) = 10 counters and 5 defect lists. A StationNumber of 12 would give 13 of
            // each.
            int n = Math.Max(StationNumber + 1, 10);
            SaveModel.AllNumber = new double[n];
            SaveModel.OkNumber = new double[n];
            SaveModel.NgNumber = new double[n];
            SaveModel.ContinuousNG = new double[n];
            SaveModel.Yield = new double[n];
            BadStatistics = new BadStatistics[StationNumber + 1];
            for (int s = 0; s <= StationNumber; s++)
            {
                BadStatistics[s] = new BadStatistics();
                for (int i = 1; i <= 13; i++)
                    BadStatistics[s].BadStatistic.Add(new BadStatisticsData { 缺点别 = "缺点" + i });
                BadStatistics[s].BadStatistic.Add(new BadStatisticsData { 缺点别 = "Total" });
                // Each station ends up with 15 entries: 缺点1..缺点13, then Total and area.
                BadStatistics[s].BadStatistic.Add(new BadStatisticsData { 缺点别 = "area" });
            }
        }

        /// <summary>
        /// 按穴位和缺点别查统计项，没有返回 null
        /// </summary>
        public static BadStatisticsData GetBadStatisticsDataByName(int station, string name)
        {
            // Reads the singleton's configuration, not this instance; station must be a valid
            // array index, and an unknown name gives null.
            return ConfigManager.Instance.ConfigSave.BadStatistics[station].BadStatistic.Find(item => item.缺点别 == name);
        }

        public void Save() { ConfigManager.Save(this); }
    }
}
