/*
 * Runs the three tweeter concentricity routines end to end on synthetic images. Each test draws an
 * outer and an inner frame. BuildJobs rebuilds that routine's vision jobs with line calipers on
 * both frames, and Run calls the routine and returns its result code. The constructor installs a
 * ConfigSave with 0.02 mm per pixel and an image dump folder, and it hooks each routine's display
 * delegate so that measured values land in shown and shownRes. The routines are shared singletons,
 * so Dispose puts back the config, the IO bit and the hooks after every test.
 */
using System;
using System.Drawing;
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
    /// Tweeter 同心度流程：音膜小盖同心度、音圈尺寸同心度、磁路同心度。
    /// 合成图：外框（行 60..339，列 60..579，灰度 200）内有内框（灰度 100），像素当量 0.02 mm，
    /// 各流程量外框边到内框边的间隙并比较对边
    /// </summary>
    public class TweeterConcentricityTests : IDisposable
    {
        /// <summary>
        /// These MachineID strings pick the routine in BuildJobs and Run. The magnet one is also
        /// written to ConfigMachineID so that Trigger dispatches to that routine.
        /// </summary>
        private const string Dome = "自动线Tweeter音膜小盖同心度", Coil = "自动线Tweeter音圈尺寸同心度", Magnet = "自动线Tweeter磁路同心度";
        private static ConfigManager Cfg => ConfigManager.Instance;
        /// <summary>
        /// Captured at construction so that Dispose can restore the shared ConfigSave.
        /// </summary>
        private readonly ConfigSave oldSave = Cfg.ConfigSave;
        private readonly string imageDir = Path.Combine(Path.GetTempPath(), "am-tweeter-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Holds the values from the routine's last display call. The magnet hook converts its
        /// doubles to strings so that AssertNear parses every routine's output the same way.
        /// </summary>
        private string[] shown;
        private bool[] shownRes;

        public TweeterConcentricityTests()
        {
            Directory.CreateDirectory(imageDir);
            // SavePath lies inside imageDir, so the dome test can find the dumped window image,
            // and Dispose deletes it along with the folder.
            var save = new ConfigSave { PixelAccuracy = 0.02, SaveActive = true, SavePath = Path.Combine(imageDir, "img") };
            save.SetDefault();
            Cfg.ConfigSave = save;
            CurrentInfo.Trigger = 1;
            DeviceManager.Instance.DeviceIOBoard.Init();
            IOBoardHandle.Instance.InPut[4] = false;
            // Each hook overwrites both fields, so a test reads only the last call made by the
            // routine it ran.
            Tweeter音膜小盖同心度.Instance.DelShowMeasureData = (ac, bd, ef, gh, res) => { shown = new[] { ac, bd, ef, gh }; shownRes = res; };
            Tweeter音圈尺寸同心度.Instance.DelShowMeasureData = (ac, bd, ef, res) => { shown = new[] { ac, bd, ef }; shownRes = res; };
            Tweeter磁路同心度.Instance.DelShowMeasureData = (ac, bd, ef) => shown = new[] { ac, bd, ef }.Select(v => v.ToString()).ToArray();
        }

        public void Dispose()
        {
            Cfg.ConfigSave = oldSave;
            Directory.Delete(imageDir, true);
            CurrentInfo.Trigger = 0;
            // The coil and off-centre tests raise input bit 6. Lowering it here means the next
            // test starts from the same IO state.
            IOC0640.SetInBit(0, 6, false);
            // Detaching the hooks stops the singleton routines from writing into a disposed test
            // instance.
            Tweeter音膜小盖同心度.Instance.DelShowMeasureData = null;
            Tweeter音圈尺寸同心度.Instance.DelShowMeasureData = null;
            Tweeter磁路同心度.Instance.DelShowMeasureData = null;
        }

        /// <summary>外框内画内框，top/bottom/left/right 为内框到外框各边的间隙（像素）</summary>
        private static Bitmap Part(int top, int bottom, int left, int right)
        {
            Bitmap bmp = NewImage(640, 400, 30);
            using (Graphics g = Paint(bmp))
            {
                // The outer frame covers columns 60..579 and rows 60..339, and the inner fill is
                // painted over it, so each gap is the band of gray 200 left between them. Example:
                // Part(50,50,40,123) fills columns 100..456 and rows 110..289, which puts the
                // inner right edge at column 457 and the inner bottom edge at row 290.
                g.FillRectangle(Gray(200), 60, 60, 520, 280);
                g.FillRectangle(Gray(100), 60 + left, 60 + top, 520 - left - right, 280 - top - bottom);
            }
            return bmp;
        }

        private static Bitmap NoPart() => NewImage(640, 400, 30);

        /// <summary>
        /// 直线卡尺：side 为 T 上/B 下/L 左/R 右边，at 为该边的行（T、B）或列（L、R），from..to 为沿边范围；
        /// 卡尺从外框外或内框内看向间隙（上、左、右边向外，下边向内）
        /// </summary>
        private static void Edge(string name, char side, double at, double from, double to, bool inner)
        {
            AddTool<CtrlFitLineTool>("直线卡尺", name, t =>
            {
                // Horizontal calipers run from column from to column to. The left caliper lists
                // its rows in reverse order compared with the right caliper.
                if (side == 'T' || side == 'B') { t.Row1 = t.Row2 = at; t.Column1 = from; t.Column2 = to; }
                else if (side == 'L') { t.Column1 = t.Column2 = at; t.Row1 = to; t.Row2 = from; }
                else { t.Column1 = t.Column2 = at; t.Row1 = from; t.Row2 = to; }
                // Outer top, left and right edges get positive and the outer bottom gets negative;
                // inner edges take the opposite. For example, inner bottom gives (true != true) =
                // false, which selects positive.
                t.Transition = (side == 'B') != inner ? "negative" : "positive";
            });
        }

        /// <summary>A 左上、B 右上、C 左下、D 右下、E 左、F 右；外框边或内框边（内框间隙上下 50、左右 40）</summary>
        private static void SixEdges(string suffix, bool inner)
        {
            // Inner positions assume gaps of 50/50/40/40: inner right is 580 - 40 = 540 and inner
            // left is 60 + 40 = 100. Outer positions are fixed at rows 60 and 340 and columns 60
            // and 580.
            double top = inner ? 110 : 60, bottom = inner ? 290 : 340;
            Edge("A" + suffix, 'T', top, 120, 200, inner);
            Edge("B" + suffix, 'T', top, 440, 520, inner);
            Edge("C" + suffix, 'B', bottom, 120, 200, inner);
            Edge("D" + suffix, 'B', bottom, 440, 520, inner);
            Edge("E" + suffix, 'L', inner ? 100 : 60, 150, 250, inner);
            Edge("F" + suffix, 'R', inner ? 540 : 580, 150, 250, inner);
        }

        /// <summary>
        /// Requires at least 50000 pixels in the gray range 150..255. With 50/50/40/40 gaps the
        /// bright band measures 520*280 - 440*180 = 66400 pixels, so it passes. NoPart's uniform
        /// gray 30 image has no pixels in that range.
        /// </summary>
        private static void Presence() =>
            AddTool<CtrlThresholdTool>("二值化", "有无", t => { t.MinGray = 150; t.MaxGray = 255; t.MinArea = 50000; });

        /// <summary>按 MachineID 建该流程的视觉流程（图取自 folder）</summary>
        private static void BuildJobs(string routine, string folder)
        {
            // ResetConfig drops the jobs from any earlier Run, so every call builds fresh jobs
            // against its own image folder.
            ResetConfig();
            if (routine == Dome)
            {
                // A/B/C 上边三段、D/E/F 下边三段、G 左、H 右；X 外框边，X1 内框边（内框右间隙 123）
                NewJob("Tweeter音膜小盖同心度", folder);
                Presence();
                string[] names = { "A", "B", "C", "D", "E", "F" };
                for (int i = 0; i < 6; i++)
                {
                    char side = i < 3 ? 'T' : 'B';
                    // Gives segment starts at columns 120, 230 and 340, each 80 columns long, on
                    // both horizontal edges.
                    double c = 120 + 110 * (i % 3);
                    Edge(names[i], side, i < 3 ? 60 : 340, c, c + 80, false);
                    Edge(names[i] + "1", side, i < 3 ? 110 : 290, c, c + 80, true);
                }
                Edge("G", 'L', 60, 150, 250, false);
                Edge("G1", 'L', 100, 150, 250, true);
                Edge("H", 'R', 580, 150, 250, false);
                // Column 457 is the inner right edge of Part(...,123), which is the only layout
                // the dome tests draw.
                Edge("H1", 'R', 457, 150, 250, true);
            }
            else if (routine == Coil)
            {
                // 第一次取像量外框，第二次取像量内框
                NewJob("Tweeter音圈尺寸同心度1", folder);
                Presence();
                SixEdges("1", false);
                // The first coil job measures the outer frame and derives a centre, a base angle
                // and two diagonals from A1..F1. The second job reuses the same edge names on the
                // inner frame.
                AddTool<CtrlTweeterM150CenterTool>("6条边求中心点", "中心点", t => t.LineNames.AddRange(new[] { "A1", "B1", "C1", "D1", "E1", "F1" }));
                AddTool<CtrlTwoLineUnionTool>("共线联合", "基准角度", t => { t.Line1Name = "A1"; t.Line2Name = "B1"; });
                AddTool<CtrlLineFromTwoPointsTool>("两点连线", "左下到右上", t => { t.Point1Name = "C1"; t.Point2Name = "B1"; });
                AddTool<CtrlLineFromTwoPointsTool>("两点连线", "左上到右下", t => { t.Point1Name = "A1"; t.Point2Name = "D1"; });
                NewJob("Tweeter音圈尺寸同心度2", folder);
                SixEdges("1", true);
            }
            else
            {
                NewJob("Tweeter磁路同心度", folder);
                SixEdges("", false);
                SixEdges("1", true);
            }
            // 流程窗口按 DisplayWindow（默认 0）绑定到运行窗口，同程序启动
            UiModel.Instance.RunTimeWind1 = new HalconWind();
            VisionDataHandle.Instance.BindingHwim();
        }

        private static int Run(string routine, Bitmap image)
        {
            // The image is saved to a new folder, which the job's grab tool reads as a file
            // camera.
            BuildJobs(routine, SaveImages(image));
            if (routine == Dome) return Tweeter音膜小盖同心度.Instance.Tweeter音膜小盖同心度测试();
            if (routine == Coil) return Tweeter音圈尺寸同心度.Instance.Tweeter音圈尺寸同心度检测();
            return Tweeter磁路同心度.Instance.Tweeter磁路同心度测试();
        }

        /// <summary>
        /// A tolerance of ±0.005 mm is a quarter pixel at 0.02 mm per pixel. The values are parsed
        /// because the hooks deliver them as strings.
        /// </summary>
        private static void AssertNear(double expected, string actual) => Assert.InRange(double.Parse(actual), expected - 0.005, expected + 0.005);

        [Fact]
        public void DomeCap_GoodPart_Zero_GapsCompared_WindowImageDumped()
        {
            // The gaps convert to 50 px × 0.02 = 1.0 mm at top and bottom, 40 px = 0.8 mm on the
            // left and 123 px = 2.46 mm on the right.
            Assert.Equal(0, Run(Dome, Part(50, 50, 40, 123)));
            // 上下间隙均 50；左右间隙 40、123 像素：|0.8 - 2.46 + 1.654|
            AssertNear(0, shown[0]); AssertNear(0, shown[1]); AssertNear(0, shown[2]);
            AssertNear(0.006, shown[3]);
            Assert.Equal(new[] { true, true, true, true }, shownRes);

            // Single() requires exactly one dumped jpg anywhere under imageDir. Its name must
            // carry OK_, and its size must match the 640x400 input.
            string file = Directory.GetFiles(imageDir, "*.jpg", SearchOption.AllDirectories).Single();
            Assert.Contains("OK_", file);
            using (var bmp = new Bitmap(file)) Assert.Equal(new Size(640, 400), bmp.Size);
        }

        [Fact]
        public void VoiceCoil_GoodPart_Zero_WaitsInput6_OffsetsAddedInCsvRow()
        {
            // Input bit 6 is raised before the coil run, and Dispose lowers it again.
            IOC0640.SetInBit(0, 6, true);
            string offsetFile = Path.Combine(ConfigManager.ConfigPath, "ConfigOffset.xml");
            // The existing offset file is kept as raw bytes, or recorded as absent, so that
            // finally can restore the file or delete it.
            byte[] oldOffset = File.Exists(offsetFile) ? File.ReadAllBytes(offsetFile) : null;
            try
            {
                var offset = new ConfigOffset();
                offset.SetDefault();
                // AA11 is the only offset given a non-default value.
                offset.Offsets.Single(o => o.Name == "AA11").Value = 0.05;
                ConfigManager.Save(offset);

                Assert.Equal(0, Run(Coil, Part(50, 50, 40, 40)));
                Assert.Equal(0, IOC0640.ioc_read_outbit(0, 6));   // 第一次取像后输出6为ON
                AssertNear(0, shown[0]); AssertNear(0, shown[1]); AssertNear(0, shown[2]);
                Assert.Equal(new[] { true, true, true }, shownRes);

                // The CSV file is named by today's date under the application folder, and its last
                // row belongs to this run.
                string csv = Path.Combine(FolderHelper.AppPath, "CSV", DateTime.Now.ToString("yyyy-MM-dd") + ".csv");
                string[] row = File.ReadAllLines(csv).Last().Split(',');
                Assert.Equal(new[] { "OK", "1", "N" }, new[] { row[0], row[2], row[4] });
                // AA1..FF1：上下间隙 50、左右 40 像素，AA1 另加补偿 0.05
                double[] expected = { 1.05, 1, 1, 1, 0.8, 0.8 };
                // Example: a 50 px gap × 0.02 = 1 mm, and adding 0.05 for AA1 gives 1.05; a 40 px
                // gap gives 0.8.
                for (int i = 0; i < 6; i++) AssertNear(expected[i], row[10 + i]);
            }
            finally
            {
                if (oldOffset != null) File.WriteAllBytes(offsetFile, oldOffset); else File.Delete(offsetFile);
                // Reloading makes the shared ConfigOffset match the restored file again.
                Cfg.ConfigOffset = ConfigOffset.Load();
            }
        }

        [Fact]
        public void Magnet_GoodPartThroughTrigger_Zero_WithFixedOffsets()
        {
            string oldId = Cfg.ConfigMachineID.MachineID;
            // The machine ID and the UI callback are saved so that finally can put them back.
            var oldUi = VisionHandle.Instance.DelUpdateUI;
            int result = -1;
            var done = new ManualResetEventSlim();
            try
            {
                // Only the jobs are built here. The routine is reached through Trigger, which
                // chooses it by MachineID.
                BuildJobs(Magnet, SaveImages(Part(50, 50, 40, 40)));
                Cfg.ConfigMachineID.MachineID = Magnet;
                // This callback is the completion signal: it stores the result code and releases
                // the wait.
                VisionHandle.Instance.DelUpdateUI = (r, t) => { result = r; done.Set(); };
                VisionHandle.VisionRuning = true;
                VisionHandle.Instance.Trigger(false);
                // The 20 s bound turns a hang into a test failure instead of a stuck run.
                Assert.True(done.Wait(20000));
                Assert.Equal(0, result);
                // 间隙相等，差值只来自各边补偿：|0.028-0.046|、|0.011-0.039|、|0.019-0.005|
                AssertNear(0.018, shown[0]); AssertNear(0.028, shown[1]); AssertNear(0.014, shown[2]);
            }
            finally
            {
                // Cleared in finally, so later tests start with vision stopped even if the wait
                // failed.
                VisionHandle.VisionRuning = false;
                VisionHandle.Instance.DelUpdateUI = oldUi;
                Cfg.ConfigMachineID.MachineID = oldId;
            }
        }

        [Theory]
        [InlineData(Dome, new[] { false, false, false, true })]
        [InlineData(Coil, new[] { false, false, true })]
        public void OffCentrePart_One_NoPart_Ten(string routine, bool[] expected)
        {
            IOC0640.SetInBit(0, 6, true);
            // 内框下移 5 像素：上下对边差 0.2 mm
            Assert.Equal(1, Run(routine, Part(55, 45, 40, routine == Dome ? 123 : 40)));
            // The flags for the top/bottom pairs are false, and the final left/right flag stays
            // true.
            Assert.Equal(expected, shownRes);
            // The second Run rebuilds the jobs on a blank image, and the routine reports code 10.
            Assert.Equal(10, Run(routine, NoPart()));
        }

        [Fact]
        public void Magnet_OnlyLeftRightOff_CountsItsOwnCategory_NoPartTenNotCounted()
        {
            // Station 1's statistics object is kept so that its shift total can be read after each
            // run.
            BadStatistics station = Cfg.ConfigSave.BadStatistics[1];
            Func<string, double> ng = name => ConfigSave.GetBadStatisticsDataByName(1, name).单班NG数;

            // 内框右移 4 像素：EF = |0.899 - 0.725| > 0.12，AC、BD 不变
            Assert.Equal(1, Run(Magnet, Part(50, 50, 44, 36)));
            AssertNear(0.174, shown[2]);
            // Only the third defect category and Total increase.
            Assert.Equal(new double[] { 0, 0, 1, 1 }, new[] { ng("缺点1"), ng("缺点2"), ng("缺点3"), ng("Total") });
            Assert.Equal(1, station.单班总数);

            Assert.Equal(10, Run(Magnet, NoPart()));
            // The blank run, which returns 10, leaves the shift total unchanged at 1.
            Assert.Equal(1, station.单班总数);
        }
    }
}
