/*
 * Carries one remote HMI call: a CallKind tag plus a return value, a wait time, an exception and a
 * payload whose form depends on the tag. Custom serialization writes the common fields and then
 * only the payload that fits the tag. The deserializing constructor reads them back under the same
 * keys, inside the same switch. The ConfigItem query methods let callers read the return value,
 * the payload length or single payload bytes by command string.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using App.Utilities;

namespace NORVATIA.RemoteHMI
{
    [Serializable]
    public partial class csRemoteHMIMsg : ISerializable, ConfigItem
    {
        /// <summary>
        /// Describes the type of a remote hmi message
        /// </summary>
        public enum CallKind : int
        {
            Default     = 0,
            CommConfig  = 1,
            Basic       = 2,
            Pending     = 3,
            Accepted    = 4,
            Failed      = 5,
            Cancelled   = 6,
            HmiMessage  = 7,
            ControlText = 8,
            Closed      = 9,
        }

        /// <summary>
        /// This is set only by the constructors, and it decides which payload fields get
        /// serialized.
        /// </summary>
        CallKind m_CallType;

        public csRemoteHMIMsg()
        {
            m_CallType = CallKind.Default;
        }

        public csRemoteHMIMsg(CallKind call)
        {
            m_CallType = call;
        }

        public CallKind CallType
        {
            get { return m_CallType; }
        }

        /// <summary>
        /// Starts at -1, the same value GetInt returns when data is missing.
        /// </summary>
        int m_IntRet = -1;

        public int IntRetval
        {
            get { return m_IntRet; }
            set { m_IntRet = value; }
        }

        HmiMessage m_HmiMsg;

        public HmiMessage HmiMsg
        {
            get { return m_HmiMsg; }
            set { m_HmiMsg = value; }
        }

        int m_WaitTime;

        public int WaitTimeInMs
        {
            get { return m_WaitTime; }
            set { m_WaitTime = value; }
        }

        CommSettings m_CommSettings;

        public CommSettings CommSettings
        {
            get { return m_CommSettings; }
            set { m_CommSettings = value; }
        }

        Exception m_Exception;

        public Exception Except
        {
            get { return m_Exception; }
            set { m_Exception = value; }
        }

        string m_CtrlString;

        public string ControlString
        {
            get { return m_CtrlString; }
            set { m_CtrlString = value; }
        }

        #region ISerializable Members

        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand,
        Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The tag is stored as a 16-bit value and read back with GetInt16, so both sides must
            // keep that width.
            info.AddValue("CallType", (short)m_CallType);
            info.AddValue("IntRet", m_IntRet);
            info.AddValue("WaitTime", m_WaitTime);
            info.AddValue("Exception", m_Exception);

            // Only the payload that matches the call kind is written, and for HmiMessage m_HmiMsg
            // must be set. Other kinds carry nothing beyond the common fields.
            switch (m_CallType)
            {
                case CallKind.HmiMessage:
                    info.AddValue("Class", m_HmiMsg.Class);
                    info.AddValue("Function", m_HmiMsg.Function);
                    info.AddValue("HmiMsg", m_HmiMsg.HMIMessage);
                    break;
                case CallKind.CommConfig:
                    info.AddValue("CommSettings", m_CommSettings);
                    break;
                case CallKind.ControlText:
                    info.AddValue("CtrlString", m_CtrlString);
                    break;
            }
        }

        public csRemoteHMIMsg(SerializationInfo info, StreamingContext context)
        {
            // The keys and per-kind branches here must mirror GetObjectData, because reading a key
            // that was never written throws a SerializationException.
            m_CallType = (CallKind)info.GetInt16("CallType");
            m_IntRet = info.GetInt32("IntRet");
            m_WaitTime =  info.GetInt32("WaitTime");
            m_Exception = (Exception)info.GetValue("Exception", typeof(Exception));

            switch (m_CallType)
            {
                case CallKind.HmiMessage:
                    // A new HmiMessage is rebuilt from its three stored parts, not deserialized as
                    // one object.
                    m_HmiMsg = new HmiMessage();
                    m_HmiMsg.Class = info.GetByte("Class");
                    m_HmiMsg.Function = info.GetByte("Function");
                    m_HmiMsg.HMIMessage   = (byte[])info.GetValue("HmiMsg", typeof(byte[]));
                    break;
                case CallKind.CommConfig:
                    m_CommSettings = (CommSettings)info.GetValue(
                        "CommSettings", typeof(CommSettings));
                    break;
                case CallKind.ControlText:
                    m_CtrlString = info.GetString("CtrlString");
                    break;
            }
        }
        #endregion

        const string m_ICmd_Verify = "^VERIFY$";
        const string m_ICmd_GetIntRet = "^INTRET$";
        const string m_ICmd_GetByteFromMsg = @"HMIMSG\[([0-9]+)\]";

        public bool IsTrue(string cmd)
        {
            // No boolean commands exist, so every call logs a failure and returns false.
            Logger.Fail(String.Format("csUDPNetMsg.CheckCmd() UNKNOWN CMD '{0}'", cmd));
            return false;
        }

        public int GetInt(string cmd)
        {
            // The first two cases match only when cmd is exactly that text, anchor characters
            // included.
            switch (cmd)
            {
                case m_ICmd_GetIntRet:
                    return m_IntRet;
                case m_ICmd_Verify:
                    // Verify returns the payload length, or -1 when there is no message or no byte
                    // array.
                    if (m_HmiMsg != null)
                        if (m_HmiMsg.HMIMessage != null)
                            return m_HmiMsg.HMIMessage.Length;
                    return -1;
                default:
                    // Any other command is searched for a bracketed number. HMIMSG[3], for
                    // example, returns the byte at offset 3 as a value from 0 to 255, or -1 when
                    // the message is missing or has 3 bytes or fewer.
                    Regex regex = new Regex(m_ICmd_GetByteFromMsg);
                    Match match = regex.Match(cmd);
                    if (match.Groups.Count == 2)
                    {
                        string strIndex = match.Groups[1].Value;
                        int index = Int32.Parse(strIndex);
                        if (m_HmiMsg != null)
                            if (m_HmiMsg.HMIMessage != null)
                                if (m_HmiMsg.HMIMessage.Length > index)
                                    return m_HmiMsg.HMIMessage[index];
                        return -1;
                    }
                    Logger.Fail(String.Format("csUDPNetMsg.GetVal() UNKNOWN CMD '{0}'", cmd));
                    return -1;
            }
        }

        public string GetString(string cmd)
        {
            // No string commands are recognised: every call logs a failure and returns null.
            Logger.Fail(String.Format("csRemoteHMIMsg.GetString() UNKNOWN CMD '{0}'", cmd));
            return null;
        }
    }
}
