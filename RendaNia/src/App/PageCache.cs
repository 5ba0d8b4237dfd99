/*
 * Keeps a process-wide list of name/value text entries and formats error messages. The static
 * constructor reads two flags from ConstantTable. It then fills the list by passing each row of
 * PageStringIds, a name id and a value id, through StringTable.Get into StorePage. StorePage and
 * UpdatePage add or change entries by name, and GetPage looks one up and formats it according to
 * IncludeKeys. Both DescribeError overloads either return the error text or hand it to
 * EventDispatcher, depending on TraceEnabled.
 */
using System;
using System.Collections.Generic;

namespace App
{
    /// <summary>
    /// 全局类，可以放置所有的全局的变量与函数
    /// </summary>
    public static class PageCache
    {
        /// <summary>
        /// 字典列表
        /// </summary>
        private static List<LocalizedText> myDictList;

        /// <summary>
        /// 是否使用界面显示的标识
        /// </summary>
        public static bool TraceEnabled;

        /// <summary>
        /// debug日志打印标识
        /// </summary>
        public static bool IncludeKeys;

        /// <summary>
        /// 字典名称与字典值的字符串编号
        /// </summary>
        private static readonly int[,] PageStringIds =
        {
            { 15947, 15956 }, { 15985, 15994 }, { 16065, 16074 }, { 16103, 16112 },
            { 16157, 16166 }, { 16211, 16222 }, { 16265, 16276 }, { 16363, 16374 },
            { 16495, 16506 }, { 16549, 16560 }, { 16615, 16626 }, { 16699, 16710 },
            { 16777, 16788 }, { 16843, 16854 }, { 16911, 16922 }, { 16977, 16988 },
            { 17049, 17060 }, { 17109, 17122 }, { 17163, 17176 }, { 17243, 17256 },
            { 17343, 17356 }, { 17506, 17519 }, { 17661, 17674 }, { 17773, 17786 },
            { 17960, 17973 }, { 18157, 17122 }, { 18170, 18183 }, { 18242, 18255 },
            { 18421, 18434 }, { 18483, 18496 }, { 18507, 18520 }, { 18535, 18548 },
            { 18557, 18570 }, { 18621, 18634 }, { 18683, 18696 }, { 18765, 18778 },
            { 18851, 18868 }, { 18925, 18942 }, { 18969, 18986 }, { 19065, 19074 },
            { 19131, 19140 }, { 19227, 19236 }, { 19265, 19272 }, { 19351, 19360 },
            { 19393, 19402 }, { 19449, 19458 }, { 19515, 19524 }, { 19585, 19594 },
            { 19766, 19775 }, { 19846, 19855 }, { 19930, 19939 }, { 19964, 16074 },
            { 19973, 19984 }, { 20126, 20137 }, { 20208, 20215 }, { 20300, 20307 },
            { 20388, 20395 }, { 20466, 20473 }, { 20536, 20543 }, { 20588, 20595 },
            { 20652, 20659 }, { 20724, 20731 }, { 20804, 20811 }, { 20870, 20877 },
            { 20930, 20941 }, { 20990, 21001 }, { 21060, 21071 }, { 21130, 21141 },
            { 21202, 21213 }, { 21274, 21285 }, { 21330, 21341 }, { 21386, 21397 },
            { 21460, 21471 }, { 21568, 21579 }, { 21652, 21663 }, { 21722, 21735 },
            { 21794, 21807 }, { 21866, 21879 }, { 21936, 21949 }, { 22072, 22085 },
            { 22124, 22137 }, { 22180, 22193 }, { 22270, 22283 }, { 22358, 22371 },
            { 22442, 22455 }, { 22494, 22507 }, { 22548, 22561 }, { 22638, 22651 },
            { 22720, 22733 }, { 22806, 22819 }, { 22918, 22931 }, { 23024, 23037 },
            { 23106, 23119 }, { 23158, 23171 }, { 23212, 23225 }, { 23308, 23321 },
            { 23404, 23417 }, { 23480, 23493 }, { 23582, 23595 }, { 23668, 23681 },
            { 23772, 23785 }, { 23802, 23817 }, { 23834, 23845 }, { 23896, 23907 },
            { 331, 24012 }, { 344, 24075 }, { 357, 24140 }, { 370, 24207 },
            { 383, 24268 }, { 15842, 24329 }, { 396, 24436 }, { 24501, 24514 },
            { 24579, 24592 }, { 2859, 24655 }, { 24698, 24707 }, { 24750, 24761 },
            { 24842, 24853 }, { 24868, 24879 }, { 24920, 24931 }, { 24990, 23845 },
            { 25001, 25012 }, { 25063, 25074 }, { 25147, 25158 }, { 25249, 25258 },
            { 25351, 25360 }, { 25453, 25462 }, { 25509, 25518 }, { 25656, 25663 },
            { 25728, 25739 }, { 25798, 25809 }, { 25846, 25871 }, { 25926, 25951 },
            { 26058, 26083 }, { 26160, 26185 }, { 26270, 26295 }, { 26384, 26409 },
            { 26486, 26511 }, { 26602, 26627 }, { 26694, 26719 }, { 26812, 26839 },
            { 26874, 26901 }, { 27016, 27043 }, { 27134, 27161 }, { 27258, 27291 },
            { 27360, 27389 }, { 27472, 27501 }, { 27604, 27633 }, { 27702, 27731 },
            { 27788, 27817 }, { 27864, 27893 }, { 27954, 27977 }, { 28028, 28051 },
            { 28098, 28117 }, { 28180, 28195 }, { 28345, 28360 }, { 28441, 28466 },
            { 28608, 28625 }, { 28696, 28713 }, { 28784, 28803 }, { 28882, 28901 },
            { 28958, 28977 }, { 29068, 29087 }, { 29196, 29215 }, { 29320, 29351 },
            { 29390, 29421 }, { 29673, 29704 }, { 29791, 29822 }, { 29915, 21141 },
            { 29946, 29977 }, { 30016, 23417 }, { 30047, 30078 }
        };

