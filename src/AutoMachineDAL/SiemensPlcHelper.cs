/*
 * Keeps one S7Plc connection per active PLC, keyed by PlcID, and after start polls every active
 * trigger item on a background thread about every 20 ms. When a read value differs from the item's
 * ValueNew, ValueNew is updated and PLC_ValueChanged is raised on the polling thread. The call
 * order is DoInit, DoStart, DoStop, then DoRelease.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using AutoMachineModel;
using SiemensPlc;

namespace AutoMachineDAL
{
    /// <summary>
    /// 西门子PLC通讯：按 PlcID 管理连接，启动后轮询 PlcTrigger 项，值变化时触发 PLC_ValueChanged
    /// </summary>
    public class SiemensPlcHelper
    {
        public delegate void DelPlcValueChanged(PlcItem plcItem, object value);
        public event DelPlcValueChanged PLC_ValueChanged;

        private readonly Dictionary<string, S7Plc> plcs = new Dictionary<string, S7Plc>();
        private readonly List<SinglePlc> activePlcs = new List<SinglePlc>();
        private Thread pollThread;
        /// <summary>
        /// The field is volatile so the poll thread sees DoStop's false without a lock.
        /// </summary>
        private volatile bool isRunning;

        public void DoInit(IEnumerable<SinglePlc> allPlc)
        {
            plcs.Clear();
            activePlcs.Clear();
            foreach (var plc in allPlc)
            {
                if (!plc.IsActive) continue;
                plcs[plc.PlcID] = new S7Plc(plc.IP);
                activePlcs.Add(plc);
            }
        }

        public void DoStart(IEnumerable<SinglePlc> allPlc)
        {
            // An Open failure throws out before the flag is set, so polling never starts.
            foreach (var plc in plcs.Values) plc.Open();
            isRunning = true;
            pollThread = new Thread(Poll) { IsBackground = true };
            pollThread.Start();
        }

        public void DoStop()
        {
            isRunning = false;
            // Waits for the current pass to end before the connections close, so Poll does no read
            // on a closed connection; the null check allows DoStop without DoStart.
            pollThread?.Join();
            pollThread = null;
            foreach (var plc in plcs.Values) plc.Close();
        }

        public void DoRelease()
        {
            plcs.Clear();
            activePlcs.Clear();
        }

        /// <summary>
        /// 读取（未配置的机台返回 null）
        /// </summary>
        public object ReadPLC(PlcItem item, string machineId)
        {
            if (!plcs.TryGetValue(machineId, out var plc)) return null;
            return plc.Read(item.Address, item.VarType, item.VarCount);
        }

        public void WritePLC(PlcItem item, string machineId, object value)
        {
            // An unknown machine id makes the write a silent no-op.
            if (!plcs.TryGetValue(machineId, out var plc)) return;
            plc.Write(item.Address, item.VarType, value);
        }

        // 轮询触发项
        private void Poll()
        {
            while (isRunning)
            {
                foreach (var plc in activePlcs)
                {
                    foreach (PlcItem item in plc.PLCItems)
                    {
                        if (!item.IsActive || !item.PlcTrigger) continue;
                        try
                        {
                            object value = ReadPLC(item, plc.PlcID);
                            // Arrays compare element by element, so {1,2} equals a new {1,2}; the
                            // first read fires whenever it differs from the initial ValueNew.
                            if (StructuralComparisons.StructuralEqualityComparer.Equals(value, item.ValueNew)) continue;   //多个值时按值比较数组
                            item.ValueNew = value;
                            // ValueNew is set before raising the event, and handlers run on this
                            // thread, so a slow handler delays the next read.
                            PLC_ValueChanged?.Invoke(item, value);
                        }
                        catch (Exception ex)
                        {
                            // A failed read is logged and leaves ValueNew unchanged, so the item
                            // is retried on the next pass.
                            LogHelper.WriteErrorLog(ex);
                        }
                    }
                }
                Thread.Sleep(20);
            }
        }
    }
}
