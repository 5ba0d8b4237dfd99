/*
 * Converts between line-based text and message objects for a remote HMI link, and implements only
 * the stream read and write parts of IFormatter. Deserialize reads one line of bytes from a stream
 * and passes it to ParseMessage, which splits it into fields and builds a csRemoteHMIMsg, or a
 * RawMessage for one prefix. Serialize does the reverse and writes ASCII bytes. The instance's
 * ControlString is shared state: the constructor sets it, two incoming commands can replace it,
 * and every outgoing csRemoteHMIMsg carries it as its last field.
 */
using System;
using System.Globalization;
using System.Text;

using NORVATIA.RemoteHMI;

using System.Runtime.Serialization;
using System.IO;

namespace App.Utilities
{
    /// <summary>
    /// An instance carries per-connection state through ControlString, so parsing with one instance
    /// changes what a later Serialize on the same instance appends.
    /// </summary>
    public class RemoteHmiMessageFormatter:IFormatter
    {
        /// <summary>
        /// This value is the last field of each serialized csRemoteHMIMsg. ParseMessage overwrites
        /// it when a comm-config or control-text line has a third field.
        /// </summary>
        private string ControlString;
        public RemoteHmiMessageFormatter(string ControlString)
        {
            this.ControlString = ControlString;
        }

        /// <summary>
        /// Static, so one switch turns logging of outgoing text on or off for every formatter
        /// instance at once.
        /// </summary>
        public static bool TraceEnabled = true;        

        #region IFormatter-Mitglieder

        public string Payload
        {
            get { return ControlString; }
        }

        /// <summary>
        /// The binder, context and surrogate members are not supported. Any get or set on them
        /// throws NotSupportedException, so callers must not rely on them.
        /// </summary>
        public System.Runtime.Serialization.SerializationBinder Binder
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public StreamingContext Context
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Blocks on ReadByte one byte at a time, so it never reads past the line feed that ends a
        /// message. Bytes after it stay in the stream for the next call.
        /// </summary>
        public object Deserialize(Stream serializationStream)
        {
            string szMsg = "";
            int cc;

            do
            {
                // A negative result means end of stream. The partial line read so far is still
                // parsed, unless it is empty.
                cc = serializationStream.ReadByte();
                if (cc < 0)
                    break;
                if (cc == 10)
                    break;
                // Carriage returns are dropped, so both "\n" and "\r\n" line endings give the same
                // text. For example, the bytes for "abc\r\n" become "abc".
                if (cc == 13)
                    continue;
                // Each byte becomes the char with the same code, so a byte above 127 maps to a
                // Latin-1 character, not to a decoded multi-byte sequence.
                szMsg = szMsg + (char)cc;
            }
            while (cc != 10);

            // An empty line, a bare "\r\n", or an end of stream before any data yields null
            // instead of a parsed message.
            if (szMsg == "")
                return null;

            return ParseMessage(szMsg);
        }

