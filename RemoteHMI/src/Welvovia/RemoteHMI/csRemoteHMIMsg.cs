/*
 * Carries one remote HMI call, either a request or its answer, across a process boundary using
 * .NET custom serialization. The call type fixed at construction decides which payload is written
 * and read back. TRANSFER carries the HMI message's type, object byte and message bytes, OPEN
 * carries the comm settings, and CONTROL carries the control string. Every call type also carries
 * the return value, the wait time and the exception. Through IVIO, callers read the return value
 * and the received message's length or single bytes by property name.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using VFC.CommInterfaces;
using HMI;
using Welvovia.UserMessages;
namespace Welvovia.RemoteHMI
{
    [Serializable]
	public class csRemoteHMIMsg : ISerializable, IVIO
	{
        public enum E_REMOTE_HMI_CALL_TYPE
        {
            NONE = 0, OPEN = 1, OPEN_ANSWER = 2, CLOSE = 3,
            CLOSE_ANSWER = 4, GET_MODE = 5, GET_MODE_ANSWER = 6, TRANSFER = 7,
            CONTROL = 8, CONTROL_ANSWER = 9
        };

        private E_REMOTE_HMI_CALL_TYPE m_CallType;
        /// <summary>
        /// Starts at -1 and is serialized for every call type, so an answer that never sets it
        /// arrives as -1.
        /// </summary>
        private int m_IntRet = -1;
        private Exception m_Exception;
        private HMIMessage m_HmiMsg;
        private int m_WaitTime;
        private ICommSettings m_CommSettings;
        private string m_CtrlString;

        public csRemoteHMIMsg() { m_CallType = E_REMOTE_HMI_CALL_TYPE.NONE; }
        public csRemoteHMIMsg(E_REMOTE_HMI_CALL_TYPE a_Type) { m_CallType = a_Type; }

        #region --- Serialization -------------------------------------------------------------#
        public csRemoteHMIMsg(SerializationInfo info, StreamingContext context)
        {
			// The call type is written as Int16 in GetObjectData and read back with GetInt16, so
			// every enum value has to fit in 16 bits.
			m_CallType = (E_REMOTE_HMI_CALL_TYPE)info.GetInt16("m_CallType");
            m_IntRet = info.GetInt32("m_IntRet");
            m_WaitTime = info.GetInt32("m_WaitTime");
            m_Exception = (Exception)info.GetValue("m_Exception", typeof(Exception));

            // Fields that belong to other call types are not restored and keep their defaults. For
            // example, HmiMsg is null after an OPEN message is deserialized.
            switch (m_CallType)
            {
                case E_REMOTE_HMI_CALL_TYPE.TRANSFER :
                    // Only Type, Object and Message are restored onto the freshly constructed
                    // HMIMessage.
                    m_HmiMsg = new HMIMessage();
                    m_HmiMsg.Type = info.GetByte("m_HmiMsgType");
                    m_HmiMsg.Object = info.GetByte("m_HmiAddress");
                    m_HmiMsg.Message = (byte[])info.GetValue("m_Message", typeof(byte[]));
                    break;

                case E_REMOTE_HMI_CALL_TYPE.OPEN :
                    m_CommSettings = (ICommSettings)info.GetValue("m_CommSettings", typeof(ICommSettings));
                    break;

                case E_REMOTE_HMI_CALL_TYPE.CONTROL :
                    m_CtrlString = info.GetString("m_CtrlString");
                    break;
            }
        }

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags=System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Each key here must match the name read in the deserializing constructor exactly, or
            // deserialization of that field fails.
            info.AddValue("m_CallType", (Int16)m_CallType);
            info.AddValue("m_IntRet", m_IntRet);
            info.AddValue("m_WaitTime", m_WaitTime);
            info.AddValue("m_Exception", m_Exception);

            // For TRANSFER, HmiMsg must be set before serializing, because its fields are
            // read directly here.
            switch (m_CallType)
            {
                case E_REMOTE_HMI_CALL_TYPE.TRANSFER :
                    info.AddValue("m_HmiMsgType", m_HmiMsg.Type);
                    info.AddValue("m_HmiAddress", m_HmiMsg.Object);
                    info.AddValue("m_Message", m_HmiMsg.Message);
                    break;

                // Whatever object the settings hold is serialized as the graph's payload, so it
                // has to be serializable itself.
                case E_REMOTE_HMI_CALL_TYPE.OPEN :
                    info.AddValue("m_CommSettings", m_CommSettings);
                    break;

                case E_REMOTE_HMI_CALL_TYPE.CONTROL :
                    info.AddValue("m_CtrlString", m_CtrlString);
                    break;
            }            
        }
        #endregion --- Serialization ------------------------------------------------------------#


        /// <summary>
        /// There is no setter, so the type chosen at construction also decides what travels. For
        /// example, an HmiMsg set on a CONTROL message is dropped on serialization.
        /// </summary>
        public E_REMOTE_HMI_CALL_TYPE CallType
        {
            get { return m_CallType; }
        }

        public int IntRetval
        {
            get { return m_IntRet; }
            set { m_IntRet = value; }
        }

        public HMIMessage HmiMsg
        {
            get { return m_HmiMsg; }
            set { m_HmiMsg = value; }
        }

        public int WaitTimeInMs
        {
            get { return m_WaitTime; }
            set { m_WaitTime = value; }
        }

        public ICommSettings CommSettings
        {
            get { return m_CommSettings; }
            set { m_CommSettings = value; }
        }

        public Exception Except
        {
            get { return m_Exception; }
            set { m_Exception = value; }
        }

        public string ControlString
        {
            get { return m_CtrlString; }
            set { m_CtrlString = value; }
        }


        #region --- IVIO ----------------------------------------------------------------------#

        /// <summary>
        /// No property name is recognized: every call logs a debug message and returns false.
        /// </summary>
        public bool SetValue(string prop)
        {
            switch (prop)
            {
                default :
                    clsUserMessage.DebugMessage(string.Format("csRemoteHMIMsg.cs SetValue() - (string) Property {0} not set", prop));
                    return false;
            }
        }

        public int GetIntValue(string prop)
        {
            switch (prop)
            {
                case "INTRETVAL" :
                    return m_IntRet;

                // Returns -1 when there is no message or no byte array, so -1 means absent while 0
                // means an empty message.
                case "HMIMSG_RECEIVED_LEN" :
                    if ((m_HmiMsg != null) && (m_HmiMsg.Message != null))
                        return m_HmiMsg.Message.Length;
                    else
                        return -1;

                default :
                    {
                        // Handles indexed byte reads. For "HMIMSG_RECEIVED.3", group 1 is "3", pos
                        // becomes 3, and Message[3] is returned only if the array holds at least
                        // four bytes; otherwise the result is -1. Bytes come back as 0 to 255, so
                        // -1 cannot be confused with data.
                        Regex bytePos = new Regex("HMIMSG_RECEIVED.([0-9]*)");
                
                        Match matchResult = bytePos.Match(prop);

                        if (matchResult.Success && matchResult.Groups.Count == 2)
                        {
                            string s = matchResult.Groups[1].Value;
                            int pos = int.Parse(s);

                            if ((m_HmiMsg != null) && (m_HmiMsg.Message != null) && (m_HmiMsg.Message.Count() > pos))
                                return m_HmiMsg.Message[pos];
                            else
                                return -1;
                        }
                        else
                            clsUserMessage.DebugMessage(string.Format("csRemoteHMIMsg.cs SetValue() - (string) Property {0} not set", prop));

                        // Reached both when the pattern fails, after logging, and never after a
                        // successful match, since both branches above return.
                        return -1;
                    }
            }
        }

        /// <summary>
        /// No property name is recognized: every call logs a debug message and returns null.
        /// </summary>
        public string GetStringValue(string prop)
        {
            switch (prop)
            {
                default :
                    clsUserMessage.DebugMessage(string.Format("csRemoteHMIMsg.cs SetValue() - (string) Property {0} not set", prop));
                    return null;
            }
        }
        #endregion --- IVIO -------------------------------------------------------------------#
	}
}
