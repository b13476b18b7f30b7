/*
 * A fixed 180 by 42 bordered panel with two labels: the tool name in bold at the top and the type
 * name 20 pixels below it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace VisonControl
{
    /// <summary>
    /// 工具面板控件：显示工具名称和类型
    /// </summary>
    public class ToolControl : UserControl
    {
        public ToolControl(string toolName, string toolType)
        {
            Size = new Size(180, 42);
            BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(new Label { AutoSize = true, Text = toolName, Font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold) });
            Controls.Add(new Label { AutoSize = true, Top = 20, Text = toolType });
        }
    }
}