        /// <summary>
        /// 全局初始化
        /// </summary>
        static PageCache()
        {
            PageCache.myDictList = new List<LocalizedText>();
            // Both flags are set before InitializePages runs, so they already hold their
            // configured values once entries exist; any nonzero constant turns a flag on.
            PageCache.TraceEnabled = ConstantTable.Get(1580) != 0;
            PageCache.IncludeKeys = ConstantTable.Get(1584) != 0;
            PageCache.InitializePages();
        }

        /// <summary>
        /// 初始化字典列表
        /// </summary>
        public static void InitializePages()
        {
            // A fresh list drops every entry added earlier through StorePage or UpdatePage, so
            // calling this again resets the cache to the table contents.
            PageCache.myDictList = new List<LocalizedText>();
            // GetLength(0) counts the rows; each row pairs an id resolved to the entry name with
            // an id resolved to its value.
            for (int i = 0; i < PageCache.PageStringIds.GetLength(0); i++)
            {
                // Going through StorePage means a later row whose name matches an earlier one
                // overwrites it instead of adding a second entry.
                PageCache.StorePage(StringTable.Get(PageCache.PageStringIds[i, 0]), StringTable.Get(PageCache.PageStringIds[i, 1]));
            }
        }

        /// <summary>
        /// 初始化字典值
        /// </summary>
        public static void StorePage(string dictName, string dictValue)
        {
            // The lock on the list object serialises this method with UpdatePage, GetPage and
            // other StorePage calls.
            lock (PageCache.myDictList)
            {
                LocalizedText dictObject = new LocalizedText(dictName, dictValue);
                for (int i = 0; i < PageCache.myDictList.Count; i++)
                {
                    // Names are compared with string inequality, which is ordinal and
                    // case-sensitive, so "Title" and "title" are separate entries.
                    if (PageCache.myDictList[i].dictName != dictName)
                    {
                        continue;
                    }
                    // The first matching entry is replaced in place, keeping its position, by a
                    // new object built from both arguments.
                    PageCache.myDictList[i] = dictObject;
                    return;
                }
                // With no match the entry goes at the end, so lookup order follows insertion
                // order.
                PageCache.myDictList.Add(dictObject);
            }
        }

