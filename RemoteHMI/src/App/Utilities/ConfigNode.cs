/*
 * Holds configuration as a tree addressed by dot-separated paths such as "a.b.c".
 * SplitFirstSegment peels one segment off a path, and SetChild, GetChild, GetString and ResolveInt
 * each use that segment at the current node and pass the remainder to the matching child, so each
 * level handles one segment. A leaf value is an int, a string, or both, and when read as an int
 * the string wins. A missing child met by GetChild, or a non-node in the middle of a SetChild
 * path, ends in Logger.Fail, which throws.
 */
using System.Collections.Generic;
using System;

namespace App.Utilities
{
    internal class ConfigNode : ConfigItem
    {
        /// <summary>
        /// Read only while StringValue is null; ResolveInt uses the parsed StringValue whenever it
        /// is set.
        /// </summary>
        internal int IntValue;
        internal string StringValue;
        /// <summary>
        /// Keyed by a single path segment; SetChild replaces an existing entry with the same name.
        /// </summary>
        internal Dictionary<string, ConfigItem> children = new Dictionary<string, ConfigItem>();

        public ConfigNode()
        {
        }

        public ConfigNode(int value)
        {
            IntValue = value;
        }

        public ConfigNode(string value)
        {
            StringValue = value;
        }

        /// <summary>
        /// Example: "net.port.tcp" gives name "net" and path "port.tcp"; "net" gives name "net" and
        /// path "".
        /// </summary>
        public static void SplitFirstSegment(string fullPath, out string name, out string path)
        {
            int dotIndex = fullPath.IndexOf('.');
            
            // An index of -1 (no dot) or 0 (leading dot) keeps the whole string as the name, so
            // ".x" becomes one segment ".x" with an empty remainder.
            if (dotIndex < 1)
            {
                name = fullPath;
                path = "";
                return;
            }

            name = fullPath.Substring(0, dotIndex);
            path = fullPath.Substring(dotIndex + 1);
        }

        public void SetChild(string name, ConfigItem item)
        {
            string rest;
            SplitFirstSegment(name, out name, out rest);

            // Last segment: the item is stored here, overwriting any child already under that
            // name.
            if (rest == "")
            {
                children[name] = item;                
                return;
            }

            // Intermediate nodes must already exist; the dictionary indexer throws
            // KeyNotFoundException for an unknown name and creates nothing.
            ConfigItem child = children[name];

            // Compares the exact runtime type, so a subclass of ConfigNode is rejected as well;
            // Fail throws, so the cast below only runs on a ConfigNode.
            if (child.GetType() != typeof(ConfigNode))
            {
                Logger.Fail(string.Format(StringTable.GetString(2167)));
            }

            ((ConfigNode)child).SetChild(rest, item);
        }

        public ConfigItem GetChild(string path)
        {
            string name;
            SplitFirstSegment(path, out name, out path);

            // Fail throws, so the lookups below never see an absent key.
            if (!children.ContainsKey(name))
            {
                Logger.Fail(new Exception(string.Format(StringTable.GetString(3224), name, path)));
            }

            if (path == "")
            {
                return children[name];
            } else {
                // More segments remain, so the rest of the path goes to the child's own GetChild.
                return children[name].GetChild(path);
            }
        }

        public bool IsTrue(string path)
        {
            // Any nonzero value counts as true, including a negative one or a parsed string such
            // as "-1".
            return ResolveInt(path) != 0;
        }

        public int GetInt(string path)
        {
            return ResolveInt(path);
        }

        /// <summary>
        /// An empty path returns this node's own text; otherwise the named child resolves the rest.
        /// </summary>
        public string GetString(string path)
        {
            if (path == "")
            {
                return StringValue;
            }

            string name;
            SplitFirstSegment(path, out name, out path);
            // Name is a single segment here, so GetChild stops at the direct child, and that child
            // resolves the remaining path.
            return GetChild(name).GetString(path);
        }

        private int ResolveInt(string path)
        {
            int result = 0;

            if (path == "")
            {
                result = IntValue;
                
                if (StringValue != null)
                {
                    // int.Parse throws on text that is not a whole number, such as "abc" or "1.5";
                    // "42" yields 42 whatever IntValue holds.
                    result = int.Parse(StringValue);
                }
            }
            else
            {
                string name;
                SplitFirstSegment(path, out name, out path);

                // Example: "a.b" looks up child "a" here and asks it for GetInt("b").
                ConfigItem child = GetChild(name);
                result = child.GetInt(path);
            }

            return result;
        }        
    }
}
