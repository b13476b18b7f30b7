// 替身(stand-in): MVTec HALCON .NET API (HalconDotNet) 的窗口控件 HWindowControl。
// 一个 WinForms 控件：保存当前图像和其后画上的对象/文字，按控件大小缩放显示；
// HalconID 为窗口句柄，ClearWindow/DumpWindow 凭它找到窗口；Render() 以图像尺寸画出同一画面。
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace HalconDotNet
{
    public class HWindowControl : Control
    {
        static readonly Dictionary<long, HWindowControl> windows = new Dictionary<long, HWindowControl>();
        static long nextId = 1;
        readonly long id;

        /// <summary>画在图像上的一项：对象或文字</summary>
        protected class Item
        {
            public HObject Obj;
            public string Text;
            public double Row, Col;
            public int Size;
            public Color Color;
        }

        protected readonly object sync = new object();
        protected HObject image;
        protected readonly List<Item> items = new List<Item>();

        public HWindowControl()
        {
            DoubleBuffered = true;
            lock (windows) { id = nextId++; windows[id] = this; }
        }

        public HTuple HalconID => new HTuple(id);

        internal static HWindowControl Find(HTuple handle)
        {
            lock (windows) return windows[handle.L];
        }

        /// <summary>改了画面后重绘（可在任意线程调用）</summary>
        protected void Changed()
        {
            try { if (IsHandleCreated && !IsDisposed) BeginInvoke((Action)Invalidate); } catch (InvalidOperationException) { }
        }

        internal void ClearWindow()
        {
            lock (sync) { image = null; items.Clear(); }
            Changed();
        }

        /// <summary>以图像尺寸画出图像及其上的区域（边线）、XLD 与文字；无图像时为控件大小的底色</summary>
        internal Bitmap Render()
        {
            lock (sync)
            {
                var img = image?.FirstImage;
                int w = img?.Width ?? Math.Max(Width, 64), h = img?.Height ?? Math.Max(Height, 64);
                var bmp = new Bitmap(w, h, PixelFormat.Format24bppRgb);
                var data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                var buf = new byte[data.Stride * h];
                float k = Math.Max(1f, w / 1000f);   // 字号、线宽按约 1000 像素宽的窗口折算
                var ch = img?.Channels;
                Color back = BackColor;
                for (int y = 0; y < h; y++)
                {
                    int o = y * data.Stride, i = y * w;
                    for (int x = 0; x < w; x++, o += 3, i++)
                        if (ch == null) { buf[o] = back.B; buf[o + 1] = back.G; buf[o + 2] = back.R; }
                        else if (ch.Length == 1) buf[o] = buf[o + 1] = buf[o + 2] = ch[0][i];
                        else { buf[o] = ch[2][i]; buf[o + 1] = ch[1][i]; buf[o + 2] = ch[0][i]; }
                }
                var thick = k >= 2 ? Se.Circle(k / 2) : null;
                foreach (var it in items.Where(it => it.Obj != null))
                    foreach (var reg in it.Obj.Elements.Where(e => e.Kind == HObjKind.Region))
                    {
                        // Each region is drawn only as its outline, and no draw mode is consulted.
                        // A HALCON window fills regions by default, since its draw mode starts as
                        // 'fill'.
                        var margin = reg.Region.Boundary();
                        foreach (var (r, c) in (thick == null ? margin : margin.Dilate(thick)).Pixels())
                            if (r >= 0 && r < h && c >= 0 && c < w)
                            {
                                int o = r * data.Stride + c * 3;
                                buf[o] = it.Color.B; buf[o + 1] = it.Color.G; buf[o + 2] = it.Color.R;
                            }
                    }
                Marshal.Copy(buf, 0, data.Scan0, buf.Length);
                bmp.UnlockBits(data);
                using (var g = Graphics.FromImage(bmp))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    foreach (var it in items)
                    {
                        if (it.Obj != null)
                        {
                            using (var pen = new Pen(it.Color, k))
                                foreach (var x in it.Obj.Elements.Where(e => e.Kind == HObjKind.Xld && e.Rows.Length > 1))
                                    g.DrawLines(pen, x.Rows.Select((r, n) => new PointF((float)x.Cols[n], (float)r)).ToArray());
                        }
                        else
                            using (var font = new Font(FontFamily.GenericSansSerif, it.Size * k, GraphicsUnit.Pixel))
                            using (var brush = new SolidBrush(it.Color))
                                g.DrawString(it.Text, font, brush, (float)it.Col, (float)it.Row);
                    }
                }
                return bmp;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            if (image == null && items.Count == 0) return;
            using (var bmp = Render())
            {
                float s = Math.Min((float)ClientSize.Width / bmp.Width, (float)ClientSize.Height / bmp.Height);
                e.Graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
                e.Graphics.DrawImage(bmp, (ClientSize.Width - bmp.Width * s) / 2, (ClientSize.Height - bmp.Height * s) / 2, bmp.Width * s, bmp.Height * s);
            }
        }

        protected override void Dispose(bool disposing)
        {
            lock (windows) windows.Remove(id);
            base.Dispose(disposing);
        }
    }
}
