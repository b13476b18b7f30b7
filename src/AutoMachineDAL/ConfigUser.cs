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

        public void Save() { ConfigManager.Save(this); }
    }
}
