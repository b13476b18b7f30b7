/*
 * Runs five module measurement entry points end to end on drawn images. Each *Job helper paints a
 * Bitmap, saves it, creates a vision job under the name the entry looks up, and adds its tools
 * with AddTool, either directly or through the small Line, Circle, Roi and Threshold wrappers.
 * Tests hook the entry singleton's DelShowMeasureData to capture the shown values, call the entry
 * and check its return code. In these tests a good part gives 0, an out-of-tolerance part or a
 * failed measurement gives 1, and an absent part gives 10. The constructor sets up process-wide
 * state (ConfigManager, CurrentInfo.Trigger, the delegates) and Dispose puts it back, so each test
 * leaves that shared state as it found it.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using AutoMachineBLL;
using AutoMachineDAL;
using AutoMachineModel;
using HalconDotNet;
using Xunit;
using ZXing;
using ZXing.Common;
using static AutoMachine.Tests.VisionTestKit;

namespace AutoMachine.Tests
{
    /// <summary>
    /// 模组测量流程（ModelMesh位置度、ModuleFpc位置度、HarpPlug胶水二维码、ModulePlug位置度、TweeterMesh位置度）：
    /// 按流程查找的名称建视觉流程，在合成图上运行流程入口
    /// </summary>
    public class ModuleTests : IDisposable
    {
        /// <summary>
        /// Captured when the test instance is built, so Dispose can put the process-wide ConfigSave
        /// back.
        /// </summary>
        private readonly ConfigSave oldSave = ConfigManager.Instance.ConfigSave;
        /// <summary>
        /// A GUID folder per test instance keeps saved images from different runs apart; Dispose
        /// deletes it recursively.
        /// </summary>
        private readonly string saveDir = Path.Combine(Path.GetTempPath(), "am-module-" + Guid.NewGuid().ToString("N"));

        public ModuleTests()
        {
            var save = new ConfigSave();
            save.SetDefault();
            // Every millimetre value expected in this class comes from this scale: for example, 4
            // pixels × 0.05 = 0.2 mm.
            save.PixelAccuracy = 0.05;
            save.SaveActive = true;
            save.SavePath = Path.Combine(saveDir, "img");
            ConfigManager.Instance.ConfigSave = save;
            // Trigger 1 is the cavity the statistics and CSV checks use: BadStatistics[1] and the
            // CSV column that reads "1".
            CurrentInfo.Trigger = 1;
        }

        public void Dispose()
        {
            // The delegates live on singletons, so a capture lambda left over from one test would
            // keep writing into that finished test's locals.
            ModelMesh位置度检测.Instance.DelShowMeasureData = null;
            MoudelFPC位置检测.Instance.DelShowMeasureData = null;
            ModuleHarpPlug胶水二维码.Instance.DelShowMeasureData = null;
            ModulePlug位置度检测.Instance.DelShowMeasureData = null;
            TweeterMesh位置度检测.Instance.DelShowMeasureData = null;
            ConfigManager.Instance.ConfigSave = oldSave;
            CurrentInfo.Trigger = 0;
            ResetConfig();
            if (Directory.Exists(saveDir)) Directory.Delete(saveDir, true);
        }

        private static void Line(string name, double r1, double c1, double r2, double c2, string transition, double length)
        {
            // Straight-line caliper between (r1,c1) and (r2,c2), with the given edge transition
            // and measure length.
            AddTool<CtrlFitLineTool>("直线卡尺", name, t => { t.Row1 = r1; t.Column1 = c1; t.Row2 = r2; t.Column2 = c2; t.Transition = transition; t.MeasureLength = length; });
        }

        private static void Circle(string name, double row, double col, double radius, string transition, double length)
        {
            // Every circle caliper in this class uses edge threshold 15.
            AddTool<CtrlFitCircleTool>("圆形卡尺", name, t => { t.Row = row; t.Column = col; t.Radius = radius; t.Transition = transition; t.MeasureLength = length; t.Threshold = 15; });
        }

        private static void Roi(string name, double r1, double c1, double r2, double c2)
        {
            AddTool<CtrlRoiTool>("Roi", name, t => { t.Row1 = r1; t.Column1 = c1; t.Row2 = r2; t.Column2 = c2; });
        }

        /// <summary>
        /// maxArea defaults to a very large bound, so only minArea filters unless a caller narrows
        /// the range, as TweeterJob does with 200..600.
        /// </summary>
        private static void Threshold(string name, string roi, double min, double max, double minArea, double maxArea = 999999999)
        {
            AddTool<CtrlThresholdTool>("二值化", name, t => { t.RoiToolName = roi; t.MinGray = min; t.MaxGray = max; t.MinArea = minArea; t.MaxArea = maxArea; });
        }

        private static VisionJob Job(string name, Bitmap bmp)
        {
            // ResetConfig runs before each job is created; the folder returned by SaveImages is
            // what NewJob receives.
            ResetConfig();
            return NewJob(name, SaveImages(bmp));
        }

        /// <summary>ModelMesh：白底上 100x100 的深色网布（右移 ng 时 50），期望区 LoadRoi 比网布大 10；网布腐蚀 10 后出 LoadRoi 的面积 &gt; 2000 为 NG</summary>
        private static void MeshJob(bool ng, bool part = true)
        {
            Bitmap bmp = NewImage(300, 240, 255);
            // The mesh covers rows 70..169 and columns 100..199, or 150..249 when ng; with part
            // false the image stays white, so the 有无 threshold finds nothing.
            if (part) using (Graphics g = Paint(bmp)) g.FillRectangle(Gray(60), ng ? 150 : 100, 70, 100, 100);
            VisionJob job = Job("ModuleMesh位置度检测", bmp);
            string dir = Path.Combine(FolderHelper.AppPath, "Vision", job.JobName);
            // The search region, rows 20..219 and columns 20..279, covers both mesh positions. It
            // is written into the job's folder so the LoadRegion tool can read it by file name.
            HOperatorSet.GenRectangle1(out HObject search, 20, 20, 219, 279);
            HOperatorSet.WriteRegion(search, Path.Combine(dir, "搜索.reg"));
            // The expected region, rows 60..179 and columns 90..209, extends 10 pixels past the
            // good mesh on every side.
            HOperatorSet.GenRectangle1(out HObject roi, 60, 90, 179, 209);
            HOperatorSet.WriteRegion(roi, Path.Combine(dir, "网布.reg"));
            // The entry finds these tools by the names "Load搜索区域" and "LoadRoi"; the failure test
            // renames LoadRoi to make that lookup fail.
            AddTool<CtrlLoadRegionTool>("LoadRegion", "Load搜索区域", t => t.FileName = "搜索.reg");
            AddTool<CtrlLoadRegionTool>("LoadRegion", "LoadRoi", t => t.FileName = "网布.reg");
            // Gray 0..128 inside the search region with a minimum area of 5000: the 10000-pixel
            // mesh passes, while the white background is excluded.
            Threshold("有无", "Load搜索区域", 0, 128, 5000);
        }

        /// <summary>
        /// ModuleFpc（0.05 mm/像素）：模组(220)上的槽(40)里放 FPC(150)；FPC 上、左、右边离槽边 4(ng 时 10)、5、6 像素，
        /// FPC 左边（列 144.5）到模组右边（列 436.5）292 像素 = 14.6 mm
        /// </summary>
        private static void FpcJob(bool ng, bool part = true)
        {
            // The slot's top edge is at row 80, so the top gap is 4 or 10 pixels, which is 0.2 or
            // 0.5 mm.
            int top = ng ? 90 : 84;
            Bitmap bmp = NewImage(500, 400, 0);
            if (part) using (Graphics g = Paint(bmp))
            {
                // The module spans columns 40..436, so its right edge lies at 436.5.
                g.FillRectangle(Gray(220), 40, 40, 397, 320);
                // The slot spans columns 140..309 and rows 80..279.
                g.FillRectangle(Gray(40), 140, 80, 170, 200);
                // The FPC spans columns 145..303. That gives a left gap of 145−140 = 5 pixels and
                // a right gap of columns 304..309 = 6 pixels, or 0.25 and 0.3 mm.
                g.FillRectangle(Gray(150), 145, top, 159, 280 - top);
            }
            Job("手动线Fpc位置度检测1", bmp);
            // An empty ROI name means the whole image. The range 130..170 keeps only the FPC's
            // gray 150 and excludes the slot (40) and the module (220).
            Threshold("有无", "", 130, 170, 5000);
            Line("横向卡尺", 80, 150, 80, 300, "negative", 6);   // 槽上边
            // A is the FPC's top edge (slot 40 to FPC 150, positive); paired with 横向卡尺 in AA1 it
            // gives the top gap.
            Line("A", 82, 160, 82, 290, "positive", 12);
            Line("B基准", 260, 140, 100, 140, "negative", 6);    // 自下而上的线卡尺向右看
            Line("B", 260, 146, 100, 146, "positive", 6);
            // C基准 and C share a position and differ only by transition: positive finds the slot's
            // right edge (40→220 at 309|310), negative finds the FPC's right edge (150→40 at
            // 303|304).
            Line("C基准", 260, 306, 100, 306, "positive", 6);
            Line("C", 260, 306, 100, 306, "negative", 6);
            // D is the module's right edge (220→0). Measured from B at 144.5 to 436.5 it gives the
            // fourth value.
            Line("D", 260, 436, 100, 436, "negative", 6);
            // Each relation pairs a reference edge with an FPC edge; the names AA1, BB1 and CC1
            // are what the entry reads.
            foreach (var (rel, l1, l2) in new[] { ("AA1", "横向卡尺", "A"), ("BB1", "B基准", "B"), ("CC1", "C基准", "C") })
                AddTool<CtrlTwoLineRelationTool>("两线关系", rel, t => { t.Line1Name = l1; t.Line2Name = l2; });
            AddTool<CtrlGetLineCenterTool>("获取直线中心点", "交点", t => t.LineName = "横向卡尺");
        }

        /// <summary>
        /// HarpPlug（0.05 mm/像素）：交点 = 横向边（行 99.5）上卡尺段的中点 (99.5, 1230)，二维码须在其左 55.59..60.09 mm、
        /// 下 4.74..9.49 mm 的框（约行 194..289、列 28..118）内（ng 时右移 20 出框）；胶圈中心 (250,700)，白色半径 34..51
        /// </summary>
        private static void HarpJob(bool ng, bool part = true)
        {
            // The ng shift moves the white pad to columns 52..134, past the frame's right limit
            // near column 118.
            int x = ng ? 20 : 0;
            Bitmap bmp = NewImage(1300, 400, 0);
            if (part) using (Graphics g = Paint(bmp))
            {
                // The gray body starts at row 100 on a black image, which gives the horizontal
                // edge at 99.5 that 横向卡尺 (positive) finds.
                g.FillRectangle(Gray(150), 0, 100, 1300, 300);
                g.FillRectangle(Gray(255), 32 + x, 200, 83, 83);
                // With Margin 0 the 63-pixel code has no quiet zone of its own; the 83-pixel white
                // pad drawn under it leaves 10 white pixels on every side.
                Bitmap qr = new BarcodeWriter { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 63, Height = 63, Margin = 0 } }.Write("HARP-0001");
                g.DrawImage(qr, 42 + x, 210, qr.Width, qr.Height);
                // The white disk of radius 51 minus the dark disk of radius 34 leaves an annulus
                // of about π(51²−34²) ≈ 4540 pixels, above the 1000 minimum of 有无 in 胶区.
                g.FillEllipse(Gray(255), 700.5f - 51, 250.5f - 51, 102, 102);
                g.FillEllipse(Gray(20), 700.5f - 34, 250.5f - 34, 68, 68);
            }
            Job("MoudelHarpPlug胶水二维码", bmp);
            AddTool<CtrlRGBtoGrayTool>("RGB转灰度", "转换");
            Roi("胶区", 180, 630, 320, 770);
            Threshold("有无", "胶区", 230, 255, 1000);
            Roi("码区", 180, 10, 300, 150);
            AddTool<CtrlDataCodeTool>("二维码", "二维码", t => t.RoiToolName = "码区");
            // Positive transition from the black top to the gray body; the caliper covers columns
            // 1180..1280, so its midpoint is column 1230.
            Line("横向卡尺", 100, 1180, 100, 1280, "positive", 6);
            AddTool<CtrlGetLineCenterTool>("获取直线中心点", "交点", t => t.LineName = "横向卡尺");
            // The caliper sits on the outer rim (radius 51). The failure test moves it to radius
            // 100, into flat gray, so no edge is found.
            Circle("圆形卡尺", 250, 700, 51, "negative", 6);
        }

        /// <summary>定位标记（形状匹配的模板）与座圈(200，半径 60，中心 150,150)；Plug(90，半径 38) 偏心 (3,4)·k</summary>
        private static Bitmap PlugImage(int k, bool part = true)
        {
            Bitmap bmp = NewImage(300, 300, 40);
            if (part) using (Graphics g = Paint(bmp))
            {
                // Two rectangles form an L-shaped mark at rows 20..64 and columns 20..59, which
                // serves as the shape-model template.
                g.FillRectangle(Gray(200), 20, 20, 40, 15);
                g.FillRectangle(Gray(200), 20, 35, 15, 30);
                g.FillEllipse(Gray(200), 150.5f - 60, 150.5f - 60, 120, 120);
                // The Plug centre is offset by 4k in x and 3k in y, so the centre distance is 5k
                // pixels: 5 for k = 1 and 15 for k = 3.
                g.FillEllipse(Gray(90), 150.5f + 4 * k - 38, 150.5f + 3 * k - 38, 76, 76);
            }
            return bmp;
        }

        /// <summary>ModulePlug（0.05 mm/像素）：圆心距 5（ng 时 15）像素；圆心距 + 内圆半径 &gt; 2.47/0.05 + 0.5 = 49.9 为 NG</summary>
        private static void PlugJob(bool ng, bool part = true)
        {
            // The template always comes from a separately saved k = 1 image. The mark does not
            // move with k, so matching works on good and ng images alike.
            string model = Path.Combine(SaveImages(PlugImage(1)), "0.png");
            Job("plug位置度检测", PlugImage(ng ? 3 : 1, part));
            Roi("标记区", 0, 0, 100, 100);
            // Model rectangle rows 10..75 and columns 10..70 encloses the L mark; the search is
            // limited to 标记区.
            AddTool<CtrlShapeModelTool>("形状匹配", "匹配", t => { t.ModelImagePath = model; t.ModelRow1 = 10; t.ModelColumn1 = 10; t.ModelRow2 = 75; t.ModelColumn2 = 70; t.RoiToolName = "标记区"; });
            // Gray 70..110 over the whole image keeps only the Plug (90, about 4536 pixels). With
            // part false there is no Plug, and the entry returns 10.
            Threshold("Plug有无", "", 70, 110, 1000);
            Circle("外圆", 150, 150, 60, "negative", 8);
            // The inner caliper gets a longer measure length because the ng Plug's edge lies up to
            // 15 pixels from the nominal radius 38.
            Circle("内圆", 150, 150, 38, "positive", 20);
            // The point names refer to the two circle tools, so this line joins the fitted
            // centres. Good part: 5 + 38 = 43, under 49.9. ng: 15 + 38 = 53, so NG.
            AddTool<CtrlLineFromTwoPointsTool>("两点连线", "圆心距", t => { t.Point1Name = "外圆"; t.Point2Name = "内圆"; });
        }

        /// <summary>TweeterMesh：框(30)中 120x120 亮窗(220)，窗内 100x100 网(90，ng 时右移 8)；每边缝 40 长的亮面积在 200..600 为 OK</summary>
        private static void TweeterJob(bool ng, bool part = true)
        {
            Bitmap bmp = NewImage(240, 240, 30);
            if (part) using (Graphics g = Paint(bmp))
            {
                // The bright window covers rows and columns 60..179; the mesh covers rows 70..169
                // and columns 70..169, or 78..177 when ng.
                g.FillRectangle(Gray(220), 60, 60, 120, 120);
                g.FillRectangle(Gray(90), ng ? 78 : 70, 70, 100, 100);
            }
            Job("TweeterMesh位置度检测", bmp);
            Roi("窗", 65, 65, 174, 174);
            Threshold("有无", "窗", 70, 110, 5000);
            // Each gap ROI is 21 pixels across the window edge and 40 pixels along it. Good part:
            // 10 bright columns × 40 = 400 on every side. ng: left columns 60..75 give 640 and
            // right columns 178..179 give 80, both outside 200..600.
            foreach (var (side, r1, c1, r2, c2) in new[] { ("上", 55, 100, 75, 139), ("下", 164, 100, 184, 139), ("左", 100, 55, 139, 75), ("右", 100, 164, 139, 184) })
            {
                Roi(side + "缝", r1, c1, r2, c2);
                Threshold(side + "二值化", side + "缝", 150, 255, 200, 600);
                // Each side's OK/NG result is judged from that side's threshold tool.
                AddTool<CtrlJudgeOKNGTool>("判断OKNG", side + "OKNG", t => t.ToolNames.Add(side + "二值化"));
            }
        }

        /// <summary>
        /// "光源控制器" 串口项及其端口。Mono 的 SerialPort 未实现 ReceivedBytesThreshold（DeviceSerial.Init 登记不了端口），
        /// 也打不开 pty（设 DTR/RTS 的 ioctl 失败），故直接登记一个未打开的端口：SerialSend 见端口未开即不发
        /// </summary>
        private sealed class LightItem : IDisposable
        {
            private readonly SerialItem item = new SerialItem { SerialName = "光源控制器", IsActive = true };

            public LightItem()
            {
                ConfigManager.Instance.ConfigSerial.SerialItems.Add(item);
                // Assigned through the indexer, so an existing entry with the same name is
                // replaced.
                DeviceManager.Instance.DeviceSerial.Serials[item.SerialName] = new SerialPort();
            }

            public void Dispose()
            {
                // Removed in the reverse order of registration, so the shared collections end as
                // they were before the item existed.
                DeviceManager.Instance.DeviceSerial.Serials.Remove(item.SerialName);
                ConfigManager.Instance.ConfigSerial.SerialItems.Remove(item);
            }
        }

        [Fact]
        public void ModelMesh_GoodPart_Ok_NoAreaOutsideRoi_WindowImageSaved()
        {
            MeshJob(false);
            // −1 marks that the callback never ran, which keeps it apart from a real 0 area.
            double area = -1;
            ModelMesh位置度检测.Instance.DelShowMeasureData = a => area = a;
            Assert.Equal(0, ModelMesh位置度检测.Instance.ModelMesh位置度检测测试());
            Assert.Equal(0, area);
            // Single() asserts that exactly one jpg was saved anywhere under the temp folder.
            string file = Directory.GetFiles(saveDir, "*.jpg", SearchOption.AllDirectories).Single();
            Assert.Contains("OK_", Path.GetFileName(file));
            using (var img = new Bitmap(file))
            {
                Assert.Equal(new Size(300, 240), img.Size);
                // Pixel (150,120) is inside the dark mesh and (30,30) is on the white background,
                // so the saved image is the part image at full size.
                Assert.True(img.GetPixel(150, 120).R < 100 && img.GetPixel(30, 30).R > 200);
            }
        }

        [Fact]
        public void ModuleFpc_GoodPart_Ok_GapsAndBD()
        {
            FpcJob(false);
            double[] v = null;
            bool[] res = null;
            MoudelFPC位置检测.Instance.DelShowMeasureData = (a, b, c, d, r) => { v = new[] { a, b, c, d }; res = r; };
            Assert.Equal(0, MoudelFPC位置检测.Instance.MoudelFPC位置());
            // Expected values: 4, 5 and 6 pixels × 0.05 give 0.2, 0.25 and 0.3 mm; 292 pixels
            // gives 14.6 mm.
            Assert.InRange(v[0], 0.18, 0.22);
            Assert.InRange(v[1], 0.23, 0.27);
            Assert.InRange(v[2], 0.28, 0.32);
            Assert.InRange(v[3], 14.58, 14.62);
            Assert.All(res, Assert.True);
        }

        [Fact]
        public void HarpPlug_GoodPart_Ok_CodeInFrame_GlueRingFull()
        {
            HarpJob(false);
            object[] v = null;
            ModuleHarpPlug胶水二维码.Instance.DelShowMeasureData = (code, over, fill, ok) => v = new object[] { code, over, fill, ok };
            Assert.Equal(0, ModuleHarpPlug胶水二维码.Instance.ModuleHarpPlug胶水二维码检测());
            // The values are compared as boxed objects, so the types must match as well: double
            // 0.0 and 1.0, not int.
            Assert.Equal(new object[] { 0.0, 0.0, 1.0, true }, v);
            Assert.Equal("HARP-0001", ((CtrlDataCodeTool)ConfigVision.GetVisionJobByName("MoudelHarpPlug胶水二维码").GetVisionToolByName("二维码")).outString);
        }

        [Fact]
        public void MeasurementFails_GivesNG_HarpRowStillWritten()
        {
            // HarpPlug 圆形卡尺处无胶圈边：胶水两项 NG，溢胶量记 -1，CSV 行照写
            HarpJob(false);
            ((CtrlFitCircleTool)ConfigVision.GetVisionJobByName("MoudelHarpPlug胶水二维码").GetVisionToolByName("圆形卡尺")).Radius = 100;
            Assert.Equal(1, ModuleHarpPlug胶水二维码.Instance.ModuleHarpPlug胶水二维码检测());
            // The CSV file is named by today's date; its last line is the row this run just wrote.
            string[] row = File.ReadAllLines(Path.Combine(FolderHelper.AppPath, "CSV", DateTime.Now.ToString("yyyy-MM-dd") + ".csv")).Last().Split(',');
            Assert.Equal(new[] { "NG", "0", "-1" }, new[] { row[0], row[7], row[9] });
            // ModelMesh 期望区工具改了名：测量出错，为 NG
            MeshJob(false);
            // Renaming the tool makes the entry's lookup of "LoadRoi" fail.
            ConfigVision.GetVisionJobByName("ModuleMesh位置度检测").GetVisionToolByName("LoadRoi").toolname = "网布";
            Assert.Equal(1, ModelMesh位置度检测.Instance.ModelMesh位置度检测测试());
        }

        [Fact]
        public void ModulePlug_GoodPart_Ok_CenterDistance()
        {
            PlugJob(false);
            string size = null;
            ModulePlug位置度检测.Instance.DelShowMeasureData = s => size = s;
            Assert.Equal(0, ModulePlug位置度检测.Instance.ModulePlug位置度测试());
            // The shown size is 5 pixels, the centre distance for k = 1.
            Assert.InRange(double.Parse(size), 4.7, 5.3);
        }

        [Fact]
        public void TweeterMesh_GoodPart_Ok_GapAreas()
        {
            TweeterJob(false);
            double[] v = null;
            TweeterMesh位置度检测.Instance.DelShowMeasureData = (u, d, l, r) => v = new[] { u, d, l, r };
            // The serial item exists only for this single call.
            using (new LightItem()) Assert.Equal(0, TweeterMesh位置度检测.Instance.TweeterMesh位置度检测测试());
            // 10 bright pixels × 40 on each side.
            Assert.Equal(new double[] { 400, 400, 400, 400 }, v);
        }

        [Fact]
        public void OutOfTolerance_GivesNG_NoPart_Gives10_StatisticsAndCsvRow()
        {
            // FPC 上边缝 10 像素 = 0.5 mm > 0.4：缺点1 与 Total 各计一次，CSV 行为 NG
            FpcJob(true);
            Assert.Equal(1, MoudelFPC位置检测.Instance.MoudelFPC位置());
            // Index 1 matches Trigger = 1, set in the constructor.
            BadStatistics st = ConfigManager.Instance.ConfigSave.BadStatistics[1];
            Assert.Equal(1, st.单班总数);
            Assert.Equal(new[] { 1.0, 0, 0, 1 }, new[] { "缺点1", "缺点2", "缺点4", "Total" }.Select(n => ConfigSave.GetBadStatisticsDataByName(1, n).单班NG数));
            Assert.Equal(1.0, ConfigSave.GetBadStatisticsDataByName(1, "缺点1").单班不良率);
            string[] row = File.ReadAllLines(Path.Combine(FolderHelper.AppPath, "CSV", DateTime.Now.ToString("yyyy-MM-dd") + ".csv")).Last().Split(',');
            Assert.Equal(new[] { "NG", "1", "L" }, new[] { row[0], row[2], row[4] });
            // 10 pixels × 0.05 = 0.5 mm.
            Assert.InRange(double.Parse(row[7]), 0.48, 0.52);
            Assert.InRange(double.Parse(row[10]), 14.58, 14.62);

            double meshArea = 0, harpCode = 0;
            string plugSize = null;
            double[] tweeter = null;
            ModelMesh位置度检测.Instance.DelShowMeasureData = a => meshArea = a;
            ModuleHarpPlug胶水二维码.Instance.DelShowMeasureData = (code, over, fill, ok) => harpCode = code;
            ModulePlug位置度检测.Instance.DelShowMeasureData = s => plugSize = s;
            TweeterMesh位置度检测.Instance.DelShowMeasureData = (u, d, l, r) => tweeter = new[] { u, d, l, r };
            // Each case pairs a job builder taking (ng, part) with its entry, passed as a method
            // group.
            var cases = new (Action<bool, bool> job, Func<int> run)[]
            {
                (MeshJob, ModelMesh位置度检测.Instance.ModelMesh位置度检测测试),
                (FpcJob, MoudelFPC位置检测.Instance.MoudelFPC位置),
                (HarpJob, ModuleHarpPlug胶水二维码.Instance.ModuleHarpPlug胶水二维码检测),
                (PlugJob, ModulePlug位置度检测.Instance.ModulePlug位置度测试),
                (TweeterJob, TweeterMesh位置度检测.Instance.TweeterMesh位置度检测测试),
            };
            using (new LightItem())
                foreach (var (job, run) in cases)
                {
                    // First an ng part, which must give 1; then an empty image (part false), which
                    // must give 10.
                    job(true, true);
                    Assert.Equal(1, run());
                    job(false, false);
                    Assert.Equal(10, run());
                }
            // Traced: the ng mesh at columns 150..249 and rows 70..169, eroded by 10, becomes
            // columns 160..239 and rows 80..159. Columns 210..239 lie past LoadRoi's column 209,
            // so 30 × 80 = 2400.
            Assert.Equal(2400, meshArea);   // 腐蚀后 80x80 中有 30 列出 LoadRoi
            Assert.True(harpCode > 0);
            // ng Plug: 5 × 3 = 15 pixels.
            Assert.InRange(double.Parse(plugSize), 14.7, 15.3);
            // Top and bottom unchanged; left 16 × 40 = 640, right 2 × 40 = 80.
            Assert.Equal(new double[] { 400, 400, 640, 80 }, tweeter);
            // 没有 "光源控制器" 串口项：发光源命令出错，好品也为 1
            TweeterJob(false);
            Assert.Equal(1, TweeterMesh位置度检测.Instance.TweeterMesh位置度检测测试());
        }
    }
}
