/*
 * A job is a name, a display slot and an ordered tool list, and XML serialization keeps those
 * three. The window, text box and thread fields are XmlIgnore and must be set again at runtime.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using ViewWindow;

namespace AutoMachineModel
{
    /// <summary>
    /// 视觉流程：按顺序执行的工具列表
    /// </summary>
    public class VisionJob
    {
        public string JobName = "";
        /// <summary>显示窗口 0..3 对应 RunTimeWind1..4 / TxtBox1..4</summary>
        public int DisplayWindow;
        public List<VisionTool> ToolList = new List<VisionTool>();

        [XmlIgnore] public HalconWind hwim;
        [XmlIgnore] public TextBox textBox;
        [XmlIgnore] public Thread thread;

        /// <summary>按名称取工具，没有返回 null</summary>
        public VisionTool GetVisionToolByName(string toolName)
        {
            // When names repeat, the first tool in list order is returned.
            return ToolList.FirstOrDefault(t => t.toolname == toolName);
        }
    }
}
