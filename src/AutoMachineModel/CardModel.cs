namespace AutoMachineModel
{
    /// <summary>
    /// 卡类型：下载卡、激光卡
    /// </summary>
    public enum CardType
    {
        DownLoadCard,
        LaserCard
    }

    /// <summary>
    /// 下载卡/激光卡设置
    /// </summary>
    public class CardModel
    {
        public CardType CardType { get; set; }
        /// <summary>卡名：下载卡 ECT / ECP，激光卡 JD</summary>
        public string Name { get; set; } = "";
        public bool IsUsable { get; set; }
        public bool IsReWriteParam { get; set; }

        /// <summary>
        /// IO 输出口
        /// </summary>
        public static class OutType
        {
            public const int 报警输出口 = 1;
        }
    }
}
