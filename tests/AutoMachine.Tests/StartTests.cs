/*
 * Creates and shows the real main form once, then checks what startup leaves behind. The form must
 * be DeviceManager's Sender, UiModel's window 4 and text box 4 must sit inside it, six devices
 * must be registered and vision must be running, with no bytes added to today's error log. It then
 * pulses simulated input 3 through IOC0640.SetInBit and polls until the IO input thread resets
 * Trigger to 0. Closing the form must stop vision. IoThreadStarted is a static flag recording that
 * the input thread is now running in this process.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using AutoMachineBLL;
using AutoMachineDAL;
using AutoMachineModel;
using csIOC0640;
using Xunit;

namespace AutoMachine.Tests
{
    /// <summary>
    /// 程序启动：主界面显示后窗口进入 UiModel，六个设备初始化并启动，IO 输入线程运行
    /// </summary>
    public class StartTests
    {
        /// <summary>IO 输入线程已开（无法停止，每个进程只开一个）</summary>
        internal static bool IoThreadStarted;

        [Fact]
        public void FormMain_Shown_BindsWindowsStartsDevicesAndIoThread()
        {
            string errorLog = Path.Combine(FolderHelper.AppPath, "Log", DateTime.Now.ToString("yyyy-MM-dd") + "_Error.log");
            // Only the log's length is compared, so existing content from earlier runs doesn't
            // matter.
            long errorsBefore = File.Exists(errorLog) ? new FileInfo(errorLog).Length : 0;
            ThreadPool.SetMinThreads(32, 32);   //IO 输入线程等无限循环各占一个线程池线程
            using (var form = new FormMain())
            {
                IOBoardHandle.Instance.InPut[5] = true;   //输入线程读初始输入时清掉
                form.Show();
                IoThreadStarted = true;
                // Shown-time work is posted to the message loop, so the assertions below only hold
                // after the queue has been pumped.
                Application.DoEvents();

                Assert.Same(form, DeviceManager.Instance.Sender);
                Assert.True(form.Contains(UiModel.Instance.RunTimeWind4));
                Assert.True(form.Contains(UiModel.Instance.TxtBox4));
                Assert.Equal(6, DeviceManager.Instance.DevicesCollection.Count);
                Assert.True(VisionHandle.VisionRuning);
                Assert.Equal(errorsBefore, File.Exists(errorLog) ? new FileInfo(errorLog).Length : 0);

                //输入3（上下料复位）一个脉冲由启动的输入线程处理，穴位清零（上升、下降沿都清零：
                //另一个输入线程已在运行时，新线程读初始输入可能正好吃掉上升沿）
                for (int i = 0; i < 1000 && IOBoardHandle.Instance.InPut[5]; i++) Thread.Sleep(10);
                CurrentInfo.Trigger = 2;
                IOC0640.SetInBit(0, 3, true);
                // Holds the rising edge for up to 1 s, then releases it and waits up to 10 s more
                // for the reset.
                for (int i = 0; i < 100 && CurrentInfo.Trigger != 0; i++) Thread.Sleep(10);
                IOC0640.SetInBit(0, 3, false);
                for (int i = 0; i < 1000 && CurrentInfo.Trigger != 0; i++) Thread.Sleep(10);
                Assert.Equal(0, CurrentInfo.Trigger);
                for (int i = 0; i < 300 && IOBoardHandle.Instance.InPut[3]; i++) Thread.Sleep(10);

                form.Close();
                Assert.False(VisionHandle.VisionRuning);
            }
        }
    }
}