        /// <summary>
        /// 替换字典值
        /// </summary>
        public static void UpdatePage(string dictName, string dictValue)
        {
            lock (PageCache.myDictList)
            {
                for (int i = 0; i < PageCache.myDictList.Count; i++)
                {
                    if (PageCache.myDictList[i].dictName != dictName)
                    {
                        continue;
                    }
                    // Only dictValue changes; the existing object and its dictOrgValue are kept,
                    // so GetPage can show the new value beside the stored original.
                    PageCache.myDictList[i].dictValue = dictValue;
                    return;
                }
                // Like StorePage, a name not yet present is still added, built through the same
                // constructor.
                LocalizedText dictObject = new LocalizedText(dictName, dictValue);
                PageCache.myDictList.Add(dictObject);
            }
        }

        /// <summary>
        /// 显示异常信息
        /// </summary>
        public static string DescribeError(Exception ex)
        {
            // When TraceEnabled is on, the message and stack trace are returned for the caller to
            // show. Otherwise they go to EventDispatcher as an Error event, and the caller gets an
            // empty string.
            if (PageCache.TraceEnabled)
            {
                return StringTable.Get(30342) + ex.Message + StringTable.Get(30367) + ex.StackTrace;
            }
            EventDispatcher.Show(new LogEvent(StringTable.Get(30342) + ex.Message + StringTable.Get(30367) + ex.StackTrace, LogEvent.EventType.Error));
            return "";
        }

        /// <summary>
        /// 显示异常信息
        /// </summary>
        public static string DescribeError(string ex)
        {
            // Same split as the Exception overload, but only the prefix and the given text are
            // used, with no stack trace.
            if (PageCache.TraceEnabled)
            {
                return StringTable.Get(30342) + ex;
            }
            EventDispatcher.Show(new LogEvent(StringTable.Get(30342) + ex, LogEvent.EventType.Error));
            return "";
        }

        /// <summary>
        /// 根据字典名称获取字典值
        /// </summary>
        public static string GetPage(string dictName)
        {
            lock (PageCache.myDictList)
            {
                try
                {
                    using (List<LocalizedText>.Enumerator enumerator = PageCache.myDictList.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            LocalizedText current = enumerator.Current;
                            // The first entry whose name equals dictName wins, and a null dictName
                            // only matches an entry whose name is null.
                            if (current.dictName == dictName)
                            {
                                // IncludeKeys puts the name and a separator in front of the value
                                // and skips the original-value comparison below.
                                if (PageCache.IncludeKeys)
                                {
                                    return current.dictName + StringTable.Get(4048) + current.dictValue;
                                }
                                // When the current value still equals the original, it is returned
                                // alone.
                                if (current.dictValue == current.dictOrgValue)
                                {
                                    return current.dictValue;
                                }
                                // Otherwise both are returned on separate lines, current value
                                // first: current B and original A give B, a newline, then A.
                                return current.dictValue + Environment.NewLine + current.dictOrgValue;
                            }
                        }
                    }
                    // An unknown name does not throw; it returns a fixed prefix followed by the
                    // name, and string concatenation keeps this result non-null.
                    return StringTable.Get(30392) + dictName;
                }
                catch (Exception ex)
                {
                    // Any exception during the scan is turned into a message with the name and the
                    // exception text instead of being passed to the caller.
                    return StringTable.Get(30449) + dictName + StringTable.Get(30514) + ex.Message;
                }
            }
        }
    }
}
