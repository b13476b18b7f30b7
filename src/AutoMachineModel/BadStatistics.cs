/*
 * Plain data holders for per-station defect counts, serialized as part of ConfigSave; every count
 * is a double.
 */
using System.Collections.Generic;

namespace AutoMachineModel
{
    /// <summary>
    /// 单个穴位的缺点统计
    /// </summary>
    public class BadStatistics
    {
        public double 单节总数 { get; set; }
        public double 单班总数 { get; set; }
        public List<BadStatisticsData> BadStatistic { get; set; } = new List<BadStatisticsData>();
    }

    /// <summary>
    /// 单个缺点别的统计
    /// </summary>
    public class BadStatisticsData
    {
        public string 缺点别 { get; set; } = "";
        public double 单班NG数 { get; set; }
        public double 单节NG数 { get; set; }
        public double 单班不良率 { get; set; }
        /// <summary>单节NG数超过此值报警</summary>
        public double 每节课水位 { get; set; } = 5;
    }
}
