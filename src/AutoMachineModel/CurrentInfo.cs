namespace AutoMachineModel
{
    /// <summary>
    /// 当前运行信息
    /// </summary>
    public class CurrentInfo
    {
        /// <summary>当前穴位（工位）号，0 表示复位后</summary>
        public static int Trigger = 0;
    }
}
