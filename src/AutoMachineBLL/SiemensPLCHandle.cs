/*
 * Resolves named PLC reads and writes and handles value-change events. SearchPlcItem maps a
 * machine ID and item name to an active PlcItem on an active PLC in ConfigPlcSiemens. ReadPLC and
 * WritePLC pass that item to the SiemensPlcHelper owned by DeviceManager's DevicePlcSiemens,
 * returning null or doing nothing when no item matches. PlcValueChange finds the PLC holding a
 * changed item. For the machine named "内存条组装", a true "触发视觉" value starts the vision job named
 * "1".
 */
using System;
using AutoMachineDAL;
using AutoMachineModel;

namespace AutoMachineBLL
{
    public class SiemensPLCHandle
    {

        #region -------单例-------

        private SiemensPLCHandle()
        {
        }

        public static SiemensPLCHandle Instance { get; } = new SiemensPLCHandle();

        #endregion

        /// <summary>
        /// Evaluated on every access, so it always uses whichever DevicePlcSiemens DeviceManager
        /// holds at that moment.
        /// </summary>
        public SiemensPlcHelper SiemensPlcClient => DeviceManager.Instance.DevicePlcSiemens.SiemensPlcClient;


        public ConfigPlcSiemens Config => ConfigManager.Instance.ConfigSiemensPLC;


        /// <summary>
        /// Returns the first matching item. Inactive PLCs and inactive items are skipped, so a
        /// match there gives null, the same as no match at all.
        /// </summary>
        public PlcItem SearchPlcItem(string pMachineID, string pItemName)
        {

            foreach (SinglePlc onePlcModel in Config.AllSimensPLC)
            {
                if (!(onePlcModel.PlcID.Equals(pMachineID) == true && onePlcModel.IsActive))
                {
                    continue;
                }
                foreach (PlcItem OnePlcItemModel in onePlcModel.PLCItems)
                {
                    if (!OnePlcItemModel.IsActive)
                    { continue; }
                    if (OnePlcItemModel.ItemName.Equals(pItemName))
                    {
                        return OnePlcItemModel;
                    }
                }
            }
            return null;
        }

        public Object ReadPLC(string pMachineID, string pItemName)
        {
            var plcItem = SearchPlcItem(pMachineID, pItemName);
            if (plcItem != null)
            {
                return this.SiemensPlcClient.ReadPLC(plcItem, pMachineID);
            }

            return null;
        }

        public void WritePLC(string pMachineID, string pItemName, Object pWriteValue)
        {
            var plcItem = SearchPlcItem(pMachineID, pItemName);
            if (plcItem != null)
            {
                SiemensPlcClient.WritePLC(plcItem, pMachineID, pWriteValue);
            }
        }
        public void PlcValueChange(PlcItem plcItem)
        {
            // A null new value is ignored. Otherwise only the first PLC whose item list contains
            // this item is dispatched.
            if (plcItem.ValueNew == null) return;
            foreach (SinglePlc plc in Config.AllSimensPLC)
            {
                if (plc.PLCItems.Contains(plcItem))
                {
                    DealPlcValueChanged(plcItem, plc);
                    break;
                }
            }
        }

        private void DealPlcValueChanged(PlcItem plcItem, SinglePlc pSinglePlc)
        {
            var machineId = pSinglePlc.PlcID;
            var machineName = pSinglePlc.MachineName;
            // Items named "心跳" are ignored before any dispatch by machine name.
            if (plcItem.ItemName.Equals("心跳")) return;

            switch (machineName)
            {
                case "内存条组装":
                    DealValueChanged(plcItem);
                    break;
                default:
                    break;
            }

        }

        public void DealValueChanged(PlcItem plcItem)
        {
            // Equals(false) returns early only for a boxed bool false. Other values go on to the
            // name switch, where the vision trigger also needs ToString() to give "True".
            if (plcItem.ValueNew.Equals(false))
                return;
            switch (plcItem.ItemName)
            {
                case "触发视觉":
                    if (plcItem.ValueNew.ToString() == "True")
                    {
                        VisionHandle.Instance.VisionTest(ConfigVision.GetVisionJobByName("1"));
                    }
                    break;
            }

        }

    }
}
