/*
 * Process-wide card objects: the download card exists from type load, while the laser card is null
 * until assigned.
 */
using AutoMachineDAL;

namespace AutoMachineBLL
{
    /// <summary>
    /// 下载卡（ECT）与激光卡（JD）
    /// </summary>
    public static class CardHandle
    {
        public static ECTCard DownLoadCard { get; set; } = new ECTCard();
        public static JDCard LaserCard { get; set; }
    }
}
