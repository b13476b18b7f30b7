// 替身(stand-in): 第三方显示控件 ViewWindow.HalconWind（基于 HALCON 窗口的图像显示控件）。
// 保存当前图像 Image，显示它和其后 DispObj/DispMessage 画上的对象与文字；可由 DumpWindow 存图。
using System.Drawing;
using System.Linq;
using HalconDotNet;

namespace ViewWindow
{
    public class HalconWind : HWindowControl
    {
        /// <summary>显示的图像；DispImage 换图时清掉之前画的对象与文字</summary>
        public HObject Image
        {
            get { lock (sync) return image; }
        }

        public void DispImage(HObject hObject)
        {
            lock (sync) { image = hObject; items.Clear(); }
            Changed();
        }

        public void DispObj(HObject hObject, Color color)
        {
            lock (sync) items.Add(new Item { Obj = hObject, Color = color });
            Changed();
        }

        /// <summary>在图像坐标 (row, column) 处写文字；多元素的元组每个元素一行</summary>
        public void DispMessage(HTuple message, HTuple row, HTuple column, int size, Color color, bool isShow = true)
        {
            string text = string.Join("\n", Enumerable.Range(0, message.Length).Select(i => message[i].ToString()));
            lock (sync) items.Add(new Item { Text = text, Row = row.D, Col = column.D, Size = size, Color = color });
            Changed();
        }

        public void DispMessage(HTuple message, HTuple row, HTuple column, Color color, bool isShow = true) => DispMessage(message, row, column, 12, color, isShow);

        /// <summary>图像重新适应窗口（本替身总是适应窗口显示），重绘</summary>
        public void resetWindowImage() { Changed(); }
    }
}
