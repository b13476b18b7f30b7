/*
 * Two utility tools: one combines the results of named tools into a single OK or NG, and the other
 * sends a channel brightness command to a light controller over a configured serial port.
 */
using System.Collections.Generic;
using System.Linq;
using AutoMachineBLL;
using AutoMachineDAL;

namespace AutoMachineModel
{
    /// <summary>
    /// 判断OKNG：所列工具全部成功为 OK
    /// </summary>
    public class CtrlJudgeOKNGTool : VisionTool
    {
        public List<string> ToolNames = new List<string>();

        public override void Method()
        {
            IsSuccess = Ok(ToolNames.Select(Tool).ToArray());
        }
    }

    /// <summary>
    /// OPT：经串口设置光源控制器通道亮度
    /// </summary>
    public class CtrlOPTLightControlTool : VisionTool
    {
        public string SerialName = "光源控制器";
        public int Channel = 1, Value = 255;

        public override void Method()
        {
            SerialItem serialItem = SerialDataHandal.GetSerialByName(ConfigManager.Instance.ConfigSerial, SerialName);
            IsSuccess = serialItem != null;
            // Channel and Value are cast to byte, so values above 255 wrap; for example, 256
            // becomes 0. Nothing is sent when no send handler is registered.
            if (IsSuccess) SerialHelper.Instance.DelSerialSend?.Invoke(serialItem, LightControllerHelper.SetLightPrame2((byte)Channel, (byte)Value));
        }
    }
}
