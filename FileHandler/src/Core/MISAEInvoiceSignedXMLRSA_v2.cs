/*
 * Provides small helpers: RowFieldReader exposes text properties read from a DataRow, where each
 * property looks up a column whose name comes from Messages.Get. ViewOptions and LabelOptions are
 * plain option holders whose numbers and flags start from Constants.Get values. ColumnFormatter
 * finds the largest integer embedded in the pieces of a transformed string and rebuilds the string
 * around that value plus an increment. PathCombiner joins a base path with a second path by
 * splitting both into segments and dropping base segments for each matching leading segment of the
 * second.
 */
using System;
using System.Data;

namespace Core
{
    public class RowFieldReader
    {
        private DataRow dr;

        public RowFieldReader(DataRow dr_)
        {
            dr = dr_;
        }

        /// <summary>
        /// A column missing from the row's table gives an empty string rather than an exception. A
        /// DBNull cell also converts to an empty string through Convert.ToString.
        /// </summary>
        private string getValueField(string columnName)
        {
            if (dr.Table.Columns.Contains(columnName))
            {
                return Convert.ToString(dr[columnName]);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Each property resolves its column name and reads the row on every get, with no caching,
        /// so later edits to the row are seen.
        /// </summary>
        public string PrimaryText
        {
            get { return getValueField(Messages.Get(2323)); }
        }

        public string SecondaryText
        {
            get { return getValueField(Messages.Get(2010)); }
        }

        public string LinkText
        {
            get { return getValueField(Messages.Get(2340)); }
        }

        public string TitleText
        {
            get { return getValueField(Messages.Get(2353)); }
        }

        public string SummaryText
        {
            get { return getValueField(Messages.Get(2360)); }
        }

        public string FooterText
        {
            get { return getValueField(Messages.Get(1976)); }
        }

        public string NoteText
        {
            get { return getValueField(Messages.Get(2375)); }
        }
    }

    public class ViewOptions
    {
        public int Limit;
        public string Name;
        public string Description;
        public string Location;
        public string Owner;
        public bool IsEnabled;
        public bool IsVisible;
        public int Order;
        public string Tag;
        public string Comment;
        public bool IsLocked;
        private PackageConfiguration oParent;
        /// <summary>
        /// String fields start as empty strings, not null. Each bool flag is true when its constant
        /// is nonzero.
        /// </summary>
        public ViewOptions(PackageConfiguration oParent_)
        {
            this.Parent = oParent_;
            Limit = Constants.Get(420);
            Name = string.Empty;
            Description = string.Empty;
            Location = string.Empty;
            Owner = string.Empty;
            IsEnabled = Constants.Get(424) != 0;
            IsVisible = Constants.Get(428) != 0;
            Order = Constants.Get(432);
            Tag = string.Empty;
            Comment = string.Empty;
            IsLocked = Constants.Get(436) != 0;
        }
        /// <summary>
        /// The constructor assigns the parent through this property, not the field.
        /// </summary>
        public PackageConfiguration Parent { get => oParent; set => oParent = value; }
    }

    public class LabelOptions
    {
        public string Caption;
        public bool IsVisible;
        public string Notes;
        public LabelOptions()
        {
            this.Caption = string.Empty;
            this.IsVisible = Constants.Get(440) != 0;
            this.Notes = string.Empty;
        }
    }

    public static class ColumnFormatter
    {
        public static string FormatColumns(string s)
        {
            // The pieces are split from the transformed string Str, but the markers used to clean
            // each piece are derived from the original s.
            string Str = SealedHolder32.Invoke(s);
            int dlong = Constants.Get(444);

            string aStr;
            int aChar;
            string aHextring;
            string[] subArr = CoralHolder.Invoke(Str);
            for (int i = Constants.Get(448); i < subArr.Length; i += Constants.Get(456))
            {
                aStr = subArr[i];
                aChar = Constants.Get(452);
                // Removes from each piece the part of s left after taking out Mantle.Invoke(s),
                // then removes Mantle.Invoke(s) itself, so only the embedded number should remain.
                aHextring = aStr.Replace(s.Replace(Mantle.Invoke(s), ""), "");
                aHextring = aHextring.Replace(Mantle.Invoke(s), "");
                // Pieces that fail to parse are skipped. Because dlong starts at
                // Constants.Get(444), the result is never below that starting value plus the
                // increment.
                if (int.TryParse(aHextring, out aChar))
                {
                    dlong = aChar > dlong ? aChar : dlong;
                }
            }
            dlong += Constants.Get(460);
            // The replacement is SealedHolder87(s), the new number and Mantle(s) concatenated,
            // then applied to Str by SharedHolder64.
            return SharedHolder64.Invoke(Str, string.Concat(SealedHolder87.Invoke(s), dlong, Mantle.Invoke(s)));
        }
    }

    internal static class PathCombiner
    {
        public static string CombinePath(string s, string s2)
        {
            // An empty base yields the second path unchanged, and the checks below can return the
            // base unchanged.
            if (s == string.Empty)
                return s2;
            if (SealedHolder63.Invoke(s, Messages.Get(2392)) || s.LastIndexOf((char)Constants.Get(464)) == s.Length - Constants.Get(468) || s.LastIndexOf((char)Constants.Get(472)) == s.Length - Constants.Get(476))
            {
                return s;
            }
            string[] MyaryA, MyaryB;
            int pCount, pStart;
            string s3, result;
            int j, k;
            char[] separator = new char[Constants.Get(480)];
            separator[Constants.Get(484)] = (char)Constants.Get(488);
            MyaryA = s.Split(separator);
            char[] chArray2 = new char[Constants.Get(492)];
            chArray2[Constants.Get(496)] = (char)Constants.Get(500);
            MyaryB = s2.Split(chArray2);
            pCount = MyaryA.Length - Constants.Get(504);
            pStart = Constants.Get(508);
            // Counts leading segments of s2 equal to Messages.Get(2395). Each one shortens how
            // many base segments are kept and moves the start past it in s2. Counting stops at the
            // first other segment.
            for (int i = Constants.Get(512); i < MyaryB.Length; i += Constants.Get(524))
            {
                s3 = MyaryB[i];
                if (s3 != Messages.Get(2395))
                {
                    break;
                }
                pCount -= Constants.Get(516);
                pStart += Constants.Get(520);
            }
            // When the matched segments reach past the limit of s2, an exception is thrown whose
            // message includes both s2 and s.
            if (pStart > MyaryB.Length - Constants.Get(528))
            {
                string[] strArray2 = new string[Constants.Get(532)];
                strArray2[Constants.Get(536)] = Messages.Get(2400);
                strArray2[Constants.Get(540)] = s2;
                strArray2[Constants.Get(544)] = Messages.Get(2447);
                strArray2[Constants.Get(548)] = s;
                strArray2[Constants.Get(552)] = Messages.Get(2392);
                throw new Exception(string.Concat(strArray2));
            }
            result = string.Empty;
            // Base segments up to pCount, then the remaining s2 segments, are each appended with a
            // separator character.
            for (j = Constants.Get(556); j <= pCount; j += Constants.Get(564))
            {
                result = string.Concat(result, MyaryA[j], (char)Constants.Get(560));
            }
            for (k = pStart; k <= MyaryB.Length - Constants.Get(576); k += Constants.Get(572))
            {
                result = string.Concat(result, MyaryB[k], (char)Constants.Get(568));
            }
            // Cuts the result at its last separator character, then applies a text replacement to
            // the joined path.
            return result.Substring(0, result.LastIndexOf((char)Constants.Get(580))).Replace(Messages.Get(2456), Messages.Get(2461));
        }
    }
}
