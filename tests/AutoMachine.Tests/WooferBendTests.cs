/*
 * Tests the woofer bend-size routine for the manual line and the automatic line. Each test draws a
 * synthetic coil at 0.02 mm per pixel and builds a vision job of calipers and derived tools for
 * it. It then calls the routine's test method and checks the return code, the displayed sizes, the
 * pass flags and the side effects. With swaps in fresh save and RFID settings, trigger 1, empty
 * coil and DOE counters and capturing delegates, then runs the test body and restores everything
 * in its finally block. Part draws the image and Run builds the job and starts the chosen routine.
 * The delegates set in With fill the static Shown, Res and Yields fields, which Near and the
 * assertions then read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AutoMachineBLL;
using AutoMachineDAL;
using AutoMachineModel;
using Xunit;
using static AutoMachine.Tests.VisionTestKit;

namespace AutoMachine.Tests
{
    /// <summary>
    /// Woofer弯线尺寸（手动线）与 Woofer弯线尺寸自动线：流程 "woofer弯线尺寸" 在合成件上（0.02 mm/像素）
    /// </summary>
    public class WooferBendTests
    {
        private static ConfigManager Cfg => ConfigManager.Instance;
        /// <summary>
        /// Shown is BE, then HK, then the P values in the order the routine passes them. Res holds
        /// one pass flag per item: nine on the manual line and ten on the automatic line, as the
        /// tests assert.
        /// </summary>
        private static double[] Shown;
        private static bool[] Res;
        private static List<string> Yields;
        private static string ImageDir;

        /// <summary>
        /// 1600x900 合成件（GDI 坐标；Halcon 边缘坐标为其 -0.5）：线圈体 列100..1378（H/K，1278 像素）、行185..715（上/下卡尺，中心线行 449.5，中心点列 738.5）；
        /// B/E 条 列300 起宽 be；P1/P4 块左边列834（中心点右 95）；P2/P3 块上边行810、P5/P6 块下边行90（距中心线 360，距上/下边 95）；
        /// 引脚（灰度255）：手动线为两矩形，自动线为两斜四边形（程序引脚区域缩到 0.8）
        /// </summary>
        private static Bitmap Part(bool auto, int be = 533)
        {
            // The background is gray 30, darker than the threshold tool's minimum of 100, so an
            // image with nothing else on it is a missing part.
            Bitmap bmp = NewImage(1600, 900, 30);
            using (Graphics g = Paint(bmp))
            {
                g.FillRectangle(Gray(120), 100, 185, 1278, 530);
                // The B/E bar starts at column 300, so the E edge lies at 300 + be. With the
                // default 533 that is 10.66 mm raw, and be = 541 moves E right by 8 pixels.
                g.FillRectangle(Gray(200), 300, 430, be, 40);
                // There are six gray-200 blocks. P1 and P4 have their left edge at column 834. P2
                // and P3 start at row 810, and P5 and P6 end at row 90.
                foreach (var (x, y, w, h) in new[] { (834, 280, 30, 40), (834, 580, 30, 40), (380, 810, 40, 30), (980, 810, 40, 30), (380, 60, 40, 30), (980, 60, 40, 30) })
                    g.FillRectangle(Gray(200), x, y, w, h);
                if (!auto)
                {
                    g.FillRectangle(Gray(255), 1428, 81, 35, 36);
                    g.FillRectangle(Gray(255), 1428, 777, 35, 36);
                }
                else
                {
                    // Each corner offset (dr in rows, dc in columns, in mm) is pulled toward its
                    // mean by 0.8, divided by 0.02 to get pixels, and placed around (450, 739),
                    // mirrored above and below by s. For example, the mean of dc is 15.2675, so
                    // the first column is 739 + (15.2675 + 0.8 × (15.18 − 15.2675)) / 0.02 =
                    // 1498.875.
                    double[] dr = { 6.24, 5.79, 4.72, 5.16 }, dc = { 15.18, 15.96, 15.33, 14.60 };
                    foreach (int s in new[] { -1, 1 })
                        g.FillPolygon(Gray(255), dr.Select((r, i) => new PointF(
                            (float)(739 + (dc.Average() + 0.8 * (dc[i] - dc.Average())) / 0.02),
                            (float)(450 + s * (dr.Average() + 0.8 * (r - dr.Average())) / 0.02))).ToArray());
                }
            }
            return bmp;
        }

        private static void Caliper(string name, double r1, double c1, double r2, double c2)
        {
            // Every caliper lays 3 measures, each 10 pixels long, along its segment, with edge
            // threshold 15.
            AddTool<CtrlFitLineTool>("直线卡尺", name, t => { t.Row1 = r1; t.Column1 = c1; t.Row2 = r2; t.Column2 = c2; t.MeasureLength = 10; t.MeasureNum = 3; t.Threshold = 15; });
        }

        /// <summary>建流程并运行所选例程</summary>
        private static int Run(bool auto, Bitmap part)
        {
            ResetConfig();
            NewJob("woofer弯线尺寸", SaveImages(part), "采集");
            AddTool<CtrlRotate_MirrorTool>("旋转镜像", "旋转");
            AddTool<CtrlThresholdTool>("二值化", "有无", t => { t.MinGray = 100; t.MaxGray = 255; t.MinArea = 100000; });
            // Caliper rows and columns sit 0.5 before the GDI edge, for example 184.5 for the top
            // at row 185, to match Halcon's edge coordinates.
            Caliper("上卡尺", 184.5, 238.5, 184.5, 1238.5);
            Caliper("下卡尺", 714.5, 238.5, 714.5, 1238.5);
            // The middle line of the top and bottom edges lies at row 449.5, and its centre point
            // at column 738.5 is the reference for the P measurements.
            AddTool<CtrlTwoLineMiddleCornerLineTool>("求中角线", "中心线", t => { t.Line1Name = "上卡尺"; t.Line2Name = "下卡尺"; });
            AddTool<CtrlGetLineCenterTool>("获取直线中心点", "中心点", t => t.LineName = "中心线");
            Caliper("B", 435, 299.5, 465, 299.5);
            // E is placed at 300 + 533 − 0.5, the bar's right edge at the default width. A wider
            // bar moves its edge away from this caliper.
            Caliper("E", 435, 832.5, 465, 832.5);
            Caliper("H", 250, 99.5, 650, 99.5);
            Caliper("K", 250, 1377.5, 650, 1377.5);
            Caliper("P1", 285, 833.5, 315, 833.5);
            Caliper("P2", 809.5, 385, 809.5, 415);
            Caliper("P3", 809.5, 985, 809.5, 1015);
            Caliper("P4", 585, 833.5, 615, 833.5);
            Caliper("P5", 89.5, 385, 89.5, 415);
            Caliper("P6", 89.5, 985, 89.5, 1015);
            // Both fields are cleared so that a run that never calls the display delegate leaves
            // them null.
            Shown = null; Res = null;
            // The tests read the return code as 0 for a good part, 1 for an out-of-tolerance part
            // and 10 for a missing part.
            return auto ? Woofer弯线尺寸自动线.Instance.Woofer弯线尺寸测试() : Woofer弯线尺寸.Instance.Woofer弯线尺寸测试();
        }

        /// <summary>新的保存/RFID 配置（像素当量 0.02，存图到临时目录，绕线机号 2）、穴位 1、清空线圈计数；结束后放回</summary>
        private static void With(Action body)
        {
            // These values are captured before any change so that the finally block can put back
            // the shared singletons for later tests.
            var save = Cfg.ConfigSave; var rfid = Cfg.ConfigRfid; int trigger = CurrentInfo.Trigger;
            var manual = Woofer弯线尺寸.Instance; var auto = Woofer弯线尺寸自动线.Instance;
            var oldManual = manual.DelShowMeasureData; var oldAuto = auto.DelShowMeasureData; var oldYield = auto.DelShowColidNoYield;
            Yields = new List<string>();
            // A unique temporary folder keeps image files from different runs apart, so the tests
            // can count their NG images.
            ImageDir = Path.Combine(Path.GetTempPath(), "am-woofer-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ImageDir);
            // PixelAccuracy 0.02 matches the scale Part draws at. Without it the expected sizes in
            // millimetres would not hold.
            Cfg.ConfigSave = new ConfigSave { PixelAccuracy = 0.02, SaveActive = true, SavePath = Path.Combine(ImageDir, "img") };
            Cfg.ConfigSave.SetDefault();
            Cfg.ConfigRfid = new ConfigRFID();
            Cfg.ConfigRfid.SetDefault();
            // Machine number 2 decides the coil that the automatic line counts into and the yield
            // index it uses.
            RFIDDataHandle.GetRfidByName(Cfg.ConfigRfid, "绕线机号").Value = "2";
            CurrentInfo.Trigger = 1;
            ClassCoil.Instance.Coils.Clear(); ClassDOECount.Instance.Items.Clear();
            // Both display delegates flatten be, hk and the P array into Shown, so manual and
            // automatic results compare the same way.
            manual.DelShowMeasureData = (be, hk, p, r) => { Shown = new[] { be, hk }.Concat(p).ToArray(); Res = r; };
            auto.DelShowMeasureData = (be, hk, p, r) => { Shown = new[] { be, hk }.Concat(p).ToArray(); Res = r; };
            // Each yield callback is recorded as "coil/ok/ng", for example "2/1/0".
            auto.DelShowColidNoYield = (coil, ok, ng) => Yields.Add(coil + "/" + ok + "/" + ng);
            try { body(); }
            finally
            {
                Cfg.ConfigSave = save; Cfg.ConfigRfid = rfid; CurrentInfo.Trigger = trigger;
                ClassCoil.Instance.Coils.Clear(); ClassDOECount.Instance.Items.Clear();
                manual.DelShowMeasureData = oldManual; auto.DelShowMeasureData = oldAuto; auto.DelShowColidNoYield = oldYield;
                ResetConfig();
                // A failed delete is ignored so that an exception in cleanup cannot replace a test
                // failure thrown by body.
                try { Directory.Delete(ImageDir, true); } catch { }
            }
        }

        private static void Near(double[] expected)
        {
            // Shown must have exactly as many sizes as expected, and each one must lie within
            // ±0.005 mm of its expected value.
            Assert.Equal(expected.Length, Shown.Length);
            for (int i = 0; i < expected.Length; i++) Assert.InRange(Shown[i], expected[i] - 0.005, expected[i] + 0.005);
        }

        [Fact]
        public void Manual_GoodPart_ZeroAndDrawnSizes()
        {
            With(() =>
            {
                Assert.Equal(0, Run(false, Part(false)));
                // BE 533*0.02-0.15，HK 1278*0.02-0.25；P1/P4 距中心竖线 95 像素，P2/P3/P5/P6 距中心线 360（P3 加 0.06）
                Near(new[] { 10.51, 25.31, 1.9, 7.2, 7.26, 1.9, 7.2, 7.2 });
                // Every item's pass flag must be true for a good part.
                Assert.All(Res, Assert.True);
            });
        }

        /// <summary>
        /// The first index is the coil number taken from machine number, then the counter item's
        /// name.
        /// </summary>
        private static ItemCount Coil(int coil, string item) => ClassCoil.Instance.Coils[coil][item];

        /// <summary>从 RFID 对端读到 token 为止（或连接关闭）</summary>
        private static string Receive(NetworkStream stream, string token)
        {
            string text = "";
            var buf = new byte[64];
            // The loop reads 64-byte chunks and appends them as ASCII until the token appears or
            // Read returns 0. The stream's ReadTimeout stops a silent peer from blocking forever.
            int n;
            while (!text.Contains(token) && (n = stream.Read(buf, 0, buf.Length)) > 0) text += Encoding.ASCII.GetString(buf, 0, n);
            return text;
        }

        [Fact]
        public void Auto_GoodPart_ZeroSizes_CountsPerCoil_SendsToRfidPeer()
        {
            var cfg = Cfg.ConfigServer;
            var oldItems = cfg.ServerItems;
            // The listener is bound to port 0 and stopped again only to obtain a free loopback
            // port number for the device server.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            // The single active server item named RFID points at that port, and the test's
            // TcpClient below connects to it as the RFID counterpart.
            cfg.ServerItems = new List<ServerItem> { new ServerItem { ServerName = "RFID", IP = "127.0.0.1", Port = port, IsActive = true } };
            var dev = DeviceManager.Instance.DeviceServer;
            dev.Init();
            dev.Start();
            try
            {
                With(() =>
                {
                    using (var peer = new TcpClient("127.0.0.1", port))
                    {
                        var stream = peer.GetStream();
                        // A 5-second timeout bounds each Receive call.
                        stream.ReadTimeout = 5000;
                        Assert.Equal(0, Run(true, Part(true)));
                        // BE 533*0.02-0.164，HK 1278*0.02-0.304；P1/P4 距 K 列 544 像素（-0.129/-0.134），P2/P3 距下边、P5/P6 距上边 95（P3 -0.041，P5 +0.019，P6 +0.012）
                        Near(new[] { 10.496, 25.256, 10.751, 1.9, 1.859, 10.746, 1.919, 1.912 });
                        Assert.All(Res, Assert.True);
                        // A good part makes the routine send text containing OK to the RFID peer.
                        Assert.Contains("OK", Receive(stream, "OK"));
                        // 绕线机号 2：产量记在下标 7，各项计入线圈 2
                        Assert.Equal(new[] { "2/1/0" }, Yields);
                        Assert.Equal(1, Cfg.ConfigSave.SaveModel.OkNumber[7]);
                        Assert.Equal(1, Coil(2, "AllCount").OK);
                        Assert.Equal(1, Coil(2, "Loop2").OK);
                        Assert.Equal(1, ClassDOECount.Instance.Items["DOE"].OK);

                        // A blank image returns 10 and sends NA.
                        Assert.Equal(10, Run(true, NewImage(1600, 900, 30)));
                        Assert.Contains("NA", Receive(stream, "NA"));
                        // The AllCount total for coil 2 is still 1, so a missing part adds no OK
                        // or NG count.
                        Assert.Equal(1, Coil(2, "AllCount").OK + Coil(2, "AllCount").NG);
                    }
                });
            }
            finally
            {
                // The device server is stopped and released and the server list restored even when
                // With throws.
                dev.Stop();
                dev.Release();
                cfg.ServerItems = oldItems;
            }
        }

        [Fact]
        public void OutOfTolerance1_NoPart10_CsvRowStatisticsImage()
        {
            With(() =>
            {
                // E 边右移 8 像素：BE 超差，只有第一项 NG
                Assert.Equal(1, Run(false, Part(false, 541)));
                Assert.Equal(new[] { false }.Concat(Enumerable.Repeat(true, 8)), Res);
                // Results are appended to a per-day CSV under the application path, and the last
                // line is this run's row.
                string csv = Path.Combine(FolderHelper.AppPath, "CSV", DateTime.Now.ToString("yyyy-MM-dd") + ".csv");
                Assert.Matches(@"^NG,,1,,N,2,\d\d:\d\d:\d\d,10.67,25.31,1.9,7.2,7.26,1.9,7.2,7.2$", File.ReadAllLines(csv).Last());
                // Entry 1 of BadStatistics counts one part for the shift.
                Assert.Equal(1, Cfg.ConfigSave.BadStatistics[1].单班总数);
                // The NG counts for 缺点1 and Total go up by one, and 缺点2 stays at 0.
                Assert.Equal(new double[] { 1, 0, 1 }, new[] { "缺点1", "缺点2", "Total" }.Select(n => ConfigSave.GetBadStatisticsDataByName(1, n).单班NG数));
                // The manual line has written its NG image by the time the routine returns, so it
                // is counted at once.
                Assert.Single(Directory.GetFiles(ImageDir, "*NG_*.jpg"));

                Assert.Equal(10, Run(false, NewImage(1600, 900, 30)));
                // The shift total stays at 1 after the missing-part run, so a missing part is not
                // added to the statistics.
                Assert.Equal(1, Cfg.ConfigSave.BadStatistics[1].单班总数);

                // 自动线：绕线机号 3 的 NG 记在线圈 3
                RFIDDataHandle.GetRfidByName(Cfg.ConfigRfid, "绕线机号").Value = "3";
                // The automatic line's Res has ten flags, one more than the manual line's nine.
                Assert.Equal(1, Run(true, Part(true, 541)));
                Assert.Equal(new[] { false }.Concat(Enumerable.Repeat(true, 9)), Res);
                Assert.Equal(1, Coil(3, "BE").NG);
                Assert.Equal(1, Coil(3, "HK").OK);
                Assert.Equal(1, Coil(3, "AllCount").NG);
                Assert.Equal(1, ClassDOECount.Instance.Items["DOE"].NG);
                Assert.Equal(new[] { "3/0/1" }, Yields);
                // 自动线在任务中存图
                for (int i = 0; i < 500 && Directory.GetFiles(ImageDir, "*NG_*.jpg").Length < 2; i++) Thread.Sleep(10);
                // The loop above polls for up to 500 × 10 ms = 5 s. The two NG images are the
                // manual one and the automatic one saved in its task.
                Assert.Equal(2, Directory.GetFiles(ImageDir, "*NG_*.jpg").Length);
            });
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CentreLineMissing_PinItemsNg_RowStatisticsImageStillWritten(bool auto)
        {
            With(() =>
            {
                // 上边移出上卡尺范围：中心线、中心点失败，P1..P6 与引脚区域各项 NG，BE/HK 照常
                Bitmap part = Part(auto);
                // Filling gray 120 over rows 170..200 raises the coil's top edge from row 185 to
                // row 170 across the upper caliper's columns 238.5..1238.5.
                using (Graphics g = Paint(part)) g.FillRectangle(Gray(120), 230, 170, 1020, 30);
                string csv = Path.Combine(FolderHelper.AppPath, "CSV", DateTime.Now.ToString("yyyy-MM-dd") + ".csv");
                // The row count before the run shows later that a new row was appended rather than
                // an old one reread.
                int rows = File.Exists(csv) ? File.ReadAllLines(csv).Length : 0;
                Assert.Equal(1, Run(auto, part));
                // BE and HK still pass, and the items after them fail: 7 on the manual line and 8
                // on the automatic line, giving 9 and 10 flags in all.
                Assert.Equal(new[] { true, true }.Concat(Enumerable.Repeat(false, auto ? 8 : 7)), Res);
                Assert.StartsWith("NG,", File.ReadAllLines(csv).Last());
                Assert.True(File.ReadAllLines(csv).Length > rows);
                Assert.Equal(1, Cfg.ConfigSave.BadStatistics[1].单班总数);
                // This polls for up to 5 s for the single NG image, which the automatic line saves
                // from a task.
                for (int i = 0; i < 500 && Directory.GetFiles(ImageDir, "*NG_*.jpg").Length < 1; i++) Thread.Sleep(10);
                Assert.Single(Directory.GetFiles(ImageDir, "*NG_*.jpg"));
            });
        }
    }
}
