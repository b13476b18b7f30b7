/*
 * Looks up an RFID field definition by exact name in the configured list and returns the first
 * match or null.
 */
using System;
using AutoMachineDAL;
using AutoMachineModel;

namespace AutoMachineBLL
{
    public class RFIDDataHandle
    {
        /// <summary>
        /// 按名称取RFID字段，没有返回 null
        /// </summary>
        public static RFIDModel GetRfidByName(ConfigRFID Config, string name)
        {
            try
            {
                foreach (RFIDModel rfid in Config.RFID.List)
                {
                    if (rfid.Name == name)
                        return rfid;
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any exception during the search, such as a null configuration, is logged and
                // reported as not found.
                LogHelper.WriteErrorLog(ex);
                return null;
            }
        }
    }
}
