/*
 * Tests the vision layer through VisionDataHandle and VisionHandle. It covers managing the job
 * list, creating every tool type and reloading it from saved config, binding windows and text
 * boxes by DisplayWindow, and running jobs on synthetic images whose expected results follow from
 * the drawing geometry. Each test starts with ResetConfig, so no jobs carry over. Images come
 * through a file-camera folder; when a folder holds several images, consecutive runs take them in
 * turn.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AutoMachineBLL;
using AutoMachineDAL;
using AutoMachineModel;
using ViewWindow;
using Xunit;
using ZXing;
using ZXing.Common;
using static AutoMachine.Tests.VisionTestKit;

namespace AutoMachine.Tests
{
    /// <summary>
    /// 视觉流程与视觉工具：流程管理、工具添加与保存、运行、各工具在合成图上的结果
    /// </summary>
    public class VisionTests
    {
        private static VisionDataHandle Vd => VisionDataHandle.Instance;

        /// <summary>
        /// Each entry serves as both the type key and the tool name. This lets GetVisionToolByName
        /// fetch a tool by its type string, and it lets the saved order be compared directly with
        /// this array.
        /// </summary>
        private static readonly string[] ToolTypes =
        {
            "Halcon采集", "采集", "形状匹配", "旋转镜像", "圆形卡尺", "直线卡尺", "两线关系", "两点连线", "一维码", "二维码",
            "边缘增强", "局部光照增强", "RGB转灰度", "上相机（手眼一体）", "判断OKNG", "下相机", "像素转世界", "九点标定", "Roi",
            "获取直线中心点", "LoadRegion", "二值化", "输出矩阵", "6条边求中心点", "OPT", "共线联合", "求中角线", "灰度腐蚀", "圆和直线的交点"
        };

        [Fact]
        public void JobList_AddSelectDelete()
        {
            ResetConfig();
            Vd.AddVisionJob("J1");
            Vd.AddVisionJob("J2");
            // Adding J1 a second time still leaves a single entry in the list.
            Vd.AddVisionJob("J1");
            var list = new ListBox();
            Vd.RefreshJobList(list);
            Assert.Equal(new[] { "J1", "J2" }, list.Items.Cast<string>());
            // Adding a job creates Vision/<name> under the application path, and deleting the job
            // removes it.
            string dir = Path.Combine(FolderHelper.AppPath, "Vision", "J1");
            Assert.True(Directory.Exists(dir));

            var win = new HalconWind();
            Assert.True(Vd.SelectCurrentJob("J1", win));
            Assert.Same(win, Vd.Config.CurrentVisionJob.hwim);
            Assert.False(Vd.SelectCurrentJob("无此流程", win));

            Vd.DeleteVisionJob("J1");
            Vd.RefreshJobList(list);
            Assert.Equal(new[] { "J2" }, list.Items.Cast<string>());
            Assert.False(Directory.Exists(dir));
        }

        [Fact]
        public void AddVisionTool_EveryType_ShownAndSavedWithParameters()
        {
            ResetConfig();
            Vd.AddVisionJob("工具");
            Vd.SelectCurrentJob("工具", new HalconWind());
            var panel = new FlowLayoutPanel();
            foreach (string type in ToolTypes)
            {
                VisionTool tool = Vd.AddVisionTool(type, type, panel);
                // Every type key must produce a concrete subclass, and that tool's con1 control
                // must be placed on the panel.
                Assert.NotEqual(typeof(VisionTool), tool.GetType());
                Assert.Contains(tool.con1, panel.Controls.Cast<Control>());
            }
            VisionJob job = ConfigVision.GetVisionJobByName("工具");
            ((CtrlFitLineTool)job.GetVisionToolByName("直线卡尺")).Row1 = 12.5;
            ((CtrlJudgeOKNGTool)job.GetVisionToolByName("判断OKNG")).ToolNames.Add("直线卡尺");
            job.GetVisionToolByName("Roi").toolenable = false;
            Vd.SaveVisionJob();

            // A fresh Load reads the file back, so the checks compare what was saved on disk
            // rather than the live objects.
            VisionJob loaded = ConfigManager.Load<ConfigVision>().VisionJobs.Single(j => j.JobName == "工具");
            Assert.Equal(job.ToolList.Select(t => t.GetType()), loaded.ToolList.Select(t => t.GetType()));
            Assert.Equal(ToolTypes, loaded.ToolList.Select(t => t.toolname));
            Assert.Equal(12.5, ((CtrlFitLineTool)loaded.GetVisionToolByName("直线卡尺")).Row1);
            Assert.Equal(new[] { "直线卡尺" }, ((CtrlJudgeOKNGTool)loaded.GetVisionToolByName("判断OKNG")).ToolNames);
            Assert.False(loaded.GetVisionToolByName("Roi").toolenable);
        }

        [Fact]
        public void BindingHwimAndTextbox_FollowDisplayWindow()
        {
            ResetConfig();
            UiModel ui = UiModel.Instance;
            ui.RunTimeWind1 = new HalconWind(); ui.RunTimeWind4 = new HalconWind();
            ui.TxtBox1 = new TextBox(); ui.TxtBox4 = new TextBox();
            Vd.AddVisionJob("窗口1");
            VisionTool t1 = Vd.AddVisionTool("Roi", "区域", new FlowLayoutPanel());
            Vd.AddVisionJob("窗口4");
            VisionTool t4 = Vd.AddVisionTool("Roi", "区域", new FlowLayoutPanel());
            // DisplayWindow is zero-based: 3 selects RunTimeWind4, and the default of 0 selects
            // RunTimeWind1.
            ConfigVision.GetVisionJobByName("窗口4").DisplayWindow = 3;

            Vd.BindingHwim();
            Vd.BindingTextbox();
            Assert.Same(ui.RunTimeWind1, ConfigVision.GetVisionJobByName("窗口1").hwim);
            Assert.Same(ui.RunTimeWind4, ConfigVision.GetVisionJobByName("窗口4").hwim);
            Assert.Same(ui.RunTimeWind4, t4.hwim1);
            Assert.Same(ui.TxtBox1, t1.txtbox);
            Assert.Same(ui.TxtBox4, t4.txtbox);
        }

        /// <summary>30x20 的亮块（面积 600）</summary>
        private static string BrightBlockFolder()
        {
            Bitmap bmp = NewImage(200, 150, 30);
            // Example: a rectangle at x 50, y 40 of size 30×20 gives 600 pixels of gray 220 on a
            // gray 30 background.
            using (Graphics g = Paint(bmp)) g.FillRectangle(Gray(220), 50, 40, 30, 20);
            return SaveImages(bmp);
        }

        [Fact]
        public void JobExe_RunsEnabledToolsInOrder_FalseWhenOneFails_AndRunsAfterReload()
        {
            ResetConfig();
            VisionJob job = NewJob("运行", BrightBlockFolder());
            // The area range 500..700 brackets the 600-pixel block. The "大块" tool needs at least
            // 5000 pixels, so it can only fail.
            var block = AddTool<CtrlThresholdTool>("二值化", "亮块", t => { t.MinGray = 128; t.MaxGray = 255; t.MinArea = 500; t.MaxArea = 700; });
            var big = AddTool<CtrlThresholdTool>("二值化", "大块", t => { t.MinGray = 128; t.MaxGray = 255; t.MinArea = 5000; });
            big.toolenable = false;

            // The disabled tool is skipped: the job succeeds, and the big tool is never marked
            // successful.
            Assert.True(VisionHandle.Instance.JobExe(job));
            Assert.Equal(600, block.outArea.D);
            Assert.False(big.IsSuccess);

            big.toolenable = true;
            // Once enabled, the failing tool makes the whole job return false, while the block
            // tool before it still succeeds.
            Assert.False(VisionHandle.Instance.JobExe(job));
            Assert.True(block.IsSuccess);

            // 读回配置后工具仍按流程顺序取到图像
            Vd.SaveVisionJob();
            ConfigManager.Instance.ConfigVision = ConfigManager.Load<ConfigVision>();
            VisionJob again = ConfigVision.GetVisionJobByName("运行");
            // The reloaded job has no window, so one is assigned before running, just as
            // SelectCurrentJob does.
            again.hwim = new HalconWind();
            VisionHandle.Instance.JobExe(again);
            Assert.Equal(600, again.GetVisionToolByName("亮块").outArea.D);
        }

        [Fact]
        public void VisionTest_RunsOnItsThreadAndLogs_ResetClears()
        {
            ResetConfig();
            UiModel.Instance.TxtBox1 = new TextBox();
            VisionJob job = NewJob("测试", BrightBlockFolder());
            var block = AddTool<CtrlThresholdTool>("二值化", "亮块", t => { t.MinGray = 128; t.MaxGray = 255; });
            Vd.BindingTextbox();

            VisionHandle.Instance.VisionTest(job);
            // VisionTest returns while the job runs on job.thread. The bounded Join waits for the
            // thread before the log is read.
            Assert.True(job.thread.Join(20000));
            Assert.Contains("Start", job.textBox.Text);
            Assert.Contains("亮块 OK", job.textBox.Text);
            Assert.True(block.IsSuccess);

            VisionHandle.Instance.ResetVisionJob(job);
            // Resetting clears the success flag and empties the area output.
            Assert.False(block.IsSuccess);
            Assert.Equal(0, block.outArea.Length);
        }

        [Fact]
        public void Calipers_FindDrawnCircleAndEdge_TwoPointsLength()
        {
            ResetConfig();
            Bitmap bmp = NewImage(240, 200, 30);
            using (Graphics g = Paint(bmp))
            {
                // The ellipse bounds span x 35..104 and y 45..114.
                g.FillEllipse(Gray(220), 70 - 35, 80 - 35, 70, 70);   // 圆心像素 (79.5, 69.5)，半径 35
                g.FillPolygon(Gray(220), new[] { new Point(0, 150), new Point(240, 130), new Point(240, 200), new Point(0, 200) });
            }
            VisionJob job = NewJob("卡尺", SaveImages(bmp));
            // The starting guess is 2–3 px off the centre and 5 px short of the radius. A measure
            // length of 15 px still reaches the drawn edge.
            var circle = AddTool<CtrlFitCircleTool>("圆形卡尺", "圆", t => { t.Row = 82; t.Column = 72; t.Radius = 30; t.MeasureLength = 15; t.Transition = "negative"; });
            // The caliper runs close to the polygon's top edge, which drops 20 rows over 240
            // columns.
            var line = AddTool<CtrlFitLineTool>("直线卡尺", "边", t => { t.Row1 = 150; t.Column1 = 10; t.Row2 = 132; t.Column2 = 230; t.MeasureLength = 15; t.Transition = "positive"; });
            AddTool<CtrlGetLineCenterTool>("获取直线中心点", "边中点", t => t.LineName = "边");
            var link = AddTool<CtrlLineFromTwoPointsTool>("两点连线", "圆心到边", t => { t.Point1Name = "圆"; t.Point2Name = "边中点"; });

            Assert.True(VisionHandle.Instance.JobExe(job));
            Assert.InRange(circle.outRow.D, 78.5, 80.5);
            Assert.InRange(circle.outColumn.D, 68.5, 70.5);
            Assert.InRange(circle.outRadius.D, 34, 36);
            // 边：像素行 ≈ 149.5 - 20*(列+0.5)/240
            Func<double, double> edgeRow = c => 149.5 - 20 * (c + 0.5) / 240;
            Assert.InRange(line.outAngle.D, Math.Atan2(20, 240) - 0.01, Math.Atan2(20, 240) + 0.01);
            Assert.InRange(line.outCenterRow.D, edgeRow(line.outCenterColumn.D) - 1, edgeRow(line.outCenterColumn.D) + 1);
            Assert.InRange(line.outColumn.D, 8, 12);
            Assert.InRange(line.outColumn2.D, 228, 232);
            // Example: edgeRow(120) = 149.5 - 20*120.5/240 ≈ 139.46, so the distance from the
            // circle centre (79.5, 69.5) is sqrt(59.96² + 50.5²) ≈ 78.4 px. Column 120 is the edge
            // midpoint, because the caliper spans roughly columns 10..230.
            double expected = Math.Sqrt(Math.Pow(edgeRow(120) - 79.5, 2) + Math.Pow(120 - 69.5, 2));
            Assert.InRange(link.outSize.D, expected - 1.5, expected + 1.5);
        }

        /// <summary>不对称图案，参考点 (65, 82.5) 即模板区域中心</summary>
        private static void DrawPattern(Graphics g)
        {
            // The three filled shapes form an asymmetric figure.
            g.FillRectangle(Gray(200), 55, 45, 50, 25);
            g.FillEllipse(Gray(110), 88, 40, 18, 18);
            g.FillPolygon(Gray(250), new[] { new Point(58, 72), new Point(85, 92), new Point(58, 96) });
        }

        [Fact]
        public void ShapeMatch_FindsShiftedRotatedPattern_FailsOnBlank()
        {
            ResetConfig();
            Bitmap reference = NewImage(200, 160, 40);
            using (Graphics g = Paint(reference)) DrawPattern(g);
            string refFile = Path.Combine(SaveImages(reference), "0.png");
            Bitmap moved = NewImage(200, 160, 40);
            using (Graphics g = Paint(moved))
            {
                // The translate–rotate–translate sequence moves GDI point (83, 65.5), which is
                // pixel row 65, column 82.5, to (106, 82.5), which is row 82, column 105.5, and
                // rotates the pattern about it. A -6° turn in GDI's y-down frame appears
                // counterclockwise, hence the expected +6° in radians.
                g.TranslateTransform(83 + 23, 65.5f + 17);   // 参考点移 (17, 23)，逆时针转 6°
                g.RotateTransform(-6);
                g.TranslateTransform(-83, -65.5f);
                DrawPattern(g);
            }
            // The folder holds the moved image followed by a blank one, and successive runs
            // alternate between them.
            string dir = SaveImages(moved, NewImage(200, 160, 40));
            VisionJob job = NewJob("匹配", dir);
            var match = AddTool<CtrlShapeModelTool>("形状匹配", "匹配", t =>
            {
                // The model region spans rows 30..100 and columns 50..115, centred on (65, 82.5).
                // An angle range of -10..+10 covers the 6° turn.
                t.ModelImagePath = refFile; t.ModelRow1 = 30; t.ModelColumn1 = 50; t.ModelRow2 = 100; t.ModelColumn2 = 115;
                t.AngleStart = -10; t.AngleExtent = 20; t.MinScore = 0.6;
            });

            Assert.True(VisionHandle.Instance.JobExe(job));
            Assert.InRange(match.outRow.D, 65 + 17 - 0.7, 65 + 17 + 0.7);
            Assert.InRange(match.outColumn.D, 82.5 + 23 - 0.7, 82.5 + 23 + 0.7);
            Assert.InRange(match.outAngle.D, 6 * Math.PI / 180 - 0.03, 6 * Math.PI / 180 + 0.03);

            // The second run grabs the blank image, so matching fails.
            Assert.False(VisionHandle.Instance.JobExe(job));
            Assert.False(match.IsSuccess);

            // 换参考图：按新模板匹配，图案在原处
            match.ModelImagePath = Path.Combine(dir, "0.png");
            Assert.True(VisionHandle.Instance.JobExe(job));
            Assert.InRange(match.outRow.D, 64.5, 65.5);
            Assert.InRange(match.outColumn.D, 82, 83);
        }

        [Fact]
        public void DataCode_DecodesGeneratedQrInRoi()
        {
            ResetConfig();
            const string text = "AM-QR-0001";
            Bitmap qr = new BarcodeWriter { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 84, Height = 84, Margin = 0 } }.Write(text);
            // Collects the indices of dark pixels. side is the column span of that set, which is
            // the symbol width in pixels.
            var dark = Enumerable.Range(0, qr.Width * qr.Height).Where(i => qr.GetPixel(i % qr.Width, i / qr.Width).R < 128).ToArray();
            int side = dark.Max(i => i % qr.Width) - dark.Min(i => i % qr.Width) + 1;
            Bitmap bmp = NewImage(220, 200, 90);
            using (Graphics g = Paint(bmp))
            {
                // A white 110x110 square surrounds the code drawn at (53, 63), separating the
                // symbol from the gray 90 background.
                g.FillRectangle(Gray(255), 40, 50, 110, 110);
                g.DrawImage(qr, 53, 63, qr.Width, qr.Height);
            }
            VisionJob job = NewJob("二维码", SaveImages(bmp));
            // The ROI covering rows 45..165 and columns 35..155 encloses the whole white square,
            // which spans rows 50..159 and columns 40..149.
            AddTool<CtrlRoiTool>("Roi", "码区", t => { t.Row1 = 45; t.Column1 = 35; t.Row2 = 165; t.Column2 = 155; });
            var code = AddTool<CtrlDataCodeTool>("二维码", "码", t => t.RoiToolName = "码区");

            Assert.True(VisionHandle.Instance.JobExe(job));
            Assert.Equal(text, code.outString);
            HalconDotNet.HOperatorSet.AreaCenter(code.outRegion, out var area, out _, out _);
            // The found region's area must fall within ±10% of side², the square that the code
            // covers.
            Assert.InRange(area.D, side * side * 0.9, side * side * 1.1);
        }
    }
}
