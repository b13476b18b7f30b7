/*
 * Runs Halcon vision jobs and turns inspection results into production counts and IO outputs.
 * VisionTest starts TestOnce on a background thread for a job, while JobExe runs a job
 * synchronously and reports pass or fail. Both reset every tool, run each enabled tool's Method
 * and Dispresult in list order, and display the elapsed time. Trigger runs one inspection routine,
 * chosen by the configured MachineID, on a Task, then feeds its result to UpdateProductionData,
 * the UI delegate and IOBoardHandle outputs. UpdateProductionData keeps totals at index 0 and
 * per-cavity counts at index CurrentInfo.Trigger.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using AutoMachineDAL;
using AutoMachineModel;
using HalconDotNet;
namespace AutoMachineBLL
{
    public class VisionHandle
    {
        #region -------单例-------

        private VisionHandle()
        {
        }

        public static VisionHandle Instance { get; } = new VisionHandle();

        #endregion

        #region -------属性-------

        /// <summary>
        /// Set from outside. Each delegate is null-checked before it is invoked, so an unassigned
        /// one is simply skipped.
        /// </summary>
        public DelShowProduct DelShowProductData;
        public DelUpdateUI DelUpdateUI;
        public ShowVisionLog ShowVisionLog;

        /// <summary>
        /// Guards the one-time Halcon system settings applied by whichever of TestOnce or JobExe
        /// runs first.
        /// </summary>
        private bool _isFirstTime = true;
        private static readonly object locker = new object();
        /// <summary>
        /// Last inspection task started by Trigger. The next Trigger waits for it before starting
        /// another.
        /// </summary>
        private Task taskrun;

        /// <summary>
        /// VisionRunning is set to false when a Trigger task ends. VisionRuning is the flag Trigger
        /// checks before starting.
        /// </summary>
        public static bool VisionRunning = false;
        public static bool VisionRuning = false;

        #endregion
        //单次测试
        public void VisionTest(VisionJob visionJob)
        {
            if (visionJob == null) return;
            // An earlier run of the same job is aborted and joined before the new thread starts,
            // so each VisionTest call leaves one test thread running for that job.
            if (visionJob.thread != null)
            {
                visionJob.thread.Abort(); //间接触发报错
                visionJob.thread.Join();
            }
            // A background thread, so it does not keep the process alive at exit.
            visionJob.thread = new Thread(TestOnce)
            {
                IsBackground = true
            };
            visionJob.thread.Start(visionJob);
        }

        public void ResetVisionJob(VisionJob visionJob)
        {
            if (visionJob == null) return;
            // Stops any running test thread first, so tools are not reset while a run is still
            // using them.
            if (visionJob.thread != null)
            {
                visionJob.thread.Abort(); //间接触发报错
                visionJob.thread.Join();
            }
            foreach (VisionTool visionTool in visionJob.ToolList)
            {
                visionTool.Reset();
            }
        }

        public void TestOnce(object visionJob)
        {
            if (_isFirstTime)
            {
                // clip_region false stops Halcon from clipping regions to the image size.
                // temporary_mem_cache false turns off its temporary memory cache.
                HOperatorSet.SetSystem("clip_region", "false");
                HOperatorSet.SetSystem("temporary_mem_cache", "false");
                _isFirstTime = false;
            }
            // The thread start argument arrives as object. Anything that is not a VisionJob
            // returns silently.
            if (!(visionJob is VisionJob)) return;
            VisionJob vj = visionJob as VisionJob;
            foreach (VisionTool visionTool in vj.ToolList)
            {
                visionTool.Reset();
            }
            var result = true;
            try
            {
                LogHelper.WriteVisionLog(vj.textBox, "----------------Start---------------");
                HTuple t1, t2;
                HOperatorSet.CountSeconds(out t1);
                foreach (VisionTool visionTool in vj.ToolList)
                {
                    if (!visionTool.toolenable) continue;
                    visionTool.Method();
                    visionTool.Dispresult();
                    if (!visionTool.IsSuccess)
                    {
                        result = false;
                    }
                }
                HOperatorSet.CountSeconds(out t2);
                // CountSeconds gives seconds, so a difference of 0.01234 becomes "12.34ms".
                var time = ((t2 - t1) * 1000).TupleString("0.2f") + "ms";
                vj.hwim.DispMessage(time, 370, 20, 16, Color.Orange, false);
            }
            catch (Exception ee)
            {
                LogHelper.WriteErrorLog(ee);
                result = false;
            }
        }

        public bool JobExe(VisionJob visionJob)
        {
            if (_isFirstTime)
            {
                HOperatorSet.SetSystem("clip_region", "false");
                HOperatorSet.SetSystem("temporary_mem_cache", "false");
                _isFirstTime = false;
            }
            VisionJob vj;
            // A null job returns false without running anything.
            if ((vj = visionJob) == null) return false;
            //重置
            foreach (VisionTool visionTool in vj.ToolList)
            {
                visionTool.Reset();
            }
            var result = true;
            try
            {
                HTuple t1, t2;
                HOperatorSet.CountSeconds(out t1);
                foreach (VisionTool visionTool in vj.ToolList)
                {
                    if (!visionTool.toolenable) continue;
                    HTuple toolS, toolE;
                    HOperatorSet.CountSeconds(out toolS);
                    visionTool.Method();                    
                    visionTool.Dispresult();
                    // After the tool named "采集" runs, "E0" is sent to the "RFID" server connection
                    // whether or not that tool succeeded.
                    if (visionTool.toolname == "采集")
                    {
                        ServerHandal.Instance.ServerSend("RFID", "E0");
                    }
                    if (!visionTool.IsSuccess)
                    {
                        result = false;
                    }
                    HOperatorSet.CountSeconds(out toolE);
                    var tooltime = ((toolE - toolS) * 1000).TupleString("0.2f") + "ms";
                }
                this.ShowVisionLog?.Invoke("完成！");
                HOperatorSet.CountSeconds(out t2);
                var time = ((t2 - t1) * 1000).TupleString("0.2f") + "ms";
                vj.hwim.DispMessage(time, 370, 20, 16, Color.Orange, false);
            }
            catch (Exception ee)
            {
                LogHelper.WriteErrorLog(ee);
                result = false;
            }
            // True only if no exception occurred and every enabled tool reported IsSuccess.
            // Disabled tools are not counted.
            return result;
        }

        /// <summary>
        /// 更新生产数据
        /// </summary>
        /// <param name="s"></param>
        public void UpdateProductionData(int s)
        {
            var b = true;
            // A 未收到产品 result is not counted at all. NG counts as a fail, and any other code,
            // Success included, counts as a pass.
            if (s == (int)ErrorCode.未收到产品) return;
            if (s == (int)ErrorCode.NG)
            {
                b = false;
            }
            if (s == (int)ErrorCode.Success)
            {
                b = true;
            }

            var saveModel = ConfigManager.Instance.ConfigSave.SaveModel;
            //整机
            saveModel.AllNumber[0]++;
            if (b)
            {
                saveModel.OkNumber[0]++;
                saveModel.ContinuousNG[0] = 0;
            }
            else
            {
                saveModel.ContinuousNG[0]++;
                // Three NG results in a row log an alarm and, when AlarmActive is set, set the PLC
                // alarm output. An OK result resets the run to 0.
                if (saveModel.ContinuousNG[0] >= 3)
                {
                    LogHelper.WriteAlarmLog("连续3pcs不良");
                    if (ConfigManager.Instance.ConfigSave.SaveModel.AlarmActive) IOBoardHandle.Instance.SetOutPut(Out.PLC报警,true); 
                    //报警IO
                }
                saveModel.NgNumber[0]++;
            }
            // Yield is OkNumber divided by AllNumber after this unit is counted, so AllNumber is
            // at least 1 here.
            saveModel.Yield[0] = saveModel.OkNumber[0] / saveModel.AllNumber[0];

            //总良率预警
            if (saveModel.Yield[0] < saveModel.EarlyWarningYield)
            {
                LogHelper.WriteEarlyAlarmLog("总良率预警,当前良率：" + saveModel.Yield[0]);
                // Output 2 follows total yield against EarlyWarningYield: it is set while yield is
                // below that limit and cleared once yield is at or above it.
                IOBoardHandle.Instance.SetOutPut(2, true);
            }
            else
            {
                IOBoardHandle.Instance.SetOutPut(2,false); 
            }
            //总良率报警
            if (saveModel.Yield[0] < saveModel.WarningYield)
            {
                // The PLC alarm output is cleared only when yield is at or above WarningYield and
                // the total NG run is under 3. An alarm raised by either condition stays on until
                // both are clear.
                LogHelper.WriteAlarmLog("总良率报警,当前良率：" + saveModel.Yield[0]);
                if (ConfigManager.Instance.ConfigSave.SaveModel.AlarmActive) IOBoardHandle.Instance.SetOutPut(Out.PLC报警, true);
                //报警IO
            }
            else if (saveModel.ContinuousNG[0] < 3) { IOBoardHandle.Instance.SetOutPut(Out.PLC报警,false); }

            // Totals are sent to the UI before the per-cavity counts are updated.
            DelShowProductData?.Invoke(saveModel.AllNumber[0].ToString(),
                saveModel.OkNumber[0].ToString(),
                saveModel.NgNumber[0].ToString(),
                saveModel.Yield[0].ToString());
            //更新单针数据
            if (CurrentInfo.Trigger == 0) return;
            // Reached only when CurrentInfo.Trigger is not 0. Two NG results in a row on the same
            // cavity raise the alarm. The per-cavity yield checks below only write logs and never
            // change outputs.
            saveModel.AllNumber[CurrentInfo.Trigger]++;
            if (b)
            {
                saveModel.ContinuousNG[CurrentInfo.Trigger] = 0;
                saveModel.OkNumber[CurrentInfo.Trigger]++;
            }
            else
            {
                saveModel.ContinuousNG[CurrentInfo.Trigger]++;
                if (saveModel.ContinuousNG[CurrentInfo.Trigger] >= 2)
                {
                    LogHelper.WriteAlarmLog("第" + CurrentInfo.Trigger + "穴连续不良");
                    if (ConfigManager.Instance.ConfigSave.SaveModel.AlarmActive) IOBoardHandle.Instance.SetOutPut(Out.PLC报警, true);
                    //报警
                }
                saveModel.NgNumber[CurrentInfo.Trigger]++;
            }
            saveModel.Yield[CurrentInfo.Trigger] = saveModel.OkNumber[CurrentInfo.Trigger] / saveModel.AllNumber[CurrentInfo.Trigger];
            //分穴良率预警
            if (saveModel.Yield[CurrentInfo.Trigger] < saveModel.EarlyWarningYield)
            {
                LogHelper.WriteEarlyAlarmLog("分穴良率预警,当前" + CurrentInfo.Trigger + "穴良率：" + saveModel.Yield[CurrentInfo.Trigger]);
            }
            //分穴良率报警
            if (saveModel.Yield[CurrentInfo.Trigger] < saveModel.WarningYield)
            {
                LogHelper.WriteAlarmLog("分穴良率报警,当前" + CurrentInfo.Trigger + "穴良率：" + saveModel.Yield[CurrentInfo.Trigger]);
            }

        }

        public void Trigger(bool UpdateData)
        {
            // When VisionRuning is false, output 4 is cleared and the trigger is dropped with a
            // log message.
            if (!VisionRuning)
            {
                IOBoardHandle.Instance.SetOutPut(4, false);
                ShowVisionLog?.Invoke("流程运行中,return");
                return;
            }
            if (taskrun != null)
            {
                // Waits for the previous inspection, so Trigger blocks its caller until that task
                // finishes. Inspections started from one caller therefore run one after another.
                Task.WaitAll(taskrun);
                ShowVisionLog?.Invoke("流程运行Task");
            }
            taskrun = new Task(() =>
            {
                try
                {
                    HTuple t1, t2;
                    HOperatorSet.CountSeconds(out t1);
                    int result = 0;
                    // MachineID selects a single inspection routine. An ID not listed here leaves
                    // result at 0, which then goes through the same steps as any other code.
                    switch (ConfigManager.Instance.ConfigMachineID.MachineID)
                    {
                        case "手动线ModelMesh位置度":
                            result = ModelMesh位置度检测.Instance.ModelMesh位置度检测测试();
                            break;

                        case "手动线ModuleFpc位置度":
                            result = MoudelFPC位置检测.Instance.MoudelFPC位置();
                            break;

                        case "手动线Woofer音圈弯线":
                            result = Woofer弯线尺寸.Instance.Woofer弯线尺寸测试();
                            break;

                        case "手动线Woofer音圈同心度":
                            result = Woofer音圈同心度.Instance.Woofer音圈同心度测试();
                            break;

                        case "自动线HarpPlug胶水二维码":
                            result = ModuleHarpPlug胶水二维码.Instance.ModuleHarpPlug胶水二维码检测();
                            break;

                        case "自动线ModulePlug位置度":
                            result = ModulePlug位置度检测.Instance.ModulePlug位置度测试();
                            break;

                        case "自动线TweeterMesh位置度":
                            result = TweeterMesh位置度检测.Instance.TweeterMesh位置度检测测试();
                            break;

                        case "自动线Tweeter音膜小盖同心度":
                            result = Tweeter音膜小盖同心度.Instance.Tweeter音膜小盖同心度测试();
                            break;

                        case "自动线Tweeter音圈尺寸同心度":
                            result = Tweeter音圈尺寸同心度.Instance.Tweeter音圈尺寸同心度检测();
                            break;

                        case "自动线Tweeter音圈弯线P2":
                            result = Tweeter音圈弯线P2.Instance.Tweeter音圈弯线测试();
                            break;
                        case "自动线Tweeter音圈弯线EVT":
                            result = Tweeter音圈弯线EVT.Instance.Tweeter音圈弯线测试();
                            break;
                        case "自动线Woofer音圈同心度":
                            result = Woofer音圈同心度.Instance.Woofer音圈同心度测试();
                            break;

                        case "自动线Woofer音圈弯线":
                            result = Woofer弯线尺寸自动线.Instance.Woofer弯线尺寸测试();
                            break;

                        case "自动线Tweeter磁路同心度":
                            result = Tweeter磁路同心度.Instance.Tweeter磁路同心度测试();
                            break;
                        case "自动线Tweeter球顶音膜":
                            result = Tweeter球顶音膜.Instance.Tweeter球顶音膜测试();
                            break;
                        case "自动线Woofer球顶音膜":
                            result = Woofer球顶音膜同心度.Instance.Woofer球顶音膜同心度测试();
                            break;

                        case "自动线Woofer磁路同心度M330":
                            result = Woofer磁路同心度M330.Instance.Woofer磁路同心度测试();
                            break;
                        case "自动线Woofer磁路同心度M290":
                            result = Woofer磁路同心度M290.Instance.Woofer磁路同心度测试();
                            break;
                    }
                    // Counts are updated only when the caller asks for it.
                    if (UpdateData)
                        UpdateProductionData(result);
                    HOperatorSet.CountSeconds(out t2);
                    var time = ((t2 - t1) * 1000).TupleString("0.2f") + "ms";
                    DelUpdateUI?.Invoke(result, time);
                    // Success calls SetOutPut2(5), 未收到产品 calls SetOutPut2(3), and NG does nothing
                    // extra. On every path, including an exception, output 4 is then cleared and
                    // VisionRunning is set to false.
                    switch (result)
                    {
                        case (int)ErrorCode.Success:
                            IOBoardHandle.Instance.SetOutPut2(5);
                            break;

                        case (int)ErrorCode.NG:
                            break;

                        case (int)ErrorCode.未收到产品:
                            IOBoardHandle.Instance.SetOutPut2(3);
                            break;
                    }
                    IOBoardHandle.Instance.SetOutPut(4, false);
                    VisionRunning = false;
                }
                catch (Exception ex)
                {
                    LogHelper.WriteErrorLog(ex);
                    ShowVisionLog?.Invoke("Catch");
                    IOBoardHandle.Instance.SetOutPut(4, false);
                    VisionRunning = false;
                }
                System.Diagnostics.Debug.WriteLine(Thread.CurrentThread.ManagedThreadId);
                System.Diagnostics.Debug.WriteLine(System.Diagnostics.Process.GetCurrentProcess().Threads.Count);
            });
            // Start queues the task, and Trigger returns without waiting for this run.
            taskrun.Start();
        }

    }
}
