/*
 * Three authority levels and a user record with name, password and level; a new User starts at 操作员
 * until Level is set.
 */
namespace AutoMachineModel
{
    /// <summary>
    /// 用户权限
    /// </summary>
    public enum Authority
    {
        超级管理员,
        管理员,
        操作员
    }

    /// <summary>
    /// 用户
    /// </summary>
    public class User
    {
        public string UserName { get; set; }
        public string PassWord { get; set; }
        public Authority Level { get; set; } = Authority.操作员;
    }
}
