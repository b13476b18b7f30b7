/*
 * Gives the program folder plus thin directory helpers; creating an existing folder and deleting a
 * missing one both do nothing.
 */
using System;
using System.IO;

namespace AutoMachineDAL
{
    /// <summary>
    /// 文件夹操作
    /// </summary>
    public class FolderHelper
    {
        /// <summary>程序所在文件夹（以分隔符结尾）</summary>
        public static string AppPath => AppDomain.CurrentDomain.BaseDirectory;

        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static void DeleteDirectory(string path)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }
    }
}
