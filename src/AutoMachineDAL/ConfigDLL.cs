/*
 * Card and laser settings; with no config file they start with one download card entry and one
 * laser card entry.
 */
using System.Collections.Generic;
using AutoMachineModel;

namespace AutoMachineDAL
{
    /// <summary>
    /// 下载卡/激光卡配置
    /// </summary>
    public class ConfigDLL : IConfigDefault
    {
        public List<CardModel> Cards { get; set; } = new List<CardModel>();
        /// <summary>激光器型号</summary>
        public string LaserModel { get; set; } = "";
        /// <summary>激光卡配置文件</summary>
        public string LaserConfigFile { get; set; } = "";

        /// <summary>
        /// 默认一块 ECT 下载卡、一块 JD 激光卡，都未启用
        /// </summary>
        public void SetDefault()
        {
            Cards.Add(new CardModel { CardType = CardType.DownLoadCard, Name = "ECT" });
            Cards.Add(new CardModel { CardType = CardType.LaserCard, Name = "JD" });
        }

        public CardModel GetCard(CardType cardType)
        {
            // Find returns the first card of that type or null, so a later entry of the same type
            // is never returned.
            return Cards.Find(c => c.CardType == cardType);
        }
    }
}
