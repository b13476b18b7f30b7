/*
 * Holds production counters as parallel arrays indexed by position, together with a yield alarm
 * switch and two yield thresholds.
 */
namespace AutoMachineModel
{
    /// <summary>
    /// 产量统计：下标 0 为整机，1..StationNumber 为各穴，6..9 为绕线机号1..4
    /// </summary>
    public class SaveModel
    {
        /// <summary>
        /// These arrays have no initializer, so they stay null until assigned; reaching index 9
        /// needs a length of at least 10.
        /// </summary>
        public double[] AllNumber { get; set; }
        public double[] OkNumber { get; set; }
        public double[] NgNumber { get; set; }
        public double[] ContinuousNG { get; set; }
        public double[] Yield { get; set; }
        /// <summary>报警输出开关</summary>
        public bool AlarmActive { get; set; } = true;
        /// <summary>良率预警线</summary>
        public double EarlyWarningYield { get; set; } = 0.95;
        /// <summary>良率报警线</summary>
        public double WarningYield { get; set; } = 0.9;
    }
}
