/*
 * User list and built-in admin password, both written by Save to Config/ConfigUser.xml; with no
 * file the list starts empty.
 */
using System.ComponentModel;
using AutoMachineModel;

namespace AutoMachineDAL
{
    /// <summary>
    /// 用户配置
    /// </summary>
    public class ConfigUser
    {
        public BindingList<User> AllUser { get; set; } = new BindingList<User>();
        /// <summary>内置超级管理员 Admin 的密码</summary>
        public string SupperPassWord { get; set; } = "Admin";

        public void Save() { ConfigManager.Save(this); }
    }
}
