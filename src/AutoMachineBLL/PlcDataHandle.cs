/*
 * Singleton used to add, edit and remove PLC controllers and their items. It holds no data of its
 * own: Config, PlcEdit, CurrentPlc and PlcItemEdit read and write the ConfigSiemensPLC object in
 * ConfigManager. EditPlc works on PlcEdit and the item methods work on CurrentPlc and PlcItemEdit,
 * so those must be set first. Duplicate checks are separate methods; the add methods themselves do
 * not check.
 */
using AutoMachineDAL;
using AutoMachineModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace AutoMachineBLL
{
   public class PlcDataHandle
    {
        private PlcDataHandle() { }

        private static PlcDataHandle instance = new PlcDataHandle();
        public static PlcDataHandle Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// 我装载配置的类
        /// </summary>
        public ConfigPlcSiemens Config { get { return ConfigManager.Instance.ConfigSiemensPLC; } }
        /// <summary>
        /// 我编辑的PLC
        /// </summary>
        public SinglePlc PlcEdit
        {
            get
            {
                // Reads through to the shared configuration, so a value set here is seen by every
                // user of ConfigManager.
                return ConfigManager.Instance.ConfigSiemensPLC.EditPlc;
            }
            set
            {
                ConfigManager.Instance.ConfigSiemensPLC.EditPlc = value;
            }
        }
        /// <summary>
        /// 我当前选中的plc控制器
        /// </summary>
        public SinglePlc CurrentPlc
        {
            get
            {
                return ConfigManager.Instance.ConfigSiemensPLC.CurrentPlc;
            }
            set
            {
                ConfigManager.Instance.ConfigSiemensPLC.CurrentPlc = value;
            }
        }

        /// <summary>
        /// 判断输入ID与已有ID是否重复
        /// </summary>
        /// <param name="inputId"></param>
        /// <returns>false 没有        true 已经有了</returns>
        public bool IdRepeatabilityCheck(string inputId)
        {
            // A null list means there are no PLCs, so no ID can collide.
            if (Config.AllSimensPLC == null)
            {
                return false;
            }

            foreach (var item in Config.AllSimensPLC)
            {
                // Uses an exact, case-sensitive string comparison.
                if (item.PlcID == inputId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 增——增减plc控制器——添加
        /// </summary>
        public void AddPlc(SinglePlc singlePlc)
        {
            // Adds without checking the ID; call IdRepeatabilityCheck first to keep IDs unique.
            Config.AllSimensPLC.Add(singlePlc);
        }

        /// <summary>
        /// 删——增减plc控制器——删除
        /// </summary>
        /// <param name="singlePlc"></param>
        public void DeletePlc(SinglePlc singlePlc)
        {
            if (singlePlc != null)
            {
                Config.AllSimensPLC.Remove(singlePlc);
                // CurrentPlc is cleared even when the removed PLC was not the current one.
                CurrentPlc = null;
            }
        }

        /// <summary>
        /// 改——编辑plc——编辑
        /// </summary>
        public bool EditPlc(bool isActive, string machineID, string iP, string machineName, string descrip)
        {
            // Keeping PlcEdit's own ID is allowed. Only an ID held by another PLC is refused, with
            // a message box and no field changed.
            if (IdRepeatabilityCheck(machineID) && machineID != PlcEdit.PlcID)
            {
                MessageBox.Show("ID重复");
                return false;
            }
            PlcEdit.IsActive = isActive;
            PlcEdit.PlcID = machineID;
            PlcEdit.IP = iP;
            PlcEdit.MachineName = machineName;
            PlcEdit.Descrip = descrip;
            return true;
        }

        /// <summary>
        /// plc——addPlc/editPlc——编辑用
        /// </summary>
        /// <param name="Config">配置文件——总plc数据</param>
        /// <param name="plcID"></param>
        /// <returns></returns>
        public static SinglePlc GetPlcByID(ConfigPlcSiemens Config, string plcID)
        {
            try
            {
                // Returns the first PLC whose ID matches, or null. An exception, such as one from
                // a null list, is logged and also gives null.
                for (int i = 0; i < Config.AllSimensPLC.Count; i++)
                {
                    if (Config.AllSimensPLC[i].PlcID == plcID)
                        return Config.AllSimensPLC[i];
                }
                return null;
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
                return null;
            }
        }

        /// <summary>
        /// 编辑用
        /// </summary>
        public PlcItem PlcItemEdit
        {
            get
            {
                return ConfigManager.Instance.ConfigSiemensPLC.EditItem;
            }
            set
            {
                ConfigManager.Instance.ConfigSiemensPLC.EditItem = value;
            }
        }
        /// <summary>
        /// 增
        /// </summary>
        public bool AddItem(string itemName, bool isActive, bool plcTigger, string address, string vartype, string varCount, string descrip)
        {
            try
            {
                // Convert.ToInt32 throws on non-numeric text such as "abc"; the catch logs it and
                // returns false before anything is added. A null string converts to 0.
                PlcItem item = new PlcItem()
                {
                    ItemName = itemName,
                    IsActive = isActive,
                    PlcTrigger = plcTigger,
                    Address = address,
                    VarType = vartype,
                    VarCount = Convert.ToInt32(varCount),
                    Descrip = descrip
                };
                // CurrentPlc must be set. The item is appended without a name check;
                // ItemRepeatabilityCheck provides that check.
                CurrentPlc.PLCItems.Add(item);
                return true;
            }
            catch (Exception er)
            {
                LogHelper.WriteErrorLog(er);
                return false;
            }
        }

        /// <summary>
        /// 删
        /// </summary>
        public void DeleteItem(PlcItem plcItem)
        {
            // Does nothing when either the item or CurrentPlc is null.
            if (plcItem != null && CurrentPlc != null)
            {
                CurrentPlc.PLCItems.Remove(plcItem);
            }
        }

        /// <summary>
        /// 改
        /// </summary>
        public bool EditItem(string itemName, bool isActive, bool plcTigger, string address, string vartype, string varCount, string descrip)
        {
            try
            {
                // The count is parsed before any field is written, so a bad count leaves the
                // edited item unchanged.
                int count = Convert.ToInt32(varCount);
                PlcItemEdit.ItemName = itemName;
                PlcItemEdit.IsActive = isActive;
                PlcItemEdit.PlcTrigger = plcTigger;
                PlcItemEdit.Address = address;
                PlcItemEdit.VarType = vartype;
                PlcItemEdit.VarCount = count;
                PlcItemEdit.Descrip = descrip;
                return true;
            }
            catch (Exception er)
            {
                LogHelper.WriteErrorLog(er);
                return false;
            }

        }

        /// <summary>
        /// 判断输入项目名称和已有名称是否重复
        /// </summary>
        /// <param name="str"></param>
        /// <returns>false 没有  true 已经有了</returns>
        public bool ItemRepeatabilityCheck(string str)
        {
            // A null item list means there is nothing to collide with; CurrentPlc itself must
            // still be non-null.
            if (CurrentPlc.PLCItems == null)
            {
                return false;
            }

            foreach (var item in CurrentPlc.PLCItems)
            {
                // A name equal to the edited item's own name is not a duplicate, so keeping the
                // same name passes. EditItem is read only when a name matches, and must then be
                // non-null.
                if (item.ItemName == str && str != ConfigManager.Instance.ConfigSiemensPLC.EditItem.ItemName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 查
        /// </summary>
        /// <param name="PLCItems"></param>
        /// <param name="ItemName"></param>
        /// <returns></returns>
        public static PlcItem GetItemByName(BindingList<PlcItem> PLCItems, string ItemName)
        {
            try
            {
                for (int i = 0; i < PLCItems.Count; i++)
                {
                    // Returns the first item with the exact name, or null when none matches or the
                    // list access throws.
                    if (PLCItems[i].ItemName == ItemName)
                        return PLCItems[i];
                }
                return null;
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
                return null;
            }
        }
    }
}
