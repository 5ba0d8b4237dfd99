using System;
using System.Linq;
using VFC.EMI;

namespace Acquisition
{
    public class SignalTag : SignalRecord
    {
        public SignalTag(SignalRecord s) : base(s.Signal, s.TypedCategory, s.SignalType, s.Comment)
        {
        }

        public SignalTag(string sig, byte cf, string ct) : base(sig, cf, ct)
        {
        }

        public SignalTag(string sig, SignalCategory cf, string ct) : base(sig, cf, ct)
        {
        }

        public SignalTag(string sig, byte cf, int s, string comm) : base(sig, cf, s, comm)
        {
        }

        public SignalTag(string sig, SignalCategory cf, int s, string comm) : base(sig, cf, s, comm)
        {
        }

        public bool IsInverted2
        {
            get { return MyConcatenateUsingChar(SignalRecord.NoneMarker); }
            set { MyConcatenateUsingChar(SignalRecord.NoneMarker, value); }
        }

        public bool IsForced
        {
            get { return MyConcatenateUsingChar(SignalRecord.DefaultMarker); }
            set { MyConcatenateUsingChar(SignalRecord.DefaultMarker, value); }
        }

        /// <summary>
        /// Sets or clears marker s as the last separator-delimited segment of Comment, rebuilding
        /// the text from its segments.
        /// </summary>
        private void MyConcatenateUsingChar(string s, bool value)
        {
            if (string.IsNullOrEmpty(Comment))
            {
                if (value)
                    Comment = s;
                return;
            }
            if (Comment.Contains(Constants.MetaDataSeparator))
            {
                string[] commentSplit = Comment.Split(new char[] { Constants.MetaDataSeperatorChar });
                if (value)
                {
                    // Setting overwrites the final segment, so segments A and B become A and the
                    // marker.
                    commentSplit[commentSplit.Length - 1] = s;
                    Comment = string.Empty;
                    for (int i = 0; i < commentSplit.Length; i++)
                    {
                        Comment += commentSplit[i] + Constants.MetaDataSeparator;
                    }
                    // Drops the separator the loop added after the final segment.
                    Comment = Comment.Remove(Comment.Length - 1);
                }
                else
                {
                    // Clearing acts only when the marker is the final segment; otherwise Comment
                    // stays as it is.
                    if (commentSplit[commentSplit.Length - 1] != s) return;
                    Comment = string.Empty;
                    for (int i = 0; i < commentSplit.Length - 1; i++)
                    {
                        Comment += commentSplit[i] + Constants.MetaDataSeparator;
                    }
                    if (Comment.Length >= 1)
                        Comment = Comment.Remove(Comment.Length - 1);
                }
            }
            else
            {
                // With no separator, clearing leaves Comment unchanged, and setting appends the
                // separator and then the marker.
                if (value)
                    Comment += Constants.MetaDataSeparator + s;
            }
        }

        private bool MyConcatenateUsingChar(string s)
        {
            // Reports the flag when the marker appears anywhere in Comment, not only in its final
            // segment.
            return !string.IsNullOrEmpty(Comment) && Comment.Contains(s);
        }
    }
}
