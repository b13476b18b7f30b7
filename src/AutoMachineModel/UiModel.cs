/*
 * One shared instance, created when the type loads, holds four HalconWind image displays and four
 * TextBoxes. All eight stay null until FormMain's constructor assigns them, so code that reads
 * them must run after that.
 */
using System.Windows.Forms;
using ViewWindow;

namespace AutoMachineModel
{
    /// <summary>
    /// 界面对象：四个运行图像窗口和四个日志框（主界面启动时填入）
    /// </summary>
    public class UiModel
    {
        public static UiModel Instance { get; } = new UiModel();
        private UiModel() { }

        public HalconWind RunTimeWind1 { get; set; }
        public HalconWind RunTimeWind2 { get; set; }
        public HalconWind RunTimeWind3 { get; set; }
        public HalconWind RunTimeWind4 { get; set; }

        public TextBox TxtBox1 { get; set; }
        public TextBox TxtBox2 { get; set; }
        public TextBox TxtBox3 { get; set; }
        public TextBox TxtBox4 { get; set; }
    }
}
