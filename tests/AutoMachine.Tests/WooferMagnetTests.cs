/*
 * Tests the woofer magnetic-circuit concentricity routines M330 and M290 on a drawn 1200 × 900
 * part. The constructor installs a fresh ConfigSave that saves to a temporary folder, sets trigger
 * 1, clears input 4, and hooks both routines' display delegates to capture values and pass.
 * Dispose puts all of these back. BuildJobs draws the part with DrawPart and builds the jobs: one
 * job holds every tool for M330, and M290 splits them over two jobs on the same image. It then
 * binds the run window. Run calls the chosen routine's test method, and the tests compare values
 * against Good with AssertNear.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using AutoMachineBLL;
using AutoMachineDAL;
using AutoMachineModel;
using ViewWindow;
using Xunit;
using static AutoMachine.Tests.VisionTestKit;

namespace AutoMachine.Tests
{
    /// <summary>
    /// Woofer磁路同心度 M330 / M290：亮外框（上下左右基准边）内有暗磁隙（A/B/C/G 为其上、左边，A1/B1/C1/G1 为下、右边，距基准边 100 像素）
    /// 与亮华司（D/E/F/H 与 D1/E1/F1/H1，距基准边 300 像素）；像素当量 0.00534
    /// </summary>
    public class WooferMagnetTests : IDisposable
    {
        /// <summary>
        /// The original ConfigSave is kept so that Dispose can restore it after the constructor
        /// replaces it.
        /// </summary>
        private readonly ConfigSave saved = ConfigManager.Instance.ConfigSave;
        private readonly string saveDir = Path.Combine(Path.GetTempPath(), "am-wmagnet-" + Guid.NewGuid().ToString("N"));

        /// <summary>AA1..HH1、BE、B1E1（毫米，含程序内补偿值）</summary>
        private static readonly double[] Good = { 0.001, 0, 0, -0.009, -0.007, -0.01, -0.023, -0.027, -1.096, -1.103 };

        /// <summary>
        /// values and pass are filled by the display delegates. They stay null when a routine
        /// returns without showing data.
        /// </summary>
        private string[] values;
        private bool[] pass;

        public WooferMagnetTests()
        {
            var save = new ConfigSave { SaveActive = true, SavePath = Path.Combine(saveDir, "img") };
            save.SetDefault();
            ConfigManager.Instance.ConfigSave = save;
            CurrentInfo.Trigger = 1;
            IOBoardHandle.Instance.InPut[4] = false;
            Woofer磁路同心度M330.Instance.DelShowMeasureData = (v, p) => { values = v; pass = p; };
            Woofer磁路同心度M290.Instance.DelShowMeasureData = (v, p) => { values = v; pass = p; };
        }

        public void Dispose()
        {
            ConfigManager.Instance.ConfigSave = saved;
            CurrentInfo.Trigger = 0;
            Woofer磁路同心度M330.Instance.DelShowMeasureData = null;
            Woofer磁路同心度M290.Instance.DelShowMeasureData = null;
            UiModel.Instance.RunTimeWind1 = null;
            ResetConfig();
            if (Directory.Exists(saveDir)) Directory.Delete(saveDir, true);
        }

        /// <summary>外框 行[50,850) 列[50,1150)，磁隙内缩 100，华司内缩 300 并下移 shift</summary>
        private static Bitmap DrawPart(int shift, bool part)
        {
            // The background is gray 30, below the threshold tool's minimum of 128, so a missing
            // part gives no region.
            Bitmap bmp = NewImage(1200, 900, 30);
            if (part)
                using (Graphics g = Paint(bmp))
                {
                    // The frame is gray 200 over rows 50..850 and columns 50..1150. The dark gap
                    // covers rows 150..750 and columns 150..1050. The bright washer covers rows
                    // 350 + shift..550 + shift and columns 350..850.
                    g.FillRectangle(Gray(200), 50, 50, 1100, 800);
                    g.FillRectangle(Gray(60), 150, 150, 900, 600);
                    g.FillRectangle(Gray(230), 350, 350 + shift, 500, 200);
                }
            return bmp;
        }

        /// <summary>直线卡尺：名称 → ROI (Row1,Column1,Row2,Column2)</summary>
        private static void AddLines(string specs)
        {
            // Tool specs are separated by ";" and fields by single spaces, each spec reading name
            // r1 c1 r2 c2.
            foreach (string spec in specs.Split(';'))
            {
                string[] s = spec.Split(' ');
                AddTool<CtrlFitLineTool>("直线卡尺", s[0], t =>
                {
                    t.Row1 = double.Parse(s[1]); t.Column1 = double.Parse(s[2]);
                    t.Row2 = double.Parse(s[3]); t.Column2 = double.Parse(s[4]);
                    // Every caliper lays 5 measures, each 50 long.
                    t.MeasureLength = 50; t.MeasureNum = 5;
                });
            }
        }

        /// <summary>M330 一个流程含全部工具；M290 的 D/E/F/H 组在第二流程（第二张图）</summary>
        private static void BuildJobs(bool m290, int shift = 0, bool part = true)
        {
            ResetConfig();
            string folder = SaveImages(DrawPart(shift, part));
            NewJob("Woofer磁路同心度", folder);
            AddTool<CtrlThresholdTool>("二值化", "有无", t => { t.MinGray = 128; t.MaxGray = 255; t.MinArea = 100000; });
            // The reference edges lie on the frame's outer border. A/B/C sit on the gap's top at
            // row 150 and A1/B1/C1 on its bottom at row 750. G and G1 sit on its left and right
            // sides.
            AddLines("上基准边 50 150 50 1050;下基准边 850 150 850 1050;左基准边 150 50 750 50;右基准边 150 1150 750 1150;" +
                     "A 150 200 150 400;B 150 500 150 700;C 150 800 150 1000;A1 750 200 750 400;B1 750 500 750 700;C1 750 800 750 1000;" +
                     "G 200 150 700 150;G1 200 1050 700 1050");
            // For M290 the washer tools go into a second job reading the same folder, and for M330
            // they are added to the first job.
            if (m290) NewJob("Woofer磁路同心度2", folder);
            // D/E/F sit on the washer's top at row 350 and D1/E1/F1 on its bottom at row 550. H
            // and H1 sit on its left and right sides at columns 350 and 850.
            AddLines("D 350 400 350 500;E 350 550 350 650;F 350 700 350 800;D1 550 400 550 500;E1 550 550 550 650;F1 550 700 550 800;" +
                     "H 400 350 500 350;H1 400 850 500 850");
            // 程序启动时按显示窗口绑定：两流程同在窗口1，M290 的第二张存图即第二流程的结果画面
            UiModel.Instance.RunTimeWind1 = new HalconWind();
            // BindingHwim runs after the run window is set, so the jobs just built are attached to
            // that window.
            VisionDataHandle.Instance.BindingHwim();
        }

        private static int Run(bool m290) => m290 ? Woofer磁路同心度M290.Instance.Woofer磁路同心度测试() : Woofer磁路同心度M330.Instance.Woofer磁路同心度测试();

        /// <summary>
        /// The string is parsed, and the value must lie within ±0.002 of expected.
        /// </summary>
        private static void AssertNear(double expected, string actual) => Assert.InRange(double.Parse(actual), expected - 0.002, expected + 0.002);

        [Fact]
        public void M330_GoodPart_GivesZeroAndDrawnSymmetry()
        {
            BuildJobs(false);
            Assert.Equal(0, Run(false));
            // On a good part all ten values match Good, where the gaps are drawn equal.
            for (int i = 0; i < Good.Length; i++) AssertNear(Good[i], values[i]);
            Assert.All(pass, Assert.True);
        }

        [Fact]
        public void M290_GoodPart_GivesZero_WritesCsvRowAndBothImages()
        {
            BuildJobs(true);
            Assert.Equal(0, Run(true));
            for (int i = 0; i < Good.Length; i++) AssertNear(Good[i], values[i]);
            Assert.All(pass, Assert.True);

            // CSV：OK/NG、穴号，10 个对称度，A..H 与 A1..H1（像素距离 × 0.00534 + 补偿）
            string csv = Path.Combine(FolderHelper.AppPath, "CSV", DateTime.Now.ToString("yyyy-MM-dd") + ".csv");
            string[] row = File.ReadAllLines(csv).Last().Split(',');
            // The row has 33 columns: status, the trigger number at column 2, the ten values at
            // columns 7..16, and sixteen raw distances at columns 17..32.
            Assert.Equal(33, row.Length);
            Assert.Equal("OK", row[0]);
            Assert.Equal("1", row[2]);
            for (int i = 0; i < Good.Length; i++) AssertNear(Good[i], row[7 + i]);
            double[] raw = { 0.561, 0.561, 0.56, 1.657, 1.657, 1.656, 0.586, 1.615, 0.56, 0.561, 0.56, 1.666, 1.664, 1.666, 0.609, 1.642 };
            for (int i = 0; i < raw.Length; i++) AssertNear(raw[i], row[17 + i]);

            // 两张窗口图（…1.jpg、…2.jpg），图像尺寸
            string[] images = Directory.GetFiles(saveDir, "*.jpg", SearchOption.AllDirectories).OrderBy(f => f).ToArray();
            Assert.Equal(2, images.Length);
            Assert.EndsWith("1.jpg", images[0]);
            Assert.EndsWith("2.jpg", images[1]);
            // The second image has the full 1200 × 900 size of the drawn part.
            using (var bmp = new Bitmap(images[1])) Assert.Equal(new Size(1200, 900), bmp.Size);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void OffCentrePlate_GivesOne_NoPart_GivesTen(bool m290)
        {
            // 华司下移 30 像素：DD1/EE1/FF1 ≈ 0.31 超差，其余合格
            BuildJobs(m290, shift: 30);
            Assert.Equal(1, Run(m290));
            Assert.Equal(new[] { true, true, true, false, false, false, true, true, true, true }, pass);
            // A 30-pixel shift makes the washer gaps 330 and 270. The difference is 60 × 0.00534 =
            // 0.3204, and with the Good offset of −0.009 this gives 0.311.
            AssertNear(0.311, values[3]);
            if (m290)
            {
                BadStatistics stat = ConfigManager.Instance.ConfigSave.BadStatistics[1];
                Assert.Equal(1, stat.单节总数);
                // The items at indexes 3..5 (DD1, EE1, FF1) each count one NG in the section
                // statistics.
                Assert.Equal(new double[] { 0, 0, 0, 1, 1, 1, 0, 0, 0, 0 }, stat.BadStatistic.Take(10).Select(b => b.单节NG数));
                Assert.Equal(1, ConfigSave.GetBadStatisticsDataByName(1, "Total").单班NG数);
                // With one NG out of one part, the defect rate for 缺点4 is 1.
                Assert.Equal(1, ConfigSave.GetBadStatisticsDataByName(1, "缺点4").单班不良率);
            }

            BuildJobs(m290, part: false);
            // values is cleared so the null check shows that the missing-part run never called the
            // delegate.
            values = null;
            Assert.Equal(10, Run(m290));
            Assert.Null(values);
        }

        [Fact]
        public void M290_PlateEdgesMissing_Ng_CsvRowStillWritten()
        {
            // 华司下移 60 像素：D/E/F、D1/E1/F1 找不到边，DD1..FF1 与 BE、B1E1 NG；CSV 行照写，缺的距离为空
            BuildJobs(true, shift: 60);
            Assert.Equal(1, Run(true));
            Assert.Equal(new[] { true, true, true, false, false, false, true, true, false, false }, pass);
            string csv = Path.Combine(FolderHelper.AppPath, "CSV", DateTime.Now.ToString("yyyy-MM-dd") + ".csv");
            string[] row = File.ReadAllLines(csv).Last().Split(',');
            Assert.Equal("NG", row[0]);
            // Columns 20..22 hold the D, E and F raw distances, which are empty because those
            // edges were not found.
            Assert.Equal(new[] { "", "", "" }, new[] { row[20], row[21], row[22] });
            // Column 17, the A distance, is still the good value.
            AssertNear(0.561, row[17]);
        }
    }
}
