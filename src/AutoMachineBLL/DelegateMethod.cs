namespace AutoMachineBLL
{
    /// <summary>
    /// 设置当前工序的按钮颜色
    /// </summary>
    public delegate void DelResetLight();
    /// <summary>
    /// Time arrives as text, so any formatting happens before the call, not in handlers.
    /// </summary>
    public delegate void DelUpdateUI(int s,string Time);
    /// <summary>
    /// 显示产量统计结果
    /// </summary>
    /// <param name="All"></param>
    /// <param name="OK"></param>
    /// <param name="NG"></param>
    /// <param name="Yield"></param>
    public delegate void DelShowProduct(string All, string OK, string NG, string Yield);
}
