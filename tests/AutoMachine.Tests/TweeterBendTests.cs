/*
 * Runs the two voice-coil bend entries and the dome entry on drawn part images. BuildCoil and
 * BuildDome paint the part, save it, create every job the entry looks up, place calipers on the
 * drawn edges and bind the jobs to window 1. WithStation gives each test a fresh ConfigSave at
 * 0.02 mm per pixel, a new window 1, trigger 1 and input 4 cleared, and restores all of it in
 * finally even when an assertion fails. Tests capture the values passed to DelShowMeasureData,
 * always clearing the delegate afterwards, and check return codes 0, 1 and 10, plus statistics,
 * CSV rows and saved images.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using AutoMachineBLL;
using AutoMachineDAL;
using AutoMachineModel;
using HalconDotNet;
using ViewWindow;
using Xunit;
using static AutoMachine.Tests.VisionTestKit;

namespace AutoMachine.Tests
{
    /// <summary>
    /// Tweeter音圈弯线P2、Tweeter音圈弯线EVT、Tweeter球顶音膜：在画出的零件图上经各自入口跑完整流程
    /// </summary>
    public class TweeterBendTests
    {
        private static ConfigManager Cfg => ConfigManager.Instance;

        /// <summary>新 ConfigSave（像素当量 0.02mm，存图到临时文件夹）、新窗口1，穴位 1；结束后恢复</summary>
        private static void WithStation(Action<string> act)
        {
            var old = Cfg.ConfigSave;
            var oldWind = UiModel.Instance.RunTimeWind1;
            UiModel.Instance.RunTimeWind1 = new HalconWind();
            int trigger = CurrentInfo.Trigger;
            string dir = Path.Combine(Path.GetTempPath(), "am-tw-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Cfg.ConfigSave = new ConfigSave { PixelAccuracy = 0.02, SaveActive = true, SavePath = Path.Combine(dir, "img") };
            Cfg.ConfigSave.SetDefault();
            CurrentInfo.Trigger = 1;
            // Input 4 is cleared before every run so that a value left by another test cannot
            // change what the entry does.
            IOBoardHandle.Instance.InPut[4] = false;
            ResetConfig();
            try { act(dir); }
            finally
            {
                Cfg.ConfigSave = old;
                UiModel.Instance.RunTimeWind1 = oldWind;
                CurrentInfo.Trigger = trigger;
                ResetConfig();
                // The temp folder is removed even when the action throws.
                Directory.Delete(dir, true);
            }
        }

        private static void Line(string name, double r1, double c1, double r2, double c2, string transition = "all")
        {
            // Transition defaults to "all"; every line caliper here uses edge threshold 15.
            AddTool<CtrlFitLineTool>("直线卡尺", name, t => { t.Row1 = r1; t.Column1 = c1; t.Row2 = r2; t.Column2 = c2; t.Transition = transition; t.Threshold = 15; });
        }

        /// <summary>
        /// 音圈弯线：本体(灰120) 列 60..1107、行 88..230（宽 1048、高 143 像素，中线行 159），
        /// 上下引线(灰250) 行 37..51 / 267..281、列 110..969（内边距中线 107.5 像素）；wireShift 为上引线外移像素
        /// </summary>
        private static void BuildCoil(int pCount, bool part = true, int wireShift = 0)
        {
            Bitmap bmp = NewImage(1200, 320, 30);
            if (part)
                using (Graphics g = Paint(bmp))
                {
                    g.FillRectangle(Gray(120), 60, 88, 1048, 143);
                    // The top wire covers rows 37..51 and moves up with wireShift; the bottom wire
                    // covers rows 267..281; both span columns 110..969.
                    g.FillRectangle(Gray(250), 110, 37 - wireShift, 860, 15);
                    g.FillRectangle(Gray(250), 110, 267, 860, 15);
                }
            string dir = SaveImages(bmp);
            // Both coil jobs use the same image folder; the 2 job only gets an edge-emphasis tool.
            NewJob("Tweteer音圈弯线检测2", dir);
            AddTool<CtrlEmphasizeTool>("边缘增强", "增强");
            NewJob("Tweteer音圈弯线检测", dir);
            // Gray 100..255 keeps the body (120) and the wires (250) but not the background (30);
            // the body alone is 1048 × 143 ≈ 149864 pixels.
            AddTool<CtrlThresholdTool>("二值化", "有无", t => { t.MinGray = 100; t.MaxGray = 255; t.MinArea = 10000; });
            Line("上边", 88, 160, 88, 960);
            // The body's top and bottom edges lie at 88 and 231; the middle line between them is
            // at row 159.
            Line("下边", 231, 160, 231, 960);
            AddTool<CtrlTwoLineMiddleCornerLineTool>("求中角线", "中线", t => { t.Line1Name = "上边"; t.Line2Name = "下边"; });
            AddTool<CtrlGetLineCenterTool>("获取直线中心点", "中心点", t => t.LineName = "中线");
            for (int i = 0; i < 3; i++)
            {
                // A/D, B/E and C/F are 50-pixel calipers at columns 260, 560 and 860 on the top
                // and bottom edges; G and H measure the ends at columns 60 and 1108.
                int c = 260 + 300 * i;
                Line("ABC".Substring(i, 1), 88, c - 25, 88, c + 25);
                Line("DEF".Substring(i, 1), 231, c - 25, 231, c + 25);
            }
            Line("G", 119, 60, 199, 60);
            Line("H", 119, 1108, 199, 1108);
            int n = pCount / 2;
            for (int i = 0; i < pCount; i++)
            {
                // Integer arithmetic on (i % n) × 600 / (n − 1). With pCount 6, n = 3 and the
                // columns are 210, 510, 810; with pCount 8, n = 4 and they are 210, 410, 610, 810.
                int c = 210 + i % n * 600 / (n - 1);
                bool top = i < n;   // 上引线内边（亮到暗）、下引线内边（暗到亮）
                Line("P" + (i + 1), top ? 52 : 267, c - 25, top ? 52 : 267, c + 25, top ? "negative" : "positive");
            }
            // Binding runs after all the jobs exist, so every one of them is bound.
            VisionDataHandle.Instance.BindingHwim();   // 如程序：各流程显示在窗口1
        }

        /// <summary>
        /// 球顶音膜：外圈(灰200) 列 83..1312、行 67..391，内膜(灰110) 行 117..341，两端为圆弧（端点列 133 / 1262，
        /// 左弧半径 189.53、右弧 208.26），四角在列 170 / 1230，即以列 699.5 为中；外圈端边距中 617 / 613 像素，内外间隙均 50 像素；
        /// domeShift 为内膜上移像素；chipped 时内膜左端上下两角缺损（只剩中间一段，左圆找不到）
        /// </summary>
        private static void BuildDome(bool part = true, int domeShift = 0, bool chipped = false)
        {
            Bitmap bmp = NewImage(1400, 460, 30);
            if (part)
                using (Graphics g = Paint(bmp))
                {
                    g.FillRectangle(Gray(200), 83, 67, 1230, 325);
                    for (int y = 117; y < 342; y++)
                    {
                        // dy is the pixel centre's offset from row 229.5, the arcs' common centre
                        // row.
                        double dy = y + 0.5 - 229.5;
                        // For row 117, dy = −112: √(189.53² − 112²) ≈ 152.9, so xl ≈ 169.6 → 170,
                        // the corner column. At dy = 0, xl = 133.
                        int xl = (int)Math.Round(322.53 - Math.Sqrt(189.53 * 189.53 - dy * dy));
                        // At dy = 0, xr = 1263, so the last filled column is 1262.
                        int xr = (int)Math.Round(1054.74 + Math.Sqrt(208.26 * 208.26 - dy * dy));
                        g.FillRectangle(Gray(110), xl, y - domeShift, xr - xl, 1);
                    }
                    // Repaints the outer gray over columns 120..249 at rows 117..199 and 260..341,
                    // leaving only rows 200..259 of the left arc.
                    if (chipped) { g.FillRectangle(Gray(200), 120, 117, 130, 83); g.FillRectangle(Gray(200), 120, 260, 130, 82); }
                }
            string dir = SaveImages(bmp);
            NewJob("球顶音膜中心点", dir);
            // Gray 90..255 keeps the film (110) and the outer ring (200) together; the minimum
            // area is 50000.
            AddTool<CtrlThresholdTool>("二值化", "有无", t => { t.MinGray = 90; t.MaxGray = 255; t.MinArea = 50000; });
            Line("A1", 117, 250, 117, 450);
            Line("B1", 117, 950, 117, 1150);
            Line("C1", 342, 250, 342, 450);
            Line("D1", 342, 950, 342, 1150);
            // E1 and F1 sit on the film's end columns 133 and 1263 at the centre rows.
            Line("E1", 215, 133, 245, 133);
            Line("F1", 215, 1263, 245, 1263);
            foreach (var (name, col, r) in new[] { ("左圆", 322.53, 189.53), ("右圆", 1054.74, 208.26) })
                AddTool<CtrlFitCircleTool>("圆形卡尺", name, t => { t.Row = 229.5; t.Column = col; t.Radius = r; t.MeasureLength = 8; t.Threshold = 15; t.Transition = "positive"; });
            foreach (var (name, line, circle, index) in new[] { ("左上交点", "A1", "左圆", 0), ("左下交点", "C1", "左圆", 0), ("右上交点", "B1", "右圆", 1), ("右下交点", "D1", "右圆", 1) })
                AddTool<CtrlLineCircleIntersectionTool>("圆和直线的交点", name, t => { t.LineName = line; t.CircleName = circle; t.Index = index; });
            AddTool<CtrlTweeterM150CenterTool>("6条边求中心点", "中心点坐标", t => t.LineNames.AddRange(new[] { "A1", "B1", "C1", "D1", "E1", "F1" }));
            // Placed on the outer ring's top edge at row 67.
            Line("产品角度", 67, 150, 67, 1250);
            foreach (string job in new[] { "球顶音膜同心度", "球顶音膜外边轮廓度" })
            {
                NewJob(job, dir);
                Line("A", 67, 250, 67, 450);
                Line("B", 67, 950, 67, 1150);
                Line("C", 392, 250, 392, 450);
                Line("D", 392, 950, 392, 1150);
                // A..D lie on the outer ring's edges at rows 67 and 392, and E and F on its ends
                // at columns 83 and 1313.
                Line("E", 190, 83, 270, 83);
                Line("F", 190, 1313, 270, 1313);
            }
            VisionDataHandle.Instance.BindingHwim();
        }

        [Fact]
        public void BendP2_GoodCoil_Zero_MeasuresDrawing_CsvRowAndImage()
        {
            WithStation(dir =>
            {
                BuildCoil(6);
                double[] shown = null;
                bool[] res = null;
                // Joins the four size values and the P values into one array in display order,
                // which the CSV check below reuses.
                Tweeter音圈弯线P2.Instance.DelShowMeasureData = (ad, be, cf, gh, p, r) => { shown = new[] { ad, be, cf, gh }.Concat(p).ToArray(); res = r; };
                try
                {
                    Assert.Equal(0, Tweeter音圈弯线P2.Instance.Tweeter音圈弯线测试());
                }
                finally { Tweeter音圈弯线P2.Instance.DelShowMeasureData = null; }
                // 高 143 像素 = 2.86mm，减各自标定；宽 1048 = 20.96mm；引线内边距中线 2.15mm
                double[] expected = { 2.74, 2.77, 2.77, 20.73, 2.15, 2.15, 2.15, 2.15, 2.15, 2.15 };
                // ±0.006 mm is 0.3 pixel at 0.02 mm per pixel.
                for (int i = 0; i < expected.Length; i++) Assert.InRange(shown[i], expected[i] - 0.006, expected[i] + 0.006);
                Assert.All(res, Assert.True);

                string csv = Path.Combine(FolderHelper.AppPath, "CSV", DateTime.Now.ToString("yyyy-MM-dd") + ".csv");
                string[] row = File.ReadAllLines(csv).Last().Split(',');
                Assert.Equal(new[] { "OK", "1", "N" }, new[] { row[0], row[2], row[4] });
                // From column 7 on, the CSV holds exactly the shown values, each written with
                // ToString().
                Assert.Equal(shown.Select(v => v.ToString()), row.Skip(7));

                string image = Directory.GetFiles(dir, "*.jpg").Single();   // 路径里的 \ 在本机是文件名的一部分
                Assert.Contains("\\OK_", image);
                using (var bmp = new Bitmap(image)) Assert.Equal(1200, bmp.Width);
            });
        }

        [Fact]
        public void BendEVT_GoodCoil_Zero_MeasuresDrawing()
        {
            WithStation(dir =>
            {
                BuildCoil(8);
                string[] shown = null;
                Tweeter音圈弯线EVT.Instance.DelShowMeasureData = (v, r) => shown = v;
                try
                {
                    Assert.Equal(0, Tweeter音圈弯线EVT.Instance.Tweeter音圈弯线测试());
                }
                finally { Tweeter音圈弯线EVT.Instance.DelShowMeasureData = null; }
                // The EVT entry shows its values as strings, so they are parsed before comparison.
                double[] expected = { 2.754, 2.756, 2.756, 20.773, 2.107, 2.113, 2.114, 2.05, 2.1135, 2.109, 2.114, 2.103 };
                for (int i = 0; i < expected.Length; i++) Assert.InRange(double.Parse(shown[i]), expected[i] - 0.006, expected[i] + 0.006);
            });
        }

        [Fact]
        public void Dome_GoodPart_Zero_MeasuresDrawing()
        {
            WithStation(dir =>
            {
                BuildDome();
                VisionJob outer = ConfigVision.GetVisionJobByName("球顶音膜外边轮廓度");
                // The window must be assigned before the entry runs so that its results are drawn
                // there.
                outer.hwim = new HalconWind();   // 轮廓度流程用自己的窗口：第三张图应是它（带全部结果）
                double[] shown = null;
                Tweeter球顶音膜.Instance.DelShowMeasureData = (ac, bd, ef, a, b, c, d, e, f, r) => shown = new[] { ac, bd, ef, a, b, c, d, e, f };
                try
                {
                    Assert.Equal(0, Tweeter球顶音膜.Instance.Tweeter球顶音膜测试());
                }
                finally { Tweeter球顶音膜.Instance.DelShowMeasureData = null; }
                // 间隙相等：AC、BD、EF 为 0；外圈上下边距中线 3.25mm；端边 12.34-0.1 与 12.26 距 12.25 的两倍均 0.02
                double[] expected = { 0, 0, 0, 0, 0, 0, 0, 0.02, 0.02 };
                for (int i = 0; i < expected.Length; i++) Assert.InRange(shown[i], expected[i] - 0.012, expected[i] + 0.012);

                string third = Path.Combine(dir, "outer.jpg");
                HOperatorSet.DumpWindow(outer.hwim.HalconID, "jpg", third);
                // The window is dumped to a file and compared byte for byte with the single saved
                // image whose name ends in "jpg3.jpg".
                Assert.Equal(File.ReadAllBytes(third), File.ReadAllBytes(Directory.GetFiles(dir, "*.jpg3.jpg").Single()));
            });
        }

        [Fact]
        public void Dome_CornerNotFound_One_OutlineItemsNgUnmeasured()
        {
            WithStation(dir =>
            {
                BuildDome(chipped: true);   // 左上、左下交点找不到
                double[] shown = null;
                bool[] res = null;
                Tweeter球顶音膜.Instance.DelShowMeasureData = (ac, bd, ef, a, b, c, d, e, f, r) => { shown = new[] { a, b, c, d, e, f }; res = r; };
                try { Assert.Equal(1, Tweeter球顶音膜.Instance.Tweeter球顶音膜测试()); }
                finally { Tweeter球顶音膜.Instance.DelShowMeasureData = null; }
                // The first three items still pass; all six outline items are NG.
                Assert.Equal(new[] { true, true, true, false, false, false, false, false, false }, res);
                Assert.All(shown, v => Assert.Equal(0, v));
            });
        }

        [Fact]
        public void OutOfTolerance_One_CountsDefects_NoPart_Ten()
        {
            WithStation(dir =>
            {
                BuildCoil(6, wireShift: 10);   // 上引线外移 0.2mm：P1..P3 为 2.35，且压到轮廓外线
                Assert.Equal(1, Tweeter音圈弯线P2.Instance.Tweeter音圈弯线测试());
                var st = Cfg.ConfigSave.BadStatistics[1];
                Assert.Equal(1, st.单班总数);
                // The first 14 statistic entries, where index 13 is Total.
                Assert.Equal(new double[] { 0, 0, 0, 0, 1, 1, 1, 0, 0, 0, 1, 0, 0, 1 }, st.BadStatistic.Take(14).Select(b => b.单班NG数));   // Total 每件一次

                ResetConfig();
                BuildCoil(8, wireShift: 10);
                Assert.Equal(1, Tweeter音圈弯线EVT.Instance.Tweeter音圈弯线测试());
                ResetConfig();
                BuildDome(domeShift: 10);   // 内膜上移 0.2mm：上下间隙 0.8 / 1.2
                double ac = 0;
                Tweeter球顶音膜.Instance.DelShowMeasureData = (a, b, c, d, e, f, g, h, i, r) => ac = a;
                try { Assert.Equal(1, Tweeter球顶音膜.Instance.Tweeter球顶音膜测试()); }
                finally { Tweeter球顶音膜.Instance.DelShowMeasureData = null; }
                // A 10-pixel upward shift gives a top gap of 40 pixels (0.8 mm) and a bottom gap
                // of 60 pixels (1.2 mm); the difference is 0.4.
                Assert.InRange(ac, 0.39, 0.41);

                // 上边卡尺无边、中心点找不到：不中断，为 NG，照写统计与 CSV 行
                foreach (var bend in new Func<int>[] { Tweeter音圈弯线P2.Instance.Tweeter音圈弯线测试, Tweeter音圈弯线EVT.Instance.Tweeter音圈弯线测试 })
                {
                    ResetConfig();
                    // Uses the delegate's target instance to pick 6 or 8 P calipers for each
                    // entry.
                    BuildCoil(bend.Target is Tweeter音圈弯线P2 ? 6 : 8);
                    ((CtrlFitLineTool)ConfigVision.GetVisionJobByName("Tweteer音圈弯线检测").GetVisionToolByName("上边")).Threshold = 255;
                    // The count is taken before the run to check that exactly one part is added.
                    double total = st.单班总数;
                    Assert.Equal(1, bend());
                    Assert.Equal(total + 1, st.单班总数);
                    string csv = Path.Combine(FolderHelper.AppPath, "CSV", DateTime.Now.ToString("yyyy-MM-dd") + ".csv");
                    Assert.Equal("NG", File.ReadAllLines(csv).Last().Split(',')[0]);
                }

                ResetConfig();
                // With part false the background stays plain, which gives 10 from both bend
                // entries.
                BuildCoil(6, part: false);
                Assert.Equal(10, Tweeter音圈弯线P2.Instance.Tweeter音圈弯线测试());
                Assert.Equal(10, Tweeter音圈弯线EVT.Instance.Tweeter音圈弯线测试());
                ResetConfig();
                BuildDome(part: false);
                Assert.Equal(10, Tweeter球顶音膜.Instance.Tweeter球顶音膜测试());
            });
        }
    }
}