        /// <summary>
        /// Returns null for an unknown command, because only the log line runs and Msg stays null.
        /// A missing field or a bad number is caught by the outer handler instead.
        /// </summary>
        public object ParseMessage(string szMsg)
        {
            csRemoteHMIMsg Msg = null;
            string[] Args;
            try
            {
                // Lines with this prefix skip field splitting entirely and go whole to
                // RawMessage.Parse.
                if (szMsg.StartsWith(StringTable.GetString(3899)))
                    return RawMessage.Parse(szMsg);
                // Every character of the separator string acts as a separator on its own. Empty
                // fields are kept, so field positions stay fixed.
                Args = szMsg.Split(StringTable.GetString(1334).ToCharArray());
                // The command name is compared case-insensitively by lowering it with a fixed
                // culture. The false argument ignores user overrides, so results do not depend on
                // machine settings.
                string command = Args[0].ToLower(new CultureInfo(StringTable.GetString(1298), false));
                if (command == StringTable.GetString(3902))
                {
                    Msg = new csRemoteHMIMsg(csRemoteHMIMsg.CallKind.CommConfig);
                    Msg.CommSettings = RemoteHmiMessageFormatter.ParseCommSettings(Args[1]);
                    // The third field is optional. When it is present, it replaces the control
                    // string that later Serialize calls append.
                    if (Args.Length >= 3)
                        ControlString = Args[2];
                }
                else if (command == StringTable.GetString(3909))
                {
                    Msg = new csRemoteHMIMsg(csRemoteHMIMsg.CallKind.Basic);
                    Msg.IntRetval = Convert.ToInt32(Args[1]);
                }
                else if (command == StringTable.GetString(3916))
                {
                    Msg = new csRemoteHMIMsg(csRemoteHMIMsg.CallKind.Pending);
                }
                else if (command == StringTable.GetString(3923))
                {
                    Msg = new csRemoteHMIMsg(csRemoteHMIMsg.CallKind.Accepted);
                    Msg.IntRetval = Convert.ToInt32(Args[1]);
                }
                else if (command == StringTable.GetString(3930))
                {
                    Msg = new csRemoteHMIMsg(csRemoteHMIMsg.CallKind.HmiMessage);
                    Msg.HmiMsg = new HmiMessage();

                    // Branches for the same call kind differ only in the opcode stored (0, 1 or
                    // 2). Each reads P1, a hex byte field and a wait time from fields 1 to 3.
                    Msg.HmiMsg.Opcode = Convert.ToByte(0x00);
                    Msg.HmiMsg.P1 = Convert.ToByte(Args[1]);
                    Msg.HmiMsg.UValue = HexConverter.ParseHexBytes(Args[2]);
                    Msg.WaitTimeInMs = Convert.ToInt32(Args[3]);
                }
                else if (command == StringTable.GetString(3937))
                {
                    Msg = new csRemoteHMIMsg(csRemoteHMIMsg.CallKind.HmiMessage);
                    Msg.HmiMsg = new HmiMessage();

                    Msg.HmiMsg.Opcode = Convert.ToByte(0x01);
                    Msg.HmiMsg.P1 = Convert.ToByte(Args[1]);
                    Msg.HmiMsg.UValue = HexConverter.ParseHexBytes(Args[2]);
                    Msg.WaitTimeInMs = Convert.ToInt32(Args[3]);
                }
                else if (command == StringTable.GetString(3944))
                {
                    Msg = new csRemoteHMIMsg(csRemoteHMIMsg.CallKind.HmiMessage);
                    Msg.HmiMsg = new HmiMessage();

                    Msg.HmiMsg.Opcode = Convert.ToByte(0x02);
                    Msg.HmiMsg.P1 = Convert.ToByte(Args[1]);
                    Msg.HmiMsg.UValue = HexConverter.ParseHexBytes(Args[2]);
                    Msg.WaitTimeInMs = Convert.ToInt32(Args[3]);
                }
                else if (command == StringTable.GetString(3953))
                {
                    Msg = new csRemoteHMIMsg(csRemoteHMIMsg.CallKind.HmiMessage);
                    // A sentinel, so a message whose first field is missing or malformed still has
                    // a recognisable IntRetval.
                    Msg.IntRetval = Int32.MinValue;

                    Msg.HmiMsg = new HmiMessage();

                    Msg.HmiMsg.Opcode = Convert.ToByte(0x03);
                    // This inner handler keeps the half-filled message and does not set Except,
                    // unlike the outer handler. The caller therefore gets no exception marker for
                    // these failures.
                    try
                    {
                        // IntRetval comes from Args[1], P1 from Args[2], and UValue is read from
                        // Args[3]. A P1 over 255 sets IntRetval and then fails at P1, which
                        // leaves UValue unset.
                        Msg.IntRetval = Convert.ToInt32(Args[1]);
                        Msg.HmiMsg.P1 = Convert.ToByte(Args[2]);
                        Msg.HmiMsg.UValue = HexConverter.ParseHexBytes(Args[3]);
                    }
                    catch (Exception e)
                    { Logger.Report(e); }
                }
                else if (command == StringTable.GetString(3960))
                {
                    Msg = new csRemoteHMIMsg(csRemoteHMIMsg.CallKind.Failed);
                }
                else if (command == StringTable.GetString(3967))
                {
                    Msg = new csRemoteHMIMsg(csRemoteHMIMsg.CallKind.Cancelled);
                    Msg.IntRetval = Convert.ToInt32(Args[1]);
                }
                else if (command == StringTable.GetString(3974))
                {
                    Msg = new csRemoteHMIMsg(csRemoteHMIMsg.CallKind.ControlText);
                    Msg.ControlString = Args[1];
                    if (Args.Length >= 3)
                        ControlString = Args[2];
                }
                else if (command == StringTable.GetString(3985))
                {
                    Msg = new csRemoteHMIMsg(csRemoteHMIMsg.CallKind.Closed);
                    Msg.IntRetval = Convert.ToInt32(Args[1]);
                }
                else
                {
                    Logger.Report(StringTable.GetString(3996) + Args[0] + StringTable.GetString(3582));
                }
            }
            catch (Exception e)
            {
                Logger.Report(e);
                // A failure after a branch created Msg keeps that kind and its fields set so far.
                // For example, Basic with a bad number stays Basic with Except set. Only a failure
                // before any branch produces a Default-kind message.
                if (Msg == null)
                    Msg = new csRemoteHMIMsg(csRemoteHMIMsg.CallKind.Default);
                Msg.Except = e;
            }

