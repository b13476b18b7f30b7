/*
 * Keeps one process-wide map from item name to OK/NG counts, updated through ItemCount.Add, which
 * creates the counter on first use.
 */
using System.Collections.Generic;

namespace AutoMachineBLL
{
    /// <summary>
    /// DOE统计：各项目OK/NG数
    /// </summary>
    public class ClassDOECount
    {
        public static ClassDOECount Instance { get; } = new ClassDOECount();
        private ClassDOECount() { }

        /// <summary>项目名 -> 计数</summary>
        public Dictionary<string, ItemCount> Items = new Dictionary<string, ItemCount>();

        public void GetItemCount(string item, bool ok)
        {
            ItemCount.Add(Items, item, ok);
        }
    }
}
