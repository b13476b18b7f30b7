/*
 * Builds the main window as four image windows above four log boxes, with a result strip on top,
 * and publishes those eight controls through UiModel in the constructor, before OnLoad runs.
 * OnLoad points the callbacks of several processing singletons at the labels and the first log
 * box, binds windows and text boxes through VisionDataHandle, starts the devices and the IO input
 * thread, and sets VisionRuning last. Closing clears that flag, stops and releases the devices and
 * saves the configuration.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AutoMachineBLL;
using AutoMachineDAL;
using AutoMachineModel;
using ViewWindow;

namespace AutoMachine
{
    /// <summary>
    /// 主界面：四个图像窗口和四个日志框，结果与产量显示，启动设备
    /// </summary>
    public class FormMain : Form
    {
        private readonly Label lblResult = new Label { AutoSize = true, Font = new Font(FontFamily.GenericSansSerif, 16) };
        private readonly Label lblProduct = new Label { AutoSize = true, Font = new Font(FontFamily.GenericSansSerif, 12) };

        public FormMain()
        {
            Text = "AutoMachine " + ConfigManager.Instance.ConfigMachineID.MachineID;
            Size = new Size(1280, 800);
            // There are four 25% columns; row 0 takes 70% of the height for images and row 1 takes
            // the remaining 30% for logs.
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 4, RowCount = 2 };
            for (int i = 0; i < 4; i++) table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 70));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 30));
            var winds = new HalconWind[4];
            var boxes = new TextBox[4];
            for (int i = 0; i < 4; i++)
            {
                winds[i] = new HalconWind { Dock = DockStyle.Fill, BackColor = Color.Black };
                boxes[i] = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, ReadOnly = true };
                // Column i holds window i above box i, and index i becomes RunTimeWind(i+1) and
                // TxtBox(i+1) below.
                table.Controls.Add(winds[i], i, 0);
                table.Controls.Add(boxes[i], i, 1);
            }
            var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 40 };
            top.Controls.Add(lblResult);
            top.Controls.Add(lblProduct);
            // The Fill table is added before the Top panel, so WinForms docks the panel first and
            // the grid takes only the space below it.
            Controls.Add(table);
            Controls.Add(top);

            UiModel.Instance.RunTimeWind1 = winds[0];
            UiModel.Instance.RunTimeWind2 = winds[1];
            UiModel.Instance.RunTimeWind3 = winds[2];
            UiModel.Instance.RunTimeWind4 = winds[3];
            UiModel.Instance.TxtBox1 = boxes[0];
            UiModel.Instance.TxtBox2 = boxes[1];
            UiModel.Instance.TxtBox3 = boxes[2];
            UiModel.Instance.TxtBox4 = boxes[3];
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            TextBox log = UiModel.Instance.TxtBox1;
            // Success shows OK, 未收到产品 shows 无产品, and every other code shows NG; e.g. Success at
            // time t shows "OK  t".
            VisionHandle.Instance.DelUpdateUI = (s, time) => ShowText(lblResult, (s == (int)ErrorCode.Success ? "OK" : s == (int)ErrorCode.未收到产品 ? "无产品" : "NG") + "  " + time);
            VisionHandle.Instance.DelShowProductData = (all, ok, ng, yield) => ShowText(lblProduct, "总数:" + all + "  OK:" + ok + "  NG:" + ng + "  良率:" + yield);
            VisionHandle.Instance.ShowVisionLog = str => LogHelper.WriteVisionLog(log, str);
            SerialHandal.Instance.Evt_SerialReceive += str => LogHelper.WriteVisionLog(log, str);
            //测量结果显示（流程中无空判断调用的委托）
            Woofer音圈同心度.Instance.DelShowMeasureData = (ad, be, cf, hk, be2, hk2, res) => LogHelper.WriteVisionLog(log, "AD:" + ad + " BE:" + be + " CF:" + cf + " HK:" + hk + " BE距离:" + be2 + " HK距离:" + hk2);
            Woofer磁路同心度M330.Instance.DelShowMeasureData = (val, res) => LogHelper.WriteVisionLog(log, string.Join(" ", val));
            Woofer球顶音膜同心度.Instance.DelShowMeasureData = (ac, bd, ef, ac2, bd2, ef2) => LogHelper.WriteVisionLog(log, "AC:" + ac + " BD:" + bd + " EF:" + ef + " AC2:" + ac2 + " BD2:" + bd2 + " EF2:" + ef2);
            Woofer弯线尺寸自动线.Instance.DelShowColidNoYield = (coil, ok, ng) => LogHelper.WriteVisionLog(log, "线号" + coil + " OK:" + ok + " NG:" + ng);

            // UiModel was filled in the constructor, so all eight controls exist before these
            // binding calls run.
            VisionDataHandle.Instance.BindingHwim();
            VisionDataHandle.Instance.BindingTextbox();
            // Sender is set before DeviceInit, and the devices are initialized before they are
            // started; VisionRuning is turned on only after the IO thread is launched.
            DeviceManager.Instance.Sender = this;
            DeviceManager.Instance.DeviceInit();
            DeviceManager.Instance.DeviceStart();
            IOBoardHandle.Instance.IoBoardInPutThread();
            VisionHandle.VisionRuning = true;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The running flag is cleared before the devices stop and are released, and the
            // configuration is saved before the base handler raises FormClosing.
            VisionHandle.VisionRuning = false;
            DeviceManager.Instance.DeviceStop();
            DeviceManager.Instance.DeviceRelease();
            ConfigManager.Instance.ConfigSave.Save();
            base.OnFormClosing(e);
        }

        private void ShowText(Label label, string text)
        {
            if (label.IsDisposed) return;
            // From another thread the update is posted with BeginInvoke, and the calling thread
            // does not wait for it.
            if (label.InvokeRequired) label.BeginInvoke(new Action(() => label.Text = text));
            else label.Text = text;
        }
    }
}
