/*
 * Defines named character ranges within an RFID string and supplies a 50-character default layout
 * when no config file exists.
 */
using AutoMachineModel;

namespace AutoMachineDAL
{
    /// <summary>
    /// RFID配置
    /// </summary>
    public class ConfigRFID : IConfigDefault
    {
        public RFIDSetting RFID { get; set; } = new RFIDSetting();

        /// <summary>
        /// 默认 50 个字符：工装号 4 位，序列号1..4 各 10 位，绕线机号、线号、站号各 2 位
        /// </summary>
        public void SetDefault()
        {
            RFID.Length = "50";
            Add("工装号", 1, 4);
            for (int i = 1; i <= 4; i++)
                Add("序列号" + i, 5 + (i - 1) * 10, 14 + (i - 1) * 10);
            Add("绕线机号", 45, 46);
            Add("线号", 47, 48);
            Add("站号", 49, 50);
        }

        private void Add(string name, int start, int stop)
        {
            RFID.List.Add(new RFIDModel { Name = name, Start = start.ToString(), Stop = stop.ToString() });
        }
    }
}
