/*
 * Request and Condition carry the parts of one protocol command, each addressed by a key that is
 * either a single ushort string index or, for a multi-level property, a list of such indexes. The
 * IsMulti flag picks which form is valid, and the accessors for the other form throw. KeyText and
 * ValueText turn indexes back into names through DPCDll.dpcGetStringFromIndex. A Request owns a
 * list of Condition objects and an optional ProtocolNode record and stream. The caller must set
 * IsMulti to match whichever of Cas or Keys it fills.
 */
using System;
using System.Collections.Generic;
using System.IO;
namespace Protocol
{
    public class Request
    {
        /// <summary>
        /// The members are declared without explicit values, so they are numbered from zero in this
        /// order. Reordering them changes each member's numeric value.
        /// </summary>
        public enum CommandType
        {
            NoCommand,
            Append,
            Get,
            Set,
            Sign,
            Erase,
            None,
            Uuid,
            Truncate,
            Rebuild,
            SetPropertyBits,
            ClearPropertyBits,
            Dump,
        };

        CommandType mCmdType;   //命令类型
        ushort mkey;            //key值，字符串需要存在字符串索引中
        ushort[] mkeylist;      //多级属性的key列表
        /// <summary>
        /// Defaults to false, so a new Request uses the single-key form until IsMulti is set.
        /// </summary>
        bool mIsObj;            //mkeylist是否有效
        ProtocolNode mValue;    //值
        List<Condition> mCondition;
        System.IO.Stream mStream; //文档流

        string mNameSpace = string.Empty;
        string mExpression = string.Empty;

        public Request()
        {
            // Starts empty rather than null, so callers can add conditions straight away. The
            // Conditions setter can still replace the list with null.
            mCondition = new List<Condition>();
        }  

        public System.IO.Stream FileStream
        {
            set { mStream = value; }
            get { return mStream; }
        }
        public CommandType CommandKind
        {
            set {mCmdType = value;}
            get { return mCmdType; }
        }
        //key值，仅用于一级属性
        public ushort Cas
        {
            // Throws in multi-level mode. For a Get command that has a record, the record's
            // Address must equal the key: with key 7 and Address 9 it throws, and with 7 and 7 it
            // returns 7.
            get {
                if (mIsObj == true)
                    throw new Exception("此方法只能用于key是一级属性");
                if(mValue != null)
                {
                    if(mCmdType == CommandType.Get )
                    {
                        if(mValue.Address != mkey)
                         throw new Exception(String.Format("结构错误,外层GET的key值：{0} 与内层类型的key值:{1}不同",mkey,mValue.Address));

                    }
                }
                return mkey;
            }
            set { mkey = value;}
        }
        //如果该命令是多级属性此属性才有效
        public ushort[] Keys
        {
            // Mirrors Cas for the multi-level form. For a Get command with a record, only the last
            // key in the list is compared with the record's Address, so an empty list fails on
            // indexing.
            get {
                if (mIsObj != true)
                    throw new Exception("此方法只能用于key是对象属性");
                if(mValue != null)
                {
                    if(mCmdType == CommandType.Get )
                    {
                        if(mValue.Address != mkeylist[mkeylist.Length-1])
                            throw new Exception(String.Format("结构错误,外层GET的key值：{0} 与内层类型的key值:{1}不同",mkeylist[mkeylist.Length-1],mValue.Address));
                    }
                }
                return mkeylist;
            }
            set { mkeylist = value; }
        }

        public string KeyText
        {
           // In multi-level mode each name is appended after a dot, so the result starts with a
           // dot. For keys naming "a" and "b" it is ".a.b", and an empty list gives an empty
           // string.
           get 
           {
               string strKey = string.Empty;
               if (mIsObj == true)
               {
                   foreach( ushort k in mkeylist)
                   {
                       // A foreach variable can't be passed by ref, so it is copied first.
                       ushort key = k;
                       strKey = String.Format("{0}{1}{2}", strKey,'.',DPCDll.dpcGetStringFromIndex(ref key));
                   }
               }
               else
               {
                   // Unlike the loop, this passes the field itself by reference.
                   strKey = DPCDll.dpcGetStringFromIndex(ref mkey);
                   
               }
               return strKey ;
           }
        }

        public bool IsMulti
        {
            set { mIsObj = value; }
            get { return mIsObj; }
        }

        public ProtocolNode Record
        {
            set { mValue = value; }
            get { return mValue; }
        }
        public List<Condition> Conditions
        {
           set { mCondition = value;}
           get{ return mCondition;}   
        }
        //公共属性-名字空间
        public string Domain
        {
            get { return mNameSpace; }
            set { mNameSpace = value;}
        }
        //公共属性-表达式
        public string Owner
        {
            get { return mExpression; }
            set { mExpression = value; }
        }
    }

    /// <summary>
    /// The key form is fixed by which constructor runs, since IsMulti has no setter here.
    /// </summary>
    public class Condition
    {
        public enum ConditionType
        {
            /// <summary>
            /// Zero is the default, so a field of this type that is never assigned reads as
            /// NoCondition.
            /// </summary>
            NoCondition = 0,

            Exists,
            Equals,
            Match,

            NotExist,
            NotEqual,
            NotMatch,
        }

        public enum Placement
        {
            /// <summary>
            /// Values are explicit, so numeric casts stay stable. A new Condition has Where =
            /// Local, because mWhere is never assigned until set.
            /// </summary>
            Local = 0,
            Global = 1,
            Shared = 2,
            Private = 3,
        }

        Condition.ConditionType mCondType;
        ushort mkey;
        ushort[] mkeylist;
        bool mIsObj;
        Condition.Placement mWhere;
        string mText;
        ProtocolNode mRecord;

        public Condition(ConditionType eType, ushort key)
        {
            mIsObj = false;
            mCondType = eType;
            mkey = key;
        }

        public Condition(ConditionType eType, ushort[] keylist)
        {
            mIsObj = true;
            mCondType = eType;
            mkeylist = keylist;
        }

        public Condition.ConditionType Kind
        {
            get { return mCondType; }
        }

        public ushort Value
        {
            // Valid only for a condition built with a single key, and throws otherwise.
            get
            {
                if (mIsObj == true)
                    throw new Exception("此方法只能用于key是一级属性");
                return mkey;
            }
        }

        public ushort[] Values
        {
            get
            {
                // Valid only for a condition built with a key list, and throws otherwise.
                if (mIsObj == false)
                    throw new Exception("此方法只能用于key是对象属性");
                return mkeylist;
            }
        }

        public string ValueText
        {
            get
            {
                // Builds the same dotted text as Request.KeyText, including the leading dot for
                // key lists.
                string strKey = string.Empty;
                if (mIsObj == true)
                {
                    foreach (ushort k in mkeylist)
                    {
                        ushort key = k;
                        strKey = String.Format("{0}{1}{2}", strKey, '.', DPCDll.dpcGetStringFromIndex(ref key));
                    }
                }
                else
                {
                    strKey = DPCDll.dpcGetStringFromIndex(ref mkey);

                }
                return strKey;
            }
        }

        public bool IsMulti
        {
            get { return mIsObj; }
        }

        public ProtocolNode Record
        {
            get { return mRecord; }
            set { mRecord = value; }
        }

        public string Text
        {
            get { return mText; }
            set { mText = value; }
        }

        public Condition.Placement Where
        {
            get { return mWhere; }
            set { mWhere = value; }
        }
    }
}
