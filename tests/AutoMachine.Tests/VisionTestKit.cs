/*
 * Provides shared helpers for the vision tests. They draw grayscale bitmaps with hard edges, write
 * them as numbered PNGs to a new temp folder, create a selected job whose first tool grabs from
 * that folder, and append configured tools. AddTool targets the currently selected job, so NewJob
 * has to come first.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using AutoMachineBLL;
using AutoMachineDAL;
using AutoMachineModel;
using ViewWindow;

namespace AutoMachine.Tests
{
    /// <summary>
    /// 视觉测试共用：画合成灰度图、存到临时文件夹、用 VisionDataHandle 建流程（首个工具 Halcon采集 以该文件夹为 File 相机）
    /// </summary>
    public static class VisionTestKit
    {
        /// <summary>清空视觉配置（流程列表与当前流程）</summary>
        public static void ResetConfig()
        {
            // Replaces the singleton's whole vision config, so jobs from earlier tests no longer
            // exist.
            ConfigManager.Instance.ConfigVision = new ConfigVision();
        }

        /// <summary>背景灰度为 background 的图</summary>
        public static Bitmap NewImage(int width, int height, int background)
        {
            var bmp = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bmp)) g.Clear(Color.FromArgb(background, background, background));
            return bmp;
        }

        /// <summary>不抗锯齿的画笔（用完 Dispose）；像素 (row,col) 覆盖 GDI 坐标 [col,col+1)x[row,row+1)</summary>
        public static Graphics Paint(Bitmap bmp)
        {
            var g = Graphics.FromImage(bmp);
            // With antialiasing off, FillRectangle(x, y, w, h) with integer arguments colours
            // exactly w×h pixels. The area checks in the tests rely on this.
            g.SmoothingMode = SmoothingMode.None;
            return g;
        }

        public static Brush Gray(int gray) => new SolidBrush(Color.FromArgb(gray, gray, gray));

        /// <summary>图按顺序存为 0.png、1.png ... 到新临时文件夹，返回文件夹（相机按此顺序循环取图）</summary>
        public static string SaveImages(params Bitmap[] images)
        {
            string dir = Path.Combine(Path.GetTempPath(), "am-vision-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // File names fix the grab order: 0.png, then 1.png, and so on.
            for (int i = 0; i < images.Length; i++) images[i].Save(Path.Combine(dir, i + ".png"));
            return dir;
        }

        /// <summary>新建并选中流程（带一个窗口），首个工具 grabName 为读 imageFolder 的 Halcon采集（名为 "采集" 时 JobExe 会向 RFID 发 E0）</summary>
        public static VisionJob NewJob(string jobName, string imageFolder, string grabName = "取像")
        {
            VisionDataHandle.Instance.AddVisionJob(jobName);
            VisionDataHandle.Instance.SelectCurrentJob(jobName, new HalconWind());
            // The grab tool's CameraType holds the image folder path.
            AddTool<CtrlHalconGrabTool>("Halcon采集", grabName, t => t.CameraType = imageFolder);
            return ConfigVision.GetVisionJobByName(jobName);
        }

        /// <summary>向当前流程加工具并设参数</summary>
        public static T AddTool<T>(string toolType, string toolName, Action<T> set = null) where T : VisionTool
        {
            // The cast throws InvalidCastException if toolType creates a class other than T. The
            // new FlowLayoutPanel only hosts the tool's control.
            var tool = (T)VisionDataHandle.Instance.AddVisionTool(toolType, toolName, new FlowLayoutPanel());
            set?.Invoke(tool);
            return tool;
        }
    }
}