            return Msg;
        }

        public void Serialize(Stream serializationStream, object graph)
        {
            string outmsg = "";
            // The check compares exact runtime types, so subclasses of either message type fall
            // into the final branch.
            Type helptype = graph.GetType();
            if (helptype == typeof(csRemoteHMIMsg))
            {
                // Only csRemoteHMIMsg output gets the trailing terminator string. RawMessage text
                // is written exactly as GetText returns it.
                outmsg = Serialize((csRemoteHMIMsg)graph) + StringTable.GetString(4029);
                if (TraceEnabled)
                    Logger.Report(outmsg);
            }
            else if (helptype == typeof(RawMessage))
            {
                outmsg = ((RawMessage)graph).GetText();
                if (TraceEnabled)
                    Logger.Report(outmsg);
            }
            else
                Logger.Fail(StringTable.GetString(4032));
            // ASCIIEncoding replaces any character above 127 with '?', so non-ASCII text in fields
            // does not reach the stream unchanged.
            byte[] buff = new System.Text.ASCIIEncoding().GetBytes(outmsg);
            serializationStream.Write(buff, 0, buff.Length);
        }

        public ISurrogateSelector SurrogateSelector
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        string Serialize(csRemoteHMIMsg csm)
        {
            string outmsg = null;
            switch (csm.CallType)
            {
                case csRemoteHMIMsg.CallKind.Failed:
                    outmsg = StringTable.GetString(3960);
                    break;
                case csRemoteHMIMsg.CallKind.Cancelled:
                    outmsg = StringTable.GetString(4196);
                    outmsg += csm.IntRetval;
                    break;
                case csRemoteHMIMsg.CallKind.CommConfig:
                    outmsg = StringTable.GetString(4205);
                    // A null CommSettings throws NullReferenceException inside SerializeHelp,
                    // which happens when the settings came from a failed ParseCommSettings.
                    outmsg += SerializeHelp(csm.CommSettings);
                    break;
                case csRemoteHMIMsg.CallKind.Basic:
                    outmsg = StringTable.GetString(4214);
                    outmsg += csm.IntRetval.ToString();
                    break;
                case csRemoteHMIMsg.CallKind.Pending:
                    outmsg = StringTable.GetString(3916);
                    break;
                case csRemoteHMIMsg.CallKind.Accepted:
                    outmsg = StringTable.GetString(4223);
                    outmsg += csm.IntRetval.ToString();
                    break;
                case csRemoteHMIMsg.CallKind.HmiMessage:
                    switch ((HmiMsgKind)csm.HmiMsg.Opcode)
                    {
                        case HmiMsgKind.WAIT_FOR_YESNO:
                            outmsg = StringTable.GetString(4232);
                            // This kind writes IntRetval, P1 and the bytes with no trailing wait
                            // time, matching the field order ParseMessage reads for its opcode-3
                            // command.
                            outmsg = outmsg + csm.IntRetval.ToString() + StringTable.GetString(1334);
                            outmsg = outmsg + csm.HmiMsg.P1 + StringTable.GetString(1334);
                            if (csm.HmiMsg.UValue != null)
                                outmsg += BitConverter.ToString(csm.HmiMsg.UValue);
                            break;
                        case HmiMsgKind.MESSAGE:
                            outmsg = StringTable.GetString(4241);
                            outmsg = outmsg + csm.HmiMsg.P1 + StringTable.GetString(1334);
                            if (csm.HmiMsg.UValue != null)
                                outmsg += BitConverter.ToString(csm.HmiMsg.UValue);
                            outmsg = outmsg + StringTable.GetString(1334) + csm.WaitTimeInMs;
                            break;
                        case HmiMsgKind.YESNO:
                            outmsg = StringTable.GetString(4250);
                            outmsg = outmsg + csm.HmiMsg.P1 + StringTable.GetString(1334);
                            if (csm.HmiMsg.UValue != null)
                                outmsg += BitConverter.ToString(csm.HmiMsg.UValue);
                            outmsg = outmsg + StringTable.GetString(1334) + csm.WaitTimeInMs;
                            break;
                        case HmiMsgKind.OKCANCEL:
                            outmsg = StringTable.GetString(4259);
                            outmsg = outmsg + csm.HmiMsg.P1 + StringTable.GetString(1334);
                            if (csm.HmiMsg.UValue != null)
                                outmsg += BitConverter.ToString(csm.HmiMsg.UValue);
                            outmsg = outmsg + StringTable.GetString(1334) + csm.WaitTimeInMs;
                            break;
                    }
                    break;
                case csRemoteHMIMsg.CallKind.ControlText:
                    outmsg = String.Format(StringTable.GetString(4270), csm.ControlString);
                    break;
                case csRemoteHMIMsg.CallKind.Closed:
                    outmsg = String.Format(StringTable.GetString(4289), csm.IntRetval);
                    break;
                default:
                    Logger.Fail(StringTable.GetString(4308) + csm.CallType + StringTable.GetString(3582));
                    break;
            }
            // Runs for every call kind, including the default case, so each outgoing message ends
            // with the separator and the current ControlString.
            outmsg += StringTable.GetString(1334) + ControlString;
            return outmsg;
        }
        string SerializeHelp(CommSettings s)
        {
            return s.Description;
        }
        
        /// <summary>
        /// Static, because it uses no instance state. Each rejected input is logged and returns
        /// null, so callers such as ParseMessage store null settings instead of getting an
        /// exception.
        /// </summary>
        static public CommSettings ParseCommSettings(string SZ)
        {
            if (SZ == null)
            {
                Logger.Report(StringTable.GetString(4343));
                return null;
            }

            CommSettings Res;

            // Everything before the first colon is taken as the interface type. For example,
            // "X:abc" gives p = 1 and type "X", and an input with no colon is rejected.
            int p = SZ.IndexOf(':');
            if (p < 0)
            {
                Logger.Report(String.Format(StringTable.GetString(4503), SZ));
                return null;
            }

            string szCommInterfaceType = SZ.Substring(0, p);
            Res = null;

            if (Res == null)
                Logger.Report(String.Format(StringTable.GetString(4540), SZ));

            return Res;
        }
    }

    #endregion
}
