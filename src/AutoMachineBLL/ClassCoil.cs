/*
 * Counts OK and NG results per item name. ClassCoil first groups them by coil number, then by item
 * name, and creates each dictionary entry on first use.
 */
using System.Collections.Generic;

namespace AutoMachineBLL
{
    /// <summary>
    /// 项目的OK/NG数
    /// </summary>
    public class ItemCount
    {
        public int OK;
        public int NG;

        /// <summary>项目 item 计一次 OK 或 NG（没有时新建）</summary>
        public static void Add(Dictionary<string, ItemCount> items, string item, bool ok)
        {
            // A missing item gets a zero counter first, so calls with ok true, true, false leave
            // OK 2 and NG 1.
            if (!items.TryGetValue(item, out var count))
                items[item] = count = new ItemCount();
            if (ok) count.OK++; else count.NG++;
        }
    }

    /// <summary>
    /// 按绕线机号（线圈号）统计各项目OK/NG数
    /// </summary>
    public class ClassCoil
    {
        public static ClassCoil Instance { get; } = new ClassCoil();
        private ClassCoil() { }

        /// <summary>线圈号 -> 项目名 -> 计数</summary>
        public Dictionary<int, Dictionary<string, ItemCount>> Coils = new Dictionary<int, Dictionary<string, ItemCount>>();

        public void GetItemCount(string item, bool ok, int coil)
        {
            // The same create-on-miss step one level up: coil 7 seen for the first time gets an
            // empty item map before ItemCount.Add fills it.
            if (!Coils.TryGetValue(coil, out var items))
                Coils[coil] = items = new Dictionary<string, ItemCount>();
            ItemCount.Add(items, item, ok);
        }
    }
}
