/*
 * Splits a received RFID string into configured fields. The whole string must first match the
 * configured length. Then each RFIDModel in Config.RFID.List gets the characters from its 1-based
 * Start position to its Stop position, inclusive. Config reads through to ConfigManager on every
 * access.
 */
using AutoMachineDAL;
using AutoMachineModel;
using System;
using System.Collections.Generic;

namespace AutoMachineBLL
{
    public class RfidHandle
    {
        #region 构造函数及全局可变对象定义
        private RfidHandle()
        { }

        public static RfidHandle Instance { get; } = new RfidHandle();
        #endregion

        #region 全局可公开访问的属性、方法
        public ConfigRFID Config
        {
            get { return ConfigManager.Instance.ConfigRfid; }
        }

        public bool RfidTest(string Receive)
        {
            int start_p = Receive.IndexOf(Config.RFID.Start) + Config.RFID.Start.Length;
            int stop_p = Receive.IndexOf(Config.RFID.Stop);
            string Str = Receive;

            // The length is compared as text, so Config.RFID.Length must hold the digits exactly,
            // e.g. "20".
            if (Str.Length.ToString() != Config.RFID.Length)
            {
                return false;
            }

            try
            {
                foreach (RFIDModel rfid in Config.RFID.List)
                {
                    rfid.Value = string.Empty;
                    // Example: Start "3" and Stop "5" copy Str[2], Str[3] and Str[4].
                    for (int i = Convert.ToInt32(rfid.Start); i < (Convert.ToInt32(rfid.Stop) + 1); i++)
                    {
                        rfid.Value += Str[i - 1];
                    }
                }
                return true;
            }
            catch
            {
                // A non-numeric bound or a position past the end lands here; fields already filled
                // keep their new values.
                return false;
            }
        }
        #endregion
    }
}
