/*
 * Describes one signal by its name, a byte category, a type number and free-text comment. The
 * display name and every flag are derived by searching the comment for marker strings. These
 * markers are loaded from string resources once, when the type is initialized. The constructors
 * chain so that every path sets the signal, category and comment; the four-argument forms also set
 * SignalType.
 */
namespace Acquisition
{
    using CommInterfaces;
    using System;
    
    public class SignalRecord
    {
        private string signal;
        private byte category;
        private int signalType;
        private string comment;

        /// <summary>
        /// The enum category is stored as its byte value, and TypedCategory casts it back.
        /// </summary>
        public SignalRecord(string signal, SignalCategory category, string comment) : this(signal, (byte) category, comment)
        {
        }

        public SignalRecord(string signal, SignalCategory category, int signalType, string comment) : this(signal, (byte) category, signalType, comment)
        {
        }

        /// <summary>
        /// Runs the three-argument constructor first and then sets SignalType; the other paths
        /// leave SignalType at 0.
        /// </summary>
        public SignalRecord(string signal, byte category, int signalType, string comment) : this(signal, category, comment)
        {
            this.SignalType = signalType;
        }

        public SignalRecord(string signal, byte category, string comment)
        {
            this.Signal = signal;
            this.Category = category;
            this.Comment = comment;
        }

        /// <summary>
        /// The public markers are writable static fields, so reassigning one changes the flag
        /// checks for every instance.
        /// </summary>
        protected static string NoneMarker = StringResources.GetText(2961);
        protected static string DefaultMarker = StringResources.GetText(2978);
        public static string ArmedMarker = StringResources.GetText(2995);
        public static string InvertedMarker = StringResources.GetText(3034);
        public static string LockedMarker = StringResources.GetText(3067);
        public static string TaggedMarker = StringResources.GetText(3096);
        public string Signal
        {
            get { return this.signal;   }
            set { this.signal = value;  }
        }

        public byte Category
        {
            // The getter is private, so outside code reads the category through TypedCategory.
            private get { return this.category;   }
            set { this.category = value;  }
        }

        public int SignalType
        {
            get { return this.signalType;   }
            set { this.signalType = value;  }
        }

        public string Comment
        {
            get { return this.comment;   }
            set { this.comment = value;  }
        }

        public string DisplayName
        {
            get
            { 
                // The else below pairs with the innermost if. A comment that contains the resource
                // text but equals NoneMarker or DefaultMarker yields only the signal name.
                if ( !string.IsNullOrEmpty(this.Comment) )
                    if ( this.Comment.Contains(StringResources.GetText(2950)) )
                        if ( this.Comment.Equals(NoneMarker) || this.Comment.Equals(DefaultMarker) )
                            return this.Signal;
                        else
                        {
                            // The array's length and the filled slot both come from config. Any
                            // unfilled slots hold '\0', which Split also treats as a separator.
                            char[] separators = new char[AppConfig.GetInt(1472)];
                            separators[AppConfig.GetInt(1476)] = (char) AppConfig.GetInt(1480);
                            string[] parts = this.Comment.Split(separators);

                            // When the selected part differs from the signal name, the result is
                            // another part, then resource text, the signal, and more resource
                            // text.
                            if ( !parts[AppConfig.GetInt(1484)].Equals(this.Signal) )
                                 return parts[AppConfig.GetInt(1488)] + StringResources.GetText(2953) + this.Signal + StringResources.GetText(2958);
                        }

                // Reached for a null or empty comment, a comment without the resource text, or a
                // selected part equal to the signal.
                return this.Signal;
            }
        }

        public bool IsTagged
        {
            get
            {
                // Comment must be non-null here, because unlike DisplayName these checks call
                // Contains on it directly.
                return this.Comment.Contains(TaggedMarker);
            }
        }

        public bool IsLocked
        {
            get
            {
                // Same substring test as IsTagged, using LockedMarker; the marker can appear
                // anywhere in the comment.
                return this.Comment.Contains(LockedMarker);
            }
        }

        public bool IsArmed
        {
            get
            {
                return this.Comment.Contains(ArmedMarker);
            }
        }

        public bool IsInverted
        {
            get
            {
                return this.Comment.Contains(InvertedMarker);
            }
        }

        public SignalCategory TypedCategory
        {
            get
            {
                return (SignalCategory) this.Category;
            }
        }
    }
}
