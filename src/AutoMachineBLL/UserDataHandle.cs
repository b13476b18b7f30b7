/*
 * Manages the user list kept in ConfigUser.AllUser: adding, editing, deleting, logging in and
 * showing users in a grid. AddUser, DeleteUser and EditUser save through Config.Save immediately.
 * CheckSupperUser adds an "Admin" entry with the configured super password but does not save. User
 * names serve as the key throughout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using AutoMachineDAL;
using AutoMachineModel;

namespace AutoMachineBLL
{
    public class UserDataHandle
    {
        #region -------单例-------

        private UserDataHandle()
        {

        }

        public static UserDataHandle Instance { get; } = new UserDataHandle();

        #endregion

        #region -------Config-------

        public ConfigUser Config => ConfigManager.Instance.ConfigUser;

        #endregion

        /// <summary>
        /// Adds without checking for an existing "Admin" entry, so each call appends another one.
        /// </summary>
        public void CheckSupperUser()
        {
            User supperUser = new User
            {
                UserName = "Admin",
                PassWord = Config.SupperPassWord,
                Level = Authority.超级管理员
            };
            Config.AllUser.Add(supperUser);
        }

        public void AddUser(User user)
        {
            if (user == null)
                return;
            // A duplicate name is rejected with a message box and not added.
            if (CheckContainUser(user.UserName))
            {
                MessageBox.Show("id重复");
                return;
            }
            Config.AllUser.Add(user);
            Save();
        }

        public void DeleteUser(string userName)
        {
            User user = GetUserByName(Config, userName);
            if (user == null)
                return;
            Config.AllUser.Remove(user);
            Save();
        }

        public void EditUser(User userInput)
        {
            // Every entry with a matching name is replaced. If none matches, nothing changes, but
            // the config is still saved.
            for (int x=0;x<Config.AllUser.Count;x++)
            {
                if (Config.AllUser[x].UserName == userInput.UserName)
                    Config.AllUser[x] = userInput;
            }
            Save();
        }

        public void Save()
        {
            Config.Save();
        }

        public void ShowUserList(DataGridView dgvManger)
        {
            if (Config.AllUser == null)
                return;
            List<User> userlost = new List<User>();
            // Starts at index 1, so the first user in AllUser is left out of the grid. With zero
            // or one user, the grid is empty.
            for (int i = 1; i < Config.AllUser.Count; i++)
            {
                userlost.Add(Config.AllUser[i]);
            } 
            dgvManger.DataSource = null;
            dgvManger.DataSource = userlost;
        }

        public User UserLogin(string userName, string password)
        {

            BindingList<User> test = Config.AllUser;

            // Name and password must both match exactly, case-sensitive.
            var users = test.Where(item => item.UserName == userName && item.PassWord == password);

            if (users.Count() == 0) return null;
            // Returns a new User copied from the match, not the stored object. If several entries
            // match, the last one's fields are kept.
            User user= new User();
            foreach (var item in users)
            {
                user.UserName = item.UserName;
                user.PassWord = item.PassWord;
                user.Level = item.Level;
            }
            return user;
        }

        public bool CheckContainUser(string userName)
        {
            var users = Config.AllUser.Where(item => item.UserName == userName);
            if (users.Count() > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Static, and takes the config as a parameter. Returns the first entry with the name, or
        /// null when none exists or the lookup throws.
        /// </summary>
        public static User GetUserByName(ConfigUser Config, string userName)
        {
            try
            {
                for (int i = 0; i < Config.AllUser.Count; i++)
                {
                    if (Config.AllUser[i].UserName == userName)
                        return Config.AllUser[i];
                }
                return null;
            }
            catch (Exception ex)
            {
                LogHelper.WriteErrorLog(ex);
                return null;
            }
        }
    }
}
