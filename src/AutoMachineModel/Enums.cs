/*
 * Groups numeric codes for inspection results and IO bit numbers, with every enum member given an
 * explicit integer so values are not sequential.
 */
namespace AutoMachineModel
{
    /// <summary>
    /// 检测结果
    /// </summary>
    public enum ErrorCode
    {
        Success = 0,
        NG = 1,
        /// <summary>
        /// Value 10 leaves a gap after NG, so the code is tied to the number and not to its
        /// position.
        /// </summary>
        未收到产品 = 10
    }

    public enum MachineSubErrorEnum
    {
        Product检测成功 = 0,
        Product检测失败 = 1,
        Product产品重新获料 = 10
    }

    /// <summary>
    /// IO卡输入位
    /// </summary>
    public enum EquipmentInPut
    {
        /// <summary>
        /// Input bit numbers start at 2, and each name carries its bit number, so keep name and
        /// value in step when renumbering.
        /// </summary>
        PROGRAM_BOARD_IN2 = 2,
        PROGRAM_BOARD_IN3_UpDown = 3,
        PROGRAM_BOARD_IN4_Line2 = 4,
        PROGRAM_BOARD_IN5_Cylinder2 = 5
    }

    /// <summary>
    /// IO卡输出位
    /// </summary>
    public enum EquipmentOutPut
    {
        /// <summary>报警输出</summary>
        PROGRAM_BOARD_OUT1_Beta = 1
    }

    /// <summary>
    /// 输入位
    /// </summary>
    public static class In
    {
        public const int 安全光栅 = 4;
    }

    /// <summary>
    /// 输出位
    /// </summary>
    public static class Out
    {
        public const int PLC报警 = 1;
    }
}
