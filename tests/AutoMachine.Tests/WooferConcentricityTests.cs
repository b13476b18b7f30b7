/*
 * Tests the woofer voice-coil concentricity routine (manual and automatic line) and the
 * dome-diaphragm concentricity routine, starting each one through VisionHandle.Trigger with the
 * machine ID choosing the routine. The constructor resets config, installs fresh run windows,
 * points image saving at a temporary folder, sets trigger 1, initialises the IO board, raises
 * input 0 bit 6 and marks vision as running. Dispose waits out the output pulses and restores all
 * of these. Each test draws one BMP with Folder, builds one or more jobs reading it with Job and
 * Line, and calls Run. Run sets the machine ID, hooks DelUpdateUI, triggers, and waits for the
 * result. The display delegates store the shown values in the static coilShown or domeShown.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using AutoMachineBLL;
using AutoMachineDAL;
using AutoMachineModel;
using csIOC0640;
using ViewWindow;
using Xunit;
using static AutoMachine.Tests.VisionTestKit;

namespace AutoMachine.Tests
{
    /// <summary>
    /// Woofer音圈同心度（手动线/自动线）与 Woofer球顶音膜同心度：经 VisionHandle.Trigger 按 MachineID 运行
    /// </summary>
    public class WooferConcentricityTests : IDisposable
    {
        /// <summary>
        /// K is 0.00364536 mm per pixel. For example, 2884 × K gives 10.513, 6948 × K gives 25.328,
        /// 10 px gives 0.036 and 40 px gives 0.146.
        /// </summary>
        private const double K = 0.00366 * 0.996;   // 音圈流程写死的 mm/px
        private readonly ConfigSave save = ConfigManager.Instance.ConfigSave;
        private readonly string saveDir = Path.Combine(Path.GetTempPath(), "am-woofer-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// oldPath is filled in the constructor from the shared ConfigSave and written back in
        /// Dispose.
        /// </summary>
        private readonly string oldId = ConfigManager.Instance.ConfigMachineID.MachineID, oldPath;
        private readonly double oldPixel;
        /// <summary>
        /// These are the run windows as they were before the constructor replaced them, so Dispose
        /// can restore them.
        /// </summary>
        private readonly HalconWind[] oldWinds = { UiModel.Instance.RunTimeWind1, UiModel.Instance.RunTimeWind2, UiModel.Instance.RunTimeWind3 };

        public WooferConcentricityTests()
        {
            ResetConfig();
            UiModel.Instance.RunTimeWind1 = new HalconWind();   // 主界面的运行窗口
            UiModel.Instance.RunTimeWind2 = new HalconWind();
            UiModel.Instance.RunTimeWind3 = new HalconWind();
            oldPath = save.SavePath;
            oldPixel = save.PixelAccuracy;
            save.SaveActive = true;
            save.SavePath = saveDir + "/img";
            // This folder holds both the drawn BMP folders and the saved result images under img.
            // Dispose deletes it all.
            Directory.CreateDirectory(saveDir);
            CurrentInfo.Trigger = 1;
            DeviceManager.Instance.DeviceIOBoard.Init();
            IOC0640.SetInBit(0, 6, true);   // 音圈：第二次取像前的握手
            VisionHandle.VisionRuning = true;
        }

        public void Dispose()
        {
            Thread.Sleep(300);   // Trigger 的 OK/无料输出脉冲（200 ms）结束
            VisionHandle.VisionRuning = false;
            // The UI callback is cleared so that a later trigger does not call into this test's
            // closure.
            VisionHandle.Instance.DelUpdateUI = null;
            IOC0640.SetInBit(0, 6, false);
            ConfigManager.Instance.ConfigMachineID.MachineID = oldId;
            save.SaveActive = false;
            save.SavePath = oldPath;
            save.PixelAccuracy = oldPixel;
            CurrentInfo.Trigger = 0;
            ResetConfig();
            UiModel.Instance.RunTimeWind1 = oldWinds[0];
            UiModel.Instance.RunTimeWind2 = oldWinds[1];
            UiModel.Instance.RunTimeWind3 = oldWinds[2];
            // Directory.Delete removes the drawn images and all saved results.
            Directory.Delete(saveDir, true);
        }

        /// <summary>画图存为 BMP（同一图给该流程的各个 Job）</summary>
        private string Folder(string key, Action<Graphics> draw, int w, int h)
        {
            // Each key gets its own subfolder, so every drawn variant is read as a separate image
            // source.
            string dir = Path.Combine(saveDir, key);
            Directory.CreateDirectory(dir);
            using (Bitmap bmp = NewImage(w, h, 30))
            {
                // The graphics object is disposed before Save, so every drawing has been applied
                // to the bitmap when it is written.
                using (Graphics g = Paint(bmp)) draw(g);
                bmp.Save(Path.Combine(dir, "0.bmp"), ImageFormat.Bmp);
            }
            return dir;
        }

        /// <summary>
        /// Every caliper in these tests uses a measure length of 40 and leaves its other settings
        /// unchanged.
        /// </summary>
        private static void Line(string name, double r1, double c1, double r2, double c2) =>
            AddTool<CtrlFitLineTool>("直线卡尺", name, t => { t.Row1 = r1; t.Column1 = c1; t.Row2 = r2; t.Column2 = c2; t.MeasureLength = 40; });

        /// <summary>新流程，显示在第 window 个运行窗口</summary>
        private static void Job(string name, string dir, int window) => NewJob(name, dir).DisplayWindow = window;

        /// <summary>按 MachineID 经 Trigger 运行一次，返回结果</summary>
        private static int Run(string machineId)
        {
            // The run windows are bound again for the jobs just built, before the trigger.
            VisionDataHandle.Instance.BindingHwim();
            ConfigManager.Instance.ConfigMachineID.MachineID = machineId;
            int result = -1;
            var done = new ManualResetEventSlim();
            // The callback receives the result code and sets the event. Run waits on it because
            // the result comes back through this callback.
            VisionHandle.Instance.DelUpdateUI = (r, t) => { result = r; done.Set(); };
            VisionHandle.Instance.Trigger(false);
            // The test fails if no result arrives within 60 seconds.
            Assert.True(done.Wait(60000), "流程未完成");
            return result;
        }

        // 音圈：外框行 [58,2942) 列 [200,7148)（高 2884 px = 10.513 mm，宽 6948 px = 25.328 mm），壁厚 150，
        // 内孔（上/下基准边）上移 shift；左右基准块的边在列 100、7248（距外框 100）
        private void CoilJobs(bool part, int shift)
        {
            string dir = Folder("coil" + part + shift, g =>
            {
                // With no part the image stays uniform gray 30, so the threshold tool finds
                // nothing.
                if (!part) return;
                // The bright blocks at columns 0..100 and 7248..7300 give the left and right
                // reference edges at 99.5 and 7247.5.
                g.FillRectangle(Gray(220), 0, 0, 100, 3000);
                g.FillRectangle(Gray(220), 7248, 0, 52, 3000);
                g.FillRectangle(Gray(220), 200, 58, 6948, 2884);
                // The dark inner hole covers rows 208 − shift to 2792 − shift, leaving a 150-pixel
                // wall. Its top and bottom edges are the upper and lower reference edges.
                g.FillRectangle(Gray(30), 350, 208 - shift, 6648, 2584);
            }, 7300, 3000);
            ResetConfig();
            Job("woofer音圈同心度", dir, 0);
            // The ROI covers rows 80..180 inside the top wall, which is bright from row 58 to 208
            // − shift. Thresholding 128..255 there gives 100 × 1000 = 100000 pixels, above MinArea
            // 50000.
            AddTool<CtrlRoiTool>("Roi", "有无区域", t => { t.Row1 = 80; t.Column1 = 3000; t.Row2 = 180; t.Column2 = 4000; });
            AddTool<CtrlThresholdTool>("二值化", "有无", t => { t.RoiToolName = "有无区域"; t.MinGray = 128; t.MaxGray = 255; t.MinArea = 50000; });
            Line("上基准边", 207.5, 3000, 207.5, 4400);
            Line("下基准边", 2791.5, 3000, 2791.5, 4400);
            Line("左基准边", 1700, 99.5, 1300, 99.5);
            Line("右基准边", 1700, 7247.5, 1300, 7247.5);
            // The centre point is taken from the four reference edges named in LineNames.
            AddTool<CtrlTweeterM150CenterTool>("6条边求中心点", "中心点", t => t.LineNames.AddRange(new[] { "上基准边", "下基准边", "左基准边", "右基准边" }));
            // The second job shows in window 1 and reads the same image folder.
            Job("woofer音圈同心度2", dir, 1);
            for (int i = 0; i < 3; i++)
            {
                // A, B and C lie on the frame's outer top edge (row 57.5) at columns 1000, 3474
                // and 5948, each 400 wide. D, E and F lie on the outer bottom edge (row 2941.5).
                Line("ABC".Substring(i, 1), 57.5, 1000 + 2474 * i, 57.5, 1400 + 2474 * i);
                Line("DEF".Substring(i, 1), 2941.5, 1000 + 2474 * i, 2941.5, 1400 + 2474 * i);
            }
            Line("H", 1700, 199.5, 1300, 199.5);
            Line("K", 1700, 7147.5, 1300, 7147.5);
        }

        private static double[] coilShown;

        private int RunCoil(string machineId, bool part, int shift)
        {
            CoilJobs(part, shift);
            coilShown = null;
            // The seventh delegate argument is ignored. Only the three differences and the size
            // values are kept, in order.
            Woofer音圈同心度.Instance.DelShowMeasureData = (ad, be, cf, hk, be2, hk2, m) => coilShown = new[] { ad, be, cf, hk, be2, hk2 };
            return Run(machineId);
        }

        [Theory]
        [InlineData("手动线Woofer音圈同心度", 0.036, 0.036, 0.036, 0, 10.513, 25.328)]
        [InlineData("自动线Woofer音圈同心度", 0.014, 0.011, 0.041, 0.02, 10.488, 25.258)]   // 加 Offset
        public void Coil_GoodPart_GivesConcentricityAndSizes_HandshakeAndImage(string machineId, double ad, double be, double cf, double hk, double beSize, double hkSize)
        {
            // The hole is shifted by 5 pixels so that A/B/C and D/E/F are measured at different
            // distances.
            Assert.Equal(0, RunCoil(machineId, true, 5));
            // 内孔上移 5 px：A/B/C 到上基准 145、D/E/F 到下基准 155 px，差 10 px = 0.036 mm
            Assert.Equal(new[] { ad, be, cf, hk, beSize, hkSize }, coilShown);
            Assert.Equal(0, IOC0640.ioc_read_outbit(0, 6));   // 输出6：通知第二次取像
            string[] images = Directory.GetFiles(saveDir, "*.jpg").Select(Path.GetFileName).ToArray();
            Assert.Contains(images, f => f.EndsWith("jpg1.jpg") && f.Contains("OK_"));
            Assert.Contains(images, f => f.EndsWith("jpg2.jpg") && f.Contains("OK_"));
            // The first saved file ending in 2.jpg must be the full 7300 × 3000 frame.
            using (var dump = new Bitmap(images.Select(f => Path.Combine(saveDir, f)).First(f => f.EndsWith("2.jpg"))))
                Assert.Equal(new Size(7300, 3000), dump.Size);
        }

        [Fact]
        public void Coil_OffCentre_Ng_CsvAndStatistics_NoPart10()
        {
            // The statistics are kept across runs, so the counts are read first and the test
            // checks only the increase.
            var stat = save.BadStatistics[1];
            Func<string, double> ng = name => stat.BadStatistic.Find(b => b.缺点别 == name).单班NG数;
            double total = ng("Total"), bad1 = ng("缺点1"), bad3 = ng("缺点3"), bad4 = ng("缺点4"), count = stat.单班总数;

            // 内孔上移 20 px：AD/BE/CF 差 40 px = 0.146 mm > 0.1；BE、HK 尺寸不变
            Assert.Equal(1, RunCoil("手动线Woofer音圈同心度", true, 20));
            // With a 20-pixel shift, the top wall is 188 − 58 = 130 px and the bottom wall is 2942
            // − 2772 = 170 px. The 40 px difference is 0.146 mm on each of AD, BE and CF, while HK
            // stays 0.
            Assert.Equal(new[] { 0.146, 0.146, 0.146, 0, 10.513, 25.328 }, coilShown);
            string[] row = File.ReadAllLines(Path.Combine(FolderHelper.AppPath, "CSV", DateTime.Now.ToString("yyyy-MM-dd") + ".csv")).Last().Split(',');
            // The CSV row holds the OK/NG column, the trigger number at column 2, and AD, BE, CF
            // and HK at columns 7..10.
            Assert.Equal(new[] { "NG", "1", "0.146", "0.146", "0.146", "0" }, new[] { row[0], row[2], row[7], row[8], row[9], row[10] });
            Assert.Equal(130 * K, double.Parse(row[13]), 6);   // A 到上基准
            Assert.Equal(170 * K, double.Parse(row[16]), 6);   // D 到下基准
            Assert.Equal(count + 1, stat.单班总数);
            // The Total, 缺点1 and 缺点3 counts each go up by one, and 缺点4 stays the same.
            Assert.Equal(new[] { total + 1, bad1 + 1, bad3 + 1, bad4 }, new[] { ng("Total"), ng("缺点1"), ng("缺点3"), ng("缺点4") });

            Assert.Equal(10, RunCoil("自动线Woofer音圈同心度", false, 0));
            // The missing-part run returns 10 and leaves the shift total unchanged.
            Assert.Equal(count + 1, stat.单班总数);
        }

        // 球顶音膜（PixelAccuracy 0.01）：音膜行 [350,3350) 列 [900,3900)，球顶与之间隙 300 px，球顶下移 dr、右移 dc；
        // 两个定位圆点（行 1850，列 300 / 4500）定旋转
        private void DomeJobs(bool part, bool marks, int dr, int dc)
        {
            // The key includes every parameter, so each combination is drawn into its own folder.
            string dir = Folder("dome" + part + marks + dr + dc, g =>
            {
                if (marks)
                {
                    // The two marks are 120-pixel discs centred at (1850, 300) and (1850, 4500).
                    // They give the line whose midpoint the first job uses.
                    g.FillEllipse(Gray(220), 240, 1790, 120, 120);
                    g.FillEllipse(Gray(220), 4440, 1790, 120, 120);
                }
                if (!part) return;
                // The diaphragm is gray 140 over rows 350..3350. The dome is gray 255 starting at
                // (650 + dr, 1200 + dc), so the top and bottom gaps are 300 + dr and 300 − dr, and
                // the left and right gaps are 300 + dc and 300 − dc.
                g.FillRectangle(Gray(140), 900, 350, 3000, 3000);
                g.FillRectangle(Gray(255), 1200 + dc, 650 + dr, 2400, 2400);
            }, 4800, 3700);
            ResetConfig();
            // The first job, in window 0, fits the two marks, joins them, and takes the midpoint
            // of that line.
            Job("woofer音膜球顶同心度中心点", dir, 0);
            AddTool<CtrlFitCircleTool>("圆形卡尺", "点1", t => { t.Row = 1850; t.Column = 300; t.Radius = 60; });
            AddTool<CtrlFitCircleTool>("圆形卡尺", "点2", t => { t.Row = 1850; t.Column = 4500; t.Radius = 60; });
            AddTool<CtrlLineFromTwoPointsTool>("两点连线", "连线", t => { t.Point1Name = "点1"; t.Point2Name = "点2"; });
            AddTool<CtrlGetLineCenterTool>("获取直线中心点", "中心点", t => t.LineName = "连线");
            // Calipers without a suffix find the diaphragm's outer edges.
            DomeLines("", 349.5, 3349.5, 899.5, 3899.5);
            Job("woofer音膜球顶同心度", dir, 1);
            // The second and third jobs each find the dome's edges with calipers named with suffix
            // 1.
            DomeLines("1", 649.5, 3049.5, 1199.5, 3599.5);
            Job("woofer球顶音膜边缘同心度", dir, 2);
            DomeLines("1", 649.5, 3049.5, 1199.5, 3599.5);
        }

        /// <summary>A/B 上边、C/D 下边、E 左边、F 右边</summary>
        private static void DomeLines(string suffix, double top, double bottom, double left, double right)
        {
            // The horizontal calipers sample columns 1400..1900 and 2900..3400. E and F run
            // vertically from row 2300 up to row 1400.
            Line("A" + suffix, top, 1400, top, 1900);
            Line("B" + suffix, top, 2900, top, 3400);
            Line("C" + suffix, bottom, 1400, bottom, 1900);
            Line("D" + suffix, bottom, 2900, bottom, 3400);
            Line("E" + suffix, 2300, left, 1400, left);
            Line("F" + suffix, 2300, right, 1400, right);
        }

        private static double[] domeShown;

        private int RunDome(bool part, bool marks, int dr, int dc)
        {
            // The dome routine is checked at 0.01 mm per pixel. Dispose puts back the previous
            // value.
            save.PixelAccuracy = 0.01;
            DomeJobs(part, marks, dr, dc);
            domeShown = null;
            // The six values are stored in the order they are passed, so each test can compare
            // them as one array.
            Woofer球顶音膜同心度.Instance.DelShowMeasureData = (ac, bd, ef, ac2, bd2, ef2) => domeShown = new[] { ac, bd, ef, ac2, bd2, ef2 };
            return Run("自动线Woofer球顶音膜");
        }

        [Fact]
        public void Dome_GoodPart_GivesGapDifferences()
        {
            // 上下间隙 305/295、左右 303/297 px：差 0.1、0.06 mm
            Assert.Equal(0, RunDome(true, true, 5, 3));
            // With dr = 5 the vertical gaps are 305 and 295, so the difference is 10 px = 0.1 mm.
            // With dc = 3 the horizontal gaps are 303 and 297, so the difference is 6 px = 0.06
            // mm.
            Assert.Equal(new[] { 0.1, 0.1, 0.06, 0.1, 0.1, 0.06 }, domeShown);
        }

        [Fact]
        public void Dome_OffCentreNg_NoMarksNg_NoPart10()
        {
            Assert.Equal(1, RunDome(true, true, 10, 0));
            // With dr = 10 the gaps are 310 and 290, a 0.2 mm difference, and the left and right
            // difference is 0.
            Assert.Equal(new[] { 0.2, 0.2, 0, 0.2, 0.2, 0 }, domeShown);

            Assert.Equal(1, RunDome(true, false, 0, 0));   // 定位点缺：旋转中心无法计算
            // Without the marks the run returns 1 and the display delegate is never called.
            Assert.Null(domeShown);

            Assert.Equal(10, RunDome(false, true, 0, 0));
            Assert.Null(domeShown);
        }
    }
}
