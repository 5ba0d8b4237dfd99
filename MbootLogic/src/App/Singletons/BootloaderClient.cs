/*
 * Drives a device over a Transport by building command frames, sending them with SendFrame and
 * checking each reply, throwing when a reply is null or its status is not the one expected.
 * ExecuteCommand is the main entry: it case-converts the command, looks it up in a shared
 * name-to-index map built on first use, and dispatches to private handlers; commands the map does
 * not resolve fall through to substring checks and, last of all, to a script run. The file-system
 * operations (delete, create or remove directory, list, exists) all rest on GetEntryName, which
 * throws on any unexpected status, so the listing loops end through that exception. Script runs
 * that fail get their missing parent folders created before one retry, and progress text from
 * helper objects is routed into LogMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace App.Singletons
{
    /// <summary>
    /// Extends ScriptHostBase, whose transport, LogMessage, SendFrame, ReadMemory, RunScriptCore
    /// and shared fields such as activeNode and propertyCache are used throughout; every device
    /// request here is a frame sent through the base class and then checked for a null reply and an
    /// expected status string.
    /// </summary>
    public class BootloaderClient : ScriptHostBase
    {
        /// <summary>
        /// The field initializer runs before either constructor body. The first constructor then
        /// replaces this sink with the caller's argument without checking it for null, while the
        /// second assigns a fresh NullLogSink again. This sink is handed to ScriptExecutor and
        /// RecordReader.
        /// </summary>
        private ILogSink logSink = new BootloaderClient.NullLogSink();
        /// <summary>
        /// Sent as a string parameter to every node in the final loop of ProgramImage(string,
        /// uint). The first constructor keeps this initializer value; the second constructor
        /// overwrites it with a different pooled constant, so the two constructors can send
        /// different sizes.
        /// </summary>
        private int chunkSize = ConstantPool.Get(2384);
        public BootloaderClient(Transport transport, ILogSink logSink, bool verbose = false) : base(transport, verbose)
        {
            this.logSink = logSink;
        }
        public BootloaderClient(Transport transport, bool verbose = false) : base(transport, verbose)
        {
            this.logSink = new BootloaderClient.NullLogSink();
            this.chunkSize = ConstantPool.Get(2388);
        }
        /// <summary>
        /// Public pass-through to RunScriptCore. Unlike RunScriptWithPath, it does not create
        /// missing folders or retry when the run fails.
        /// </summary>
        public void RunScript(byte[] data, string parameters, string argument)
        {
            this.RunScriptCore(data, parameters, argument);
        }
        /// <summary>
        /// Two ways to flash: a mode that, after normalizing, equals the pooled keyword exactly
        /// runs ProgramImage with its default block count; a mode that only contains the keyword
        /// carries a number between two delimiter characters, which becomes the block count. A mode
        /// that neither equals nor contains the keyword does nothing and raises no error.
        /// </summary>
        public void FlashFile(string mode, string parameters)
        {
            string text = NormalizeCall.Invoke(mode);
            if (text != null)
            {
                if (TextEqualsCall.Invoke(text, StringPool.Get(6397)))
                {
                    this.ProgramImage(parameters);
                    this.LogMessage(StringPool.Get(6418));
                    return;
                }
            }
            // Normalization runs again here because this branch is also reached when the first
            // call returned null.
            if (ContainsCall.Invoke(NormalizeCall.Invoke(mode), StringPool.Get(6397)))
            {
                uint value = (uint)ConstantPool.Get(1592);
                try
                {
                    int startIndex = IndexOfCharCall.Invoke(mode, (char)ConstantPool.Get(1596));
                    int num = IndexOfCharCall.Invoke(mode, (char)ConstantPool.Get(1600));
                    // Finds both delimiters, slices the text between them (start and length
                    // adjusted by pooled offsets) and parses it as a uint. A missing delimiter, a
                    // bad slice or non-numeric text all land in the catch below and are rethrown
                    // with the original message appended.
                    value = ParseUInt32Call.Invoke(SubstringCall.Invoke(mode, startIndex + ConstantPool.Get(1604), num - startIndex - ConstantPool.Get(1608)));
                }
                catch (Exception ex)
                {
                    throw CreateExceptionCall.Invoke(Concat2Call.Invoke(StringPool.Get(6489), ExceptionMessageCall.Invoke(ex)));
                }
                this.LogMessage(Concat3ObjectCall.Invoke(StringPool.Get(6562), value, StringPool.Get(6601)));
                this.ProgramImage(parameters, value);
            }
        }
        /// <summary>
        /// Has no body, so a call returns without contacting the device.
        /// </summary>
        public void VerifyFile(string mode, string parameters)
        {
        }
        public string GetDeviceName(int index)
        {
            return "";
        }
        public int GetDeviceId(int index)
        {
            return ConstantPool.Get(1612);
        }
        /// <summary>
        /// Resolves the command name to an index, runs the matching handler and returns its result,
        /// or null for handlers that return nothing. Every exception from any path, including those
        /// already wrapped by a handler, is caught at the end, reported through ReportStatus and
        /// rethrown with one more prefix. Callers can therefore see nested message prefixes.
        /// </summary>
        public object ExecuteCommand(string command, byte[] data, string parameters, string argument)
        {
            int index = 0;
            try
            {
                if (SingletonHolder12.Invoke(command, ""))
                {
                    // Reports a status built from the command text and two numeric values, then
                    // writes the same text to the log.
                    this.ReportStatus(ConstantPool.Get(1616) != 0, Concat3Call.Invoke(StringPool.Get(6622), command, StringPool.Get(400)), (uint)ConstantPool.Get(1620), (uint)ConstantPool.Get(1624));
                    this.LogMessage(Concat3Call.Invoke(StringPool.Get(6622), command, StringPool.Get(400)));
                }
                string key;
                // Case conversion uses a culture created from a pooled name and flag, so matching
                // is not affected by the current thread culture. A null result skips the map
                // lookup and goes straight to the substring checks further down.
                if ((key = ConvertCaseCall.Invoke(command, CreateCultureCall.Invoke(StringPool.Get(6657), ConstantPool.Get(1628) != 0))) != null)
                {
                    // The map is built once and stored in the static CounterRegistry.Counts, so
                    // later calls and other instances reuse it. It has 22 entries. Two of its keys
                    // (pools 6397 and 6992) are also the substrings tested after the switch, so a
                    // command equal to a key takes the switch while a longer command containing it
                    // reaches the later checks.
                    if (CounterRegistry.Counts == null)
                    {
                        Dictionary<string, int> dictionary = CreateDictionaryCall.Invoke(ConstantPool.Get(1632));
                        DictionaryAddCall.Invoke(dictionary, StringPool.Get(6668), ConstantPool.Get(1636));
                        DictionaryAddCall.Invoke(dictionary, StringPool.Get(6397), ConstantPool.Get(1640));
                        DictionaryAddCall.Invoke(dictionary, StringPool.Get(6693), ConstantPool.Get(1644));
                        DictionaryAddCall.Invoke(dictionary, StringPool.Get(6710), ConstantPool.Get(1648));
                        DictionaryAddCall.Invoke(dictionary, StringPool.Get(6729), ConstantPool.Get(1652));
                        DictionaryAddCall.Invoke(dictionary, StringPool.Get(6758), ConstantPool.Get(1656));
                        DictionaryAddCall.Invoke(dictionary, StringPool.Get(6771), ConstantPool.Get(1660));
                        DictionaryAddCall.Invoke(dictionary, StringPool.Get(6778), ConstantPool.Get(1664));
                        DictionaryAddCall.Invoke(dictionary, StringPool.Get(6793), ConstantPool.Get(1668));
                        DictionaryAddCall.Invoke(dictionary, StringPool.Get(6804), ConstantPool.Get(1672));
                        DictionaryAddCall.Invoke(dictionary, StringPool.Get(6815), ConstantPool.Get(1676));
                        DictionaryAddCall.Invoke(dictionary, StringPool.Get(6822), ConstantPool.Get(1680));
                        DictionaryAddCall.Invoke(dictionary, StringPool.Get(6839), ConstantPool.Get(1684));
                        DictionaryAddCall.Invoke(dictionary, StringPool.Get(6864), ConstantPool.Get(1688));
                        DictionaryAddCall.Invoke(dictionary, StringPool.Get(6887), ConstantPool.Get(1692));
                        DictionaryAddCall.Invoke(dictionary, StringPool.Get(6912), ConstantPool.Get(1696));
                        DictionaryAddCall.Invoke(dictionary, StringPool.Get(6935), ConstantPool.Get(1700));
                        DictionaryAddCall.Invoke(dictionary, StringPool.Get(6946), ConstantPool.Get(1704));
                        DictionaryAddCall.Invoke(dictionary, StringPool.Get(6957), ConstantPool.Get(1708));
                        DictionaryAddCall.Invoke(dictionary, StringPool.Get(6992), ConstantPool.Get(1712));
                        DictionaryAddCall.Invoke(dictionary, StringPool.Get(7015), ConstantPool.Get(1716));
                        DictionaryAddCall.Invoke(dictionary, StringPool.Get(7036), ConstantPool.Get(1720));
                        CounterRegistry.Counts = dictionary;
                    }
                    // On a hit the lookup writes the mapped value into index through the ref
                    // argument. The switch handles 0 through 21; any other mapped value leaves the
                    // switch and continues to the substring checks.
                    if (SingletonHolder16.Invoke(CounterRegistry.Counts, key, ref index))
                    {
                        switch (index)
                        {
                            case 0:
                                return this.ReadDeviceWord(parameters);
                            case 1:
                                this.LogMessage(StringPool.Get(6418));
                                this.ProgramImage(parameters);
                                return null;
                            case 2:
                                this.RunScriptWithPath(data, parameters, argument);
                                return null;
                            case 3:
                                return this.ReadIdWord();
                            case 4:
                                return this.ReadIdByte();
                            case 5:
                                this.SendPathCommand(parameters);
                                return null;
                            case 6:
                                this.DeletePath(parameters);
                                return null;
                            case 7:
                                this.DeleteDirectoryTree(parameters);
                                return null;
                            case 8:
                                this.RemoveDirectory(parameters);
                                return null;
                            case 9:
                                this.CreateDirectory(parameters);
                                return null;
                            case 10:
                                // argument must parse as a uint here. Parse failures propagate to
                                // the outer catch.
                                return this.GetEntryName(parameters, ParseUInt32Call.Invoke(argument));
                            case 11:
                                return this.GetEntryInfo(parameters);
                            case 12:
                                return this.GetInfoFourth(parameters);
                            case 13:
                                return this.GetInfoSecond(parameters);
                            case 14:
                                return this.GetInfoFirst(parameters);
                            case 15:
                                return this.GetInfoThird(parameters);
                            case 16:
                                return this.PathExists(parameters);
                            case 17:
                                // Changes frame configuration held in CommandFrames; the frames
                                // that later commands build through CommandFrames.Create can be
                                // affected.
                                CommandFrames.Configure(parameters);
                                return null;
                            case 18:
                                this.SendRandomChallenge();
                                return null;
                            case 19:
                                return this.ReadRecord(parameters);
                            case 20:
                                // Writes the payload to a local file and runs it through a
                                // ScriptExecutor on the channel named by the head of parameters.
                                // The head is parsed as a byte, so a non-numeric head fails. The
                                // failure thrown when Run returns false is caught by the handler
                                // just below and wrapped again.
                                try
                                {
                                    string text = string.Empty;
                                    string text2 = string.Empty;
                                    this.SplitCommand(parameters, ref text, ref text2);
                                    this.LogMessage(Concat2Call.Invoke(StringPool.Get(7061), text));
                                    // The path returned here is both the file written below and
                                    // the file handed to executor.Run, so both steps must use the
                                    // same value.
                                    string text3 = SingletonHolder26.Invoke();
                                    this.LogMessage(Concat2Call.Invoke(StringPool.Get(7112), text3));
                                    FileStream fileStream = OpenFileCall.Invoke(text3, (FileMode)ConstantPool.Get(1724), (FileAccess)ConstantPool.Get(1728));
                                    try
                                    {
                                        byte[] array = data;
                                        // Writes one byte per call, starting at a pooled index and
                                        // moving by a pooled step. The finally block closes the
                                        // stream even if a write fails, which leaves the file free
                                        // for the executor to open.
                                        for (int i = ConstantPool.Get(1732); i < array.Length; i += ConstantPool.Get(1736))
                                        {
                                            byte value = array[i];
                                            SingletonHolder08.Invoke(fileStream, value);
                                        }
                                    }
                                    finally
                                    {
                                        CloseStreamCall.Invoke(fileStream);
                                    }
                                    ScriptExecutor executor = new ScriptExecutor(this.GetChannel(ParseByteCall.Invoke(text)), this.logSink);
                                    // Subscribing forwards each executor message to LogMessage for
                                    // the duration of the run.
                                    executor.MessageReceived += new ExecutorMessageHandler(this.OnExecutorMessage);
                                    if (!executor.Run(text3))
                                    {
                                        throw CreateExceptionCall.Invoke(StringPool.Get(7147));
                                    }
                                    return null;
                                }
                                catch (Exception ex)
                                {
                                    throw CreateExceptionCall.Invoke(Concat2Call.Invoke(StringPool.Get(7194), ExceptionMessageCall.Invoke(ex)));
                                }
                            case 21:
                                this.RunScriptOnTarget(parameters);
                                return null;
                        }
                    }
                }
                // Fallback parsing for commands the map did not resolve. The checks run in order:
                // record read, then flash with a block count, then the setting stored in
                // configuredValue, and finally a script run for anything else.
                if (ContainsCall.Invoke(NormalizeCall.Invoke(command), StringPool.Get(6992)))
                {
                    int num3 = IndexOfCharCall.Invoke(command, (char)ConstantPool.Get(1740));
                    int num4 = IndexOfCharCall.Invoke(command, (char)ConstantPool.Get(1744));
                    // The text between the two delimiters becomes the full parameter string for
                    // ReadRecord, so the parameters argument is ignored on this path.
                    string recordParameters = SubstringCall.Invoke(command, num3 + ConstantPool.Get(1748), num4 - num3 - ConstantPool.Get(1752));
                    return this.ReadRecord(recordParameters);
                }
                if (ContainsCall.Invoke(NormalizeCall.Invoke(command), StringPool.Get(6397)))
                {
                    uint value5 = (uint)ConstantPool.Get(1756);
                    try
                    {
                        int num5 = IndexOfCharCall.Invoke(command, (char)ConstantPool.Get(1760));
                        int num6 = IndexOfCharCall.Invoke(command, (char)ConstantPool.Get(1764));
                        value5 = ParseUInt32Call.Invoke(SubstringCall.Invoke(command, num5 + ConstantPool.Get(1768), num6 - num5 - ConstantPool.Get(1772)));
                    }
                    catch (Exception ex2)
                    {
                        throw CreateExceptionCall.Invoke(Concat2Call.Invoke(StringPool.Get(7241), ExceptionMessageCall.Invoke(ex2)));
                    }
                    this.LogMessage(Concat3ObjectCall.Invoke(StringPool.Get(6562), value5, StringPool.Get(6601)));
                    // After programming, control reaches the final return null below.
                    this.ProgramImage(parameters, value5);
                }
                else
                {
                    if (ContainsCall.Invoke(NormalizeCall.Invoke(command), StringPool.Get(7300)))
                    {
                        try
                        {
                            int num7 = IndexOfCharCall.Invoke(command, (char)ConstantPool.Get(1776));
                            int num8 = IndexOfCharCall.Invoke(command, (char)ConstantPool.Get(1780));
                            // The parsed value is stored in this.configuredValue and echoed to the
                            // log. This path returns before any device frame is sent.
                            this.configuredValue = ParseUInt32Call.Invoke(SubstringCall.Invoke(command, num7 + ConstantPool.Get(1784), num8 - num7 - ConstantPool.Get(1788)));
                            this.LogMessage(Concat3Call.Invoke(StringPool.Get(7345), UInt32ToStringCall.Invoke(ref this.configuredValue), StringPool.Get(2028)));
                            return null;
                        }
                        catch (Exception ex3)
                        {
                            throw CreateExceptionCall.Invoke(Concat2Call.Invoke(StringPool.Get(7416), ExceptionMessageCall.Invoke(ex3)));
                        }
                    }
                    // Every command that matched nothing above is treated as a script run with
                    // folder creation.
                    this.RunScriptWithPath(data, parameters, argument);
                }
                return null;
            }
            catch (Exception ex4)
            {
                // Failure path: reports status with the command text, then wraps the exception.
                // Exceptions from every handler above pass through here.
                this.ReportStatus(ConstantPool.Get(1792) != 0, Concat3Call.Invoke(StringPool.Get(6622), command, StringPool.Get(7497)), (uint)ConstantPool.Get(1796), (uint)ConstantPool.Get(1800));
                throw CreateExceptionCall.Invoke(Concat2Call.Invoke(StringPool.Get(7514), ExceptionMessageCall.Invoke(ex4)));
            }
        }
        /// <summary>
        /// Returns a 16-bit word read from device memory. When the parameters contain the pooled
        /// keyword, the bank is chosen by one field of the split parameters and the block is
        /// validated by a checksum. Otherwise the normalized parameters must equal one of two fixed
        /// keywords, each mapped to its own fixed bank and address.
        /// </summary>
        private object ReadDeviceWord(string parameters)
        {
            ushort word = (ushort)ConstantPool.Get(1804);
            uint length = (uint)ConstantPool.Get(1808);
            // A placeholder buffer; every successful path replaces it through ReadMemory's out
            // parameter.
            byte[] handledData = new byte[(long)length];
            object result;
            if (ContainsCall.Invoke(NormalizeCall.Invoke(parameters), StringPool.Get(7559)))
            {
                try
                {
                    string input = parameters;
                    char[] separator = new char[ConstantPool.Get(1812)];
                    separator[ConstantPool.Get(1816)] = (char)ConstantPool.Get(1820);
                    // Splits on the pooled separator and takes the pooled field. The field is
                    // converted to a byte and used as ReadMemory's first argument, so a missing or
                    // non-numeric field throws and lands in the catch.
                    string text = SplitCall.Invoke(input, separator)[ConstantPool.Get(1824)];
                    this.ReadMemory(ConvertToByteCall.Invoke(text), (uint)ConstantPool.Get(1828), (uint)ConstantPool.Get(1832), out handledData);
                    ushort checksum = (ushort)ConstantPool.Get(1836);
                    // Sums the bytes over a pooled index range into a ushort. The compound
                    // addition narrows back to 16 bits, so the sum wraps modulo 65536 rather than
                    // overflowing.
                    for (int i = ConstantPool.Get(1840); i < ConstantPool.Get(1848); i += ConstantPool.Get(1844))
                    {
                        checksum += handledData[i];
                    }
                    // Each pooled range is reversed in place. This runs after the checksum, so the
                    // sum is taken over the original byte order, while both ToUInt16 reads below
                    // see the reordered bytes.
                    ReverseCall.Invoke(handledData, ConstantPool.Get(1852), ConstantPool.Get(1856));
                    ReverseCall.Invoke(handledData, ConstantPool.Get(1860), ConstantPool.Get(1864));
                    // A mismatch between the computed sum and the stored value throws. The catch
                    // below logs it and returns a pooled fallback instead of propagating the
                    // error.
                    if (checksum != ToUInt16AtCall.Invoke(handledData, ConstantPool.Get(1868)))
                    {
                        throw CreateExceptionCall.Invoke(StringPool.Get(7570));
                    }
                    result = ToUInt16AtCall.Invoke(handledData, ConstantPool.Get(1872));
                }
                catch (Exception ex)
                {
                    this.LogMessage(Concat2Call.Invoke(StringPool.Get(7655), ExceptionMessageCall.Invoke(ex)));
                    result = ConstantPool.Get(1876);
                }
                return result;
            }
            string text2;
            // Anything other than the two accepted keywords, including a null normalization, is
            // rejected with an ArgumentException that quotes the raw parameters.
            if ((text2 = NormalizeCall.Invoke(parameters)) == null || (!TextEqualsCall.Invoke(text2, StringPool.Get(7698)) && !TextEqualsCall.Invoke(text2, StringPool.Get(7717))))
            {
                throw CreateArgumentExceptionCall.Invoke(Concat3Call.Invoke(StringPool.Get(7736), parameters, StringPool.Get(400)));
            }
            if (TextEqualsCall.Invoke(text2, StringPool.Get(7698)))
            {
                this.ReadMemory((byte)ConstantPool.Get(1880), (uint)ConstantPool.Get(1884), length, out handledData);
            }
            else
            {
                this.ReadMemory((byte)ConstantPool.Get(1888), (uint)ConstantPool.Get(1892), length, out handledData);
            }
            // Builds the word from two buffer bytes: the first is shifted left by a pooled amount
            // and the second is added, so their order decides which byte is high.
            word = (ushort)((handledData[ConstantPool.Get(1896)] << ConstantPool.Get(1900)) + handledData[ConstantPool.Get(1904)]);
            return word;
        }
        /// <summary>
        /// Reads a record through a RecordReader and returns one of its lines. parameters have the
        /// form head, separator, list of ushort values, optionally followed by a marker and a line
        /// index between delimiters; the index uses a pooled default when absent. A null record, or
        /// one with too few lines, ends in an exception that names the index and the parameters.
        /// </summary>
        private object ReadRecord(string parameters)
        {
            string offset = string.Empty;
            string lengthString = string.Empty;
            int num = ConstantPool.Get(1908);
            if (ContainsCall.Invoke(parameters, StringPool.Get(7771)))
            {
                int startIndex = IndexOfCharCall.Invoke(parameters, (char)ConstantPool.Get(1912));
                int num2 = IndexOfCharCall.Invoke(parameters, (char)ConstantPool.Get(1916));
                num = ParseInt32Call.Invoke(SubstringCall.Invoke(parameters, startIndex + ConstantPool.Get(1920), num2 - startIndex - ConstantPool.Get(1924)));
                // Cuts the parameters just before the index delimiter, so SplitCommand sees only
                // the head and the value list.
                parameters = SubstringCall.Invoke(parameters, ConstantPool.Get(1928), startIndex);
            }
            this.SplitCommand(parameters, ref offset, ref lengthString);
            string[] parts = new string[ConstantPool.Get(1932)];
            parts[ConstantPool.Get(1936)] = StringPool.Get(7774);
            parts[ConstantPool.Get(1940)] = offset;
            parts[ConstantPool.Get(1944)] = StringPool.Get(7825);
            parts[ConstantPool.Get(1948)] = lengthString;
            parts[ConstantPool.Get(1952)] = StringPool.Get(400);
            this.LogMessage(ConcatArrayCall.Invoke(parts));
            char[] separator = new char[ConstantPool.Get(1956)];
            separator[ConstantPool.Get(1960)] = (char)ConstantPool.Get(1964);
            // The tail is split into fields and each must parse as a ushort. The first failure
            // throws and leaves the rest unparsed.
            string[] array = SingletonHolder11.Invoke(lengthString, separator, (StringSplitOptions)ConstantPool.Get(1968));
            ushort[] values = new ushort[array.Length];
            for (int i = ConstantPool.Get(1972); i < array.Length; i += ConstantPool.Get(1976))
            {
                if (!TryParseUInt16Call.Invoke(array[i], ref values[i]))
                {
                    throw CreateExceptionCall.Invoke(StringPool.Get(7840));
                }
            }
            // The head selects the channel, parsed as a byte. Reader messages are forwarded to
            // LogMessage through OnReaderMessage.
            RecordReader reader = new RecordReader(this.GetChannel(ParseByteCall.Invoke(offset)), this.logSink);
            reader.MessageReceived += new ReaderMessageHandler(this.OnReaderMessage);
            RecordResult record = reader.Read(values);
            if (record != null)
            {
                object[] items = new object[ConstantPool.Get(1980)];
                items[ConstantPool.Get(1984)] = StringPool.Get(7945);
                items[ConstantPool.Get(1988)] = record.Name;
                items[ConstantPool.Get(1992)] = StringPool.Get(7996);
                items[ConstantPool.Get(1996)] = record.Status;
                items[ConstantPool.Get(2000)] = StringPool.Get(400);
                this.LogMessage(ConcatObjectsCall.Invoke(items));
                List<string>.Enumerator enumerator = SingletonHolder04.Invoke(record.Lines);
                try
                {
                    while (MoveNextCall.Invoke(ref enumerator))
                    {
                        string value = CurrentCall.Invoke(ref enumerator);
                        this.LogMessage(Concat2Call.Invoke(StringPool.Get(8015), value));
                    }
                }
                finally
                {
                    enumerator.Dispose();
                }
            }
            // Requires the line count to reach the index plus a pooled margin before reading the
            // line at that index; otherwise, or when record is null, execution falls through to
            // the throw.
            if (record != null && ListCountCall.Invoke(record.Lines) >= num + ConstantPool.Get(2004))
            {
                return ListItemCall.Invoke(record.Lines, num);
            }
            object[] details = new object[ConstantPool.Get(2008)];
            details[ConstantPool.Get(2012)] = StringPool.Get(8046);
            details[ConstantPool.Get(2016)] = num;
            details[ConstantPool.Get(2020)] = StringPool.Get(8071);
            details[ConstantPool.Get(2024)] = parameters;
            throw CreateExceptionCall.Invoke(ConcatObjectsCall.Invoke(details));
        }
        /// <summary>
        /// Runs a three-step exchange: an opening frame carrying a pooled text, a second command
        /// frame, then a DataFrame holding bytes from the system cryptographic random generator.
        /// Each reply must carry its expected status or a distinct error is thrown. The first step
        /// uses the same frame type, parameter key and expected status as the opening of
        /// ProgramImage.
        /// </summary>
        private void SendRandomChallenge()
        {
            Mboot.ScriptCommandFrame scriptCommandFrame = null;
            Mboot.ScriptCommandFrame scriptCommandFrame2 = null;
            DataFrame dataFrame = null;
            string text = StringPool.Get(2787);
            this.LogMessage(Concat2Call.Invoke(StringPool.Get(8122), text));
            // The buffer length is pooled; GetBytes fills the whole array, and the generator is
            // disposed by the using block.
            byte[] array = new byte[ConstantPool.Get(2028)];
            using (RandomNumberGenerator generator = RandomNumberGenerator.Create())
            {
                generator.GetBytes(array);
            }
            scriptCommandFrame = CommandFrames.Create(StringPool.Get(503));
            scriptCommandFrame.SetParameter(StringPool.Get(556), text);
            scriptCommandFrame2 = this.SendFrame(scriptCommandFrame);
            if (scriptCommandFrame2 == null)
            {
                throw CreateExceptionCall.Invoke(StringPool.Get(8187));
            }
            if (!StatusEqualsCall.Invoke(SingletonHolder13.Invoke(scriptCommandFrame2), StringPool.Get(648)))
            {
                throw CreateExceptionCall.Invoke(StringPool.Get(677));
            }
            scriptCommandFrame = CommandFrames.Create(StringPool.Get(1076));
            scriptCommandFrame2 = this.SendFrame(scriptCommandFrame);
            if (scriptCommandFrame2 == null)
            {
                throw CreateExceptionCall.Invoke(StringPool.Get(1135));
            }
            if (!StatusEqualsCall.Invoke(SingletonHolder13.Invoke(scriptCommandFrame2), StringPool.Get(648)))
            {
                throw CreateExceptionCall.Invoke(StringPool.Get(1210));
            }
            dataFrame = new DataFrame((byte)ConstantPool.Get(2032), (uint)ConstantPool.Get(2036), array, ConstantPool.Get(2040) != 0);
            scriptCommandFrame2 = this.SendFrame(dataFrame);
            if (scriptCommandFrame2 == null)
            {
                throw CreateExceptionCall.Invoke(StringPool.Get(4177));
            }
            // The data frame expects a different status string from the two command frames before
            // it.
            if (!StatusEqualsCall.Invoke(SingletonHolder13.Invoke(scriptCommandFrame2), StringPool.Get(1332)))
            {
                throw CreateExceptionCall.Invoke(StringPool.Get(4252));
            }
        }
        /// <summary>
        /// Delegates with a pooled default block count. That value picks the branch in the overload
        /// below.
        /// </summary>
        private void ProgramImage(string parameters)
        {
            this.ProgramImage(parameters, (uint)ConstantPool.Get(2044));
        }
        /// <summary>
        /// Opens a session by sending the head of parameters, then branches on blockCount. Zero
        /// sends a single follow-up frame. Non-zero first announces blockCount times a pooled
        /// factor to each node index below activeNode, then sends the follow-up with a size and a
        /// text built from the head, then announces chunkSize to each node. A node reply with the
        /// pooled status and matching parameter ends that loop early; the same status with any
        /// other parameter value throws.
        /// </summary>
        private void ProgramImage(string parameters, uint blockCount)
        {
            Mboot.ScriptCommandFrame scriptCommandFrame = null;
            Mboot.ScriptCommandFrame scriptCommandFrame2 = null;
            string text = string.Empty;
            string text2 = string.Empty;
            this.SplitCommand(parameters, ref text, ref text2);
            this.LogMessage(Concat2Call.Invoke(StringPool.Get(8268), text));
            scriptCommandFrame = CommandFrames.Create(StringPool.Get(503));
            scriptCommandFrame.SetParameter(StringPool.Get(556), text);
            scriptCommandFrame2 = this.SendFrame(scriptCommandFrame);
            if (scriptCommandFrame2 == null)
            {
                throw CreateExceptionCall.Invoke(StringPool.Get(8329));
            }
            if (!StatusEqualsCall.Invoke(SingletonHolder13.Invoke(scriptCommandFrame2), StringPool.Get(648)))
            {
                throw CreateExceptionCall.Invoke(StringPool.Get(8477));
            }
            if (blockCount == 0u)
            {
                scriptCommandFrame = CommandFrames.Create(StringPool.Get(8596));
                scriptCommandFrame2 = this.SendFrame(scriptCommandFrame);
                if (scriptCommandFrame2 == null)
                {
                    throw CreateExceptionCall.Invoke(StringPool.Get(8629));
                }
                if (!StatusEqualsCall.Invoke(SingletonHolder13.Invoke(scriptCommandFrame2), StringPool.Get(648)))
                {
                    throw CreateExceptionCall.Invoke(StringPool.Get(8756));
                }
            }
            else
            {
                // Node indices are bytes, starting at a pooled value and advancing by a pooled
                // step while below activeNode. Replies whose status is not the special one simply
                // move on to the next node.
                for (byte b = (byte)ConstantPool.Get(2048); b < this.activeNode; b = (byte)(b + ConstantPool.Get(2056)))
                {
                    scriptCommandFrame = CommandFrames.Create(StringPool.Get(8855));
                    Mboot.ScriptCommandFrame frame = scriptCommandFrame;
                    string name = StringPool.Get(8922);
                    // The product is computed in uint; in the default unchecked context a large
                    // blockCount wraps instead of throwing.
                    uint value = blockCount * (uint)ConstantPool.Get(2052);
                    frame.SetParameter(name, UInt32ToStringCall.Invoke(ref value));
                    scriptCommandFrame2 = this.SendFrame(scriptCommandFrame, b);
                    if (scriptCommandFrame2 == null)
                    {
                        throw CreateExceptionCall.Invoke(StringPool.Get(8937));
                    }
                    if (StatusEqualsCall.Invoke(SingletonHolder13.Invoke(scriptCommandFrame2), StringPool.Get(3157)))
                    {
                        if (TextEqualsCall.Invoke(scriptCommandFrame2.GetParameter(StringPool.Get(3192)), StringPool.Get(9099)))
                        {
                            this.LogMessage(StringPool.Get(9104));
                            break;
                        }
                        throw CreateExceptionCall.Invoke(StringPool.Get(9175));
                    }
                }
                scriptCommandFrame = CommandFrames.Create(StringPool.Get(8596));
                // This size is computed in int and cast back to uint, so it wraps the same way for
                // large counts. The text sent with it is a pooled prefix joined to the head.
                scriptCommandFrame2 = this.SendFrame(scriptCommandFrame, (uint)((int)blockCount * ConstantPool.Get(2060)), Concat2Call.Invoke(StringPool.Get(9309), text));
                if (scriptCommandFrame2 == null)
                {
                    throw CreateExceptionCall.Invoke(StringPool.Get(8629));
                }
                if (!StatusEqualsCall.Invoke(SingletonHolder13.Invoke(scriptCommandFrame2), StringPool.Get(648)))
                {
                    throw CreateExceptionCall.Invoke(StringPool.Get(8756));
                }
            }
            if (blockCount != 0u)
            {
                // Sends chunkSize to every node. The early-exit case returns from the method
                // rather than just breaking the loop.
                for (byte b2 = (byte)ConstantPool.Get(2064); b2 < this.activeNode; b2 = (byte)(b2 + ConstantPool.Get(2068)))
                {
                    scriptCommandFrame = CommandFrames.Create(StringPool.Get(8855));
                    scriptCommandFrame.SetParameter(StringPool.Get(8922), Int32ToStringCall.Invoke(ref this.chunkSize));
                    scriptCommandFrame2 = this.SendFrame(scriptCommandFrame, b2);
                    if (scriptCommandFrame2 == null)
                    {
                        throw CreateExceptionCall.Invoke(StringPool.Get(8937));
                    }
                    if (StatusEqualsCall.Invoke(SingletonHolder13.Invoke(scriptCommandFrame2), StringPool.Get(3157)))
                    {
                        if (TextEqualsCall.Invoke(scriptCommandFrame2.GetParameter(StringPool.Get(3192)), StringPool.Get(9099)))
                        {
                            this.LogMessage(StringPool.Get(9104));
                            return;
                        }
                        throw CreateExceptionCall.Invoke(StringPool.Get(9175));
                    }
                }
            }
        }
        /// <summary>
        /// A path containing the pooled marker is passed, after being cut at the marker's position,
        /// to DeleteRecursive with a pooled flag, and a false result throws. Any other path is
        /// deleted as a single file, whose errors propagate.
        /// </summary>
        private void DeletePath(string parameters)
        {
            this.LogMessage(Concat3Call.Invoke(StringPool.Get(9366), parameters, StringPool.Get(400)));
            if (ContainsCall.Invoke(parameters, StringPool.Get(9395)))
            {
                if (!this.DeleteRecursive(SingletonHolder31.Invoke(parameters, FindTextCall.Invoke(parameters, StringPool.Get(9395))), ConstantPool.Get(2072) != 0))
                {
                    throw CreateExceptionCall.Invoke(Concat3Call.Invoke(StringPool.Get(9398), parameters, StringPool.Get(400)));
                }
            }
            else
            {
                this.DeleteFile(parameters);
            }
        }
        /// <summary>
        /// Same recursive delete as DeletePath, but on the whole path and with its own pooled flag
        /// value.
        /// </summary>
        private void DeleteDirectoryTree(string parameters)
        {
            if (!this.DeleteRecursive(parameters, ConstantPool.Get(2076) != 0))
            {
                throw CreateExceptionCall.Invoke(Concat3Call.Invoke(StringPool.Get(9445), parameters, StringPool.Get(400)));
            }
        }
        /// <summary>
        /// Tries RunScriptCore once. If that throws, the message is logged, every parent folder in
        /// the tail of parameters that is missing on the device is created, and the run is retried.
        /// An exception from the retry is not caught here. A missing separator throws before any
        /// attempt, as in SplitCommand.
        /// </summary>
        private void RunScriptWithPath(byte[] data, string parameters, string argument)
        {
            string text = string.Empty;
            int num = IndexOfTextCall.Invoke(parameters, StringPool.Get(3651));
            if (num == ConstantPool.Get(2080))
            {
                throw CreateExceptionCall.Invoke(StringPool.Get(3654));
            }
            if (!EndsWithCall.Invoke(parameters, StringPool.Get(3651)))
            {
                // The tail is left empty when parameters end with the separator; the folder step
                // below depends on this value.
                text = SubstringFromCall.Invoke(parameters, num + ConstantPool.Get(2084));
            }
            try
            {
                this.RunScriptCore(data, parameters, argument);
                return;
            }
            catch (Exception ex)
            {
                this.LogMessage(ExceptionMessageCall.Invoke(ex));
            }
            if (SingletonHolder12.Invoke(text, ""))
            {
                string[] array;
                bool[] missing;
                string value;
                char[] separator = new char[ConstantPool.Get(2088)];
                separator[ConstantPool.Get(2092)] = (char)ConstantPool.Get(2096);
                // Splits the tail into parts and copies all but a pooled number of trailing parts
                // into folders, keeping the leading ones.
                array = SingletonHolder11.Invoke(text, separator, (StringSplitOptions)ConstantPool.Get(2100));
                string[] folders = new string[array.Length - ConstantPool.Get(2104)];
                ArrayCopyCall.Invoke(array, folders, folders.Length);
                missing = new bool[folders.Length];
                for (int j = ConstantPool.Get(2108); j < missing.Length; j += ConstantPool.Get(2116))
                {
                    missing[j] = (ConstantPool.Get(2112) != 0);
                }
                // Walks from the longest prefix toward shorter ones, each built with the pooled
                // separator before and after every part, and stops at the first that exists. Each
                // level that does not exist on the way gets its flag set, so only the deeper,
                // missing levels are marked.
                for (int k = folders.Length; k > ConstantPool.Get(2140); k -= ConstantPool.Get(2136))
                {
                    value = StringPool.Get(4616);
                    for (int i = ConstantPool.Get(2120); i < k; i += ConstantPool.Get(2124))
                    {
                        value = Concat3Call.Invoke(value, folders[i], StringPool.Get(4616));
                    }
                    if (this.PathExists(value))
                    {
                        break;
                    }
                    missing[k - ConstantPool.Get(2128)] = (ConstantPool.Get(2132) != 0);
                }
                // Rebuilds prefixes from short to long and creates each flagged level in that
                // order, so a parent always exists before its child is created.
                for (int m = ConstantPool.Get(2144); m < folders.Length; m += ConstantPool.Get(2160))
                {
                    value = StringPool.Get(4616);
                    for (int l = ConstantPool.Get(2148); l < m + ConstantPool.Get(2156); l += ConstantPool.Get(2152))
                    {
                        value = Concat3Call.Invoke(value, folders[l], StringPool.Get(4616));
                    }
                    if (missing[m])
                    {
                        this.CreateDirectory(value);
                        this.LogMessage(Concat2Call.Invoke(StringPool.Get(9494), value));
                    }
                }
            }
            this.RunScriptCore(data, parameters, argument);
        }
        /// <summary>
        /// Sends a delete frame with the encoded path plus a pooled suffix. Only the pooled success
        /// status returns normally. The second known status throws a message naming the path, and
        /// any other status throws a generic error.
        /// </summary>
        private void DeleteFile(string path)
        {
            Mboot.ScriptCommandFrame scriptCommandFrame = null;
            Mboot.ScriptCommandFrame scriptCommandFrame2 = null;
            scriptCommandFrame = CommandFrames.Create(StringPool.Get(9525));
            scriptCommandFrame.SetParameter(StringPool.Get(3800), Concat2Call.Invoke(EncodePathCall.Invoke(path), StringPool.Get(9564)));
            scriptCommandFrame2 = this.SendFrame(scriptCommandFrame);
            if (scriptCommandFrame2 == null)
            {
                throw CreateExceptionCall.Invoke(StringPool.Get(5681));
            }
            if (!StatusEqualsCall.Invoke(SingletonHolder13.Invoke(scriptCommandFrame2), StringPool.Get(648)) && !StatusEqualsCall.Invoke(SingletonHolder13.Invoke(scriptCommandFrame2), StringPool.Get(3157)))
            {
                throw CreateExceptionCall.Invoke(StringPool.Get(5753));
            }
            if (!StatusEqualsCall.Invoke(SingletonHolder13.Invoke(scriptCommandFrame2), StringPool.Get(648)))
            {
                throw CreateExceptionCall.Invoke(Concat2Call.Invoke(StringPool.Get(9567), path));
            }
        }
        /// <summary>
        /// Caches device properties per activeNode in propertyCache. On a miss it sends a query and
        /// stores a DeviceProperties built from the reply only when the reply carries the expected
        /// status; otherwise it throws and stores nothing. A cached entry is reused from then on,
        /// with no query sent again.
        /// </summary>
        private DeviceProperties GetDeviceProperties()
        {
            if (TableGetCall.Invoke(this.propertyCache, this.activeNode) != null)
            {
                return (DeviceProperties)TableGetCall.Invoke(this.propertyCache, this.activeNode);
            }
            Mboot.ScriptCommandFrame scriptCommandFrame = this.SendFrame(CommandFrames.Create(StringPool.Get(2355)));
            if (StatusEqualsCall.Invoke(SingletonHolder13.Invoke(scriptCommandFrame), StringPool.Get(2467)))
            {
                SingletonHolder02.Invoke(this.propertyCache, this.activeNode, new DeviceProperties(scriptCommandFrame));
                return (DeviceProperties)TableGetCall.Invoke(this.propertyCache, this.activeNode);
            }
            throw CreateExceptionCall.Invoke(StringPool.Get(9602));
        }
        /// <summary>
        /// Both ID reads share the cached properties, so only the first call for a node reaches the
        /// device.
        /// </summary>
        private ushort ReadIdWord()
        {
            return ToUInt16Call.Invoke(this.GetDeviceProperties().WordField);
        }
        private byte ReadIdByte()
        {
            return ToByteCall.Invoke(this.GetDeviceProperties().ByteField);
        }
        /// <summary>
        /// Same request pattern as DeleteFile: the encoded path plus suffix goes under the path key
        /// shared with CreateDirectory and GetEntryName, and only the success status is accepted.
        /// </summary>
        private void RemoveDirectory(string path)
        {
            Mboot.ScriptCommandFrame scriptCommandFrame = null;
            Mboot.ScriptCommandFrame scriptCommandFrame2 = null;
            scriptCommandFrame = CommandFrames.Create(StringPool.Get(9651));
            scriptCommandFrame.SetParameter(StringPool.Get(9694), Concat2Call.Invoke(EncodePathCall.Invoke(path), StringPool.Get(9564)));
            scriptCommandFrame2 = this.SendFrame(scriptCommandFrame);
            if (scriptCommandFrame2 == null)
            {
                throw CreateExceptionCall.Invoke(StringPool.Get(5681));
            }
            if (!StatusEqualsCall.Invoke(SingletonHolder13.Invoke(scriptCommandFrame2), StringPool.Get(648)))
            {
                throw CreateExceptionCall.Invoke(Concat2Call.Invoke(StringPool.Get(9711), path));
            }
        }
        /// <summary>
        /// Same as RemoveDirectory except for the command type and the error text.
        /// </summary>
        private void CreateDirectory(string path)
        {
            Mboot.ScriptCommandFrame scriptCommandFrame = null;
            Mboot.ScriptCommandFrame scriptCommandFrame2 = null;
            scriptCommandFrame = CommandFrames.Create(StringPool.Get(9766));
            scriptCommandFrame.SetParameter(StringPool.Get(9694), Concat2Call.Invoke(EncodePathCall.Invoke(path), StringPool.Get(9564)));
            scriptCommandFrame2 = this.SendFrame(scriptCommandFrame);
            if (scriptCommandFrame2 == null)
            {
                throw CreateExceptionCall.Invoke(StringPool.Get(5681));
            }
            if (!StatusEqualsCall.Invoke(SingletonHolder13.Invoke(scriptCommandFrame2), StringPool.Get(648)))
            {
                throw CreateExceptionCall.Invoke(Concat2Call.Invoke(StringPool.Get(9809), path));
            }
        }
        /// <summary>
        /// Uses the path key that GetEntryInfo also uses, which differs from the key used by the
        /// directory commands.
        /// </summary>
        private void SendPathCommand(string path)
        {
            Mboot.ScriptCommandFrame scriptCommandFrame = null;
            Mboot.ScriptCommandFrame scriptCommandFrame2 = null;
            scriptCommandFrame = CommandFrames.Create(StringPool.Get(9860));
            scriptCommandFrame.SetParameter(StringPool.Get(9905), Concat2Call.Invoke(EncodePathCall.Invoke(path), StringPool.Get(9564)));
            scriptCommandFrame2 = this.SendFrame(scriptCommandFrame);
            if (scriptCommandFrame2 == null)
            {
                throw CreateExceptionCall.Invoke(StringPool.Get(5681));
            }
            if (!StatusEqualsCall.Invoke(SingletonHolder13.Invoke(scriptCommandFrame2), StringPool.Get(648)))
            {
                throw CreateExceptionCall.Invoke(Concat2Call.Invoke(StringPool.Get(9924), path));
            }
        }
        /// <summary>
        /// Asks the device for the entry at the given index inside path. The reply returns the name
        /// under the same key the request used for the index. Any status other than the expected
        /// one throws, and ListEntries and PathExists depend on that exception to detect the end of
        /// a directory.
        /// </summary>
        private string GetEntryName(string path, uint index)
        {
            Mboot.ScriptCommandFrame scriptCommandFrame = null;
            Mboot.ScriptCommandFrame scriptCommandFrame2 = null;
            scriptCommandFrame = CommandFrames.Create(StringPool.Get(9959));
            scriptCommandFrame.SetParameter(StringPool.Get(9998), UInt32ToStringCall.Invoke(ref index));
            scriptCommandFrame.SetParameter(StringPool.Get(9694), Concat2Call.Invoke(EncodePathCall.Invoke(path), StringPool.Get(9564)));
            scriptCommandFrame2 = this.SendFrame(scriptCommandFrame);
            if (scriptCommandFrame2 == null)
            {
                throw CreateExceptionCall.Invoke(StringPool.Get(5681));
            }
            if (StatusEqualsCall.Invoke(SingletonHolder13.Invoke(scriptCommandFrame2), StringPool.Get(10009)))
            {
                return scriptCommandFrame2.GetParameter(StringPool.Get(9998));
            }
            throw CreateExceptionCall.Invoke(StringPool.Get(10050));
        }
        /// <summary>
        /// Returns four unsigned values parsed from named reply parameters, each stored at a pooled
        /// slot of an array of pooled length. A missing or non-numeric parameter makes the parse
        /// throw, and that exception propagates.
        /// </summary>
        private uint[] GetEntryInfo(string path)
        {
            Mboot.ScriptCommandFrame scriptCommandFrame = null;
            Mboot.ScriptCommandFrame scriptCommandFrame2 = null;
            uint[] array = new uint[ConstantPool.Get(2164)];
            scriptCommandFrame = CommandFrames.Create(StringPool.Get(10115));
            scriptCommandFrame.SetParameter(StringPool.Get(9905), Concat2Call.Invoke(EncodePathCall.Invoke(path), StringPool.Get(9564)));
            scriptCommandFrame2 = this.SendFrame(scriptCommandFrame);
            if (scriptCommandFrame2 == null)
            {
                throw CreateExceptionCall.Invoke(StringPool.Get(5681));
            }
            if (StatusEqualsCall.Invoke(SingletonHolder13.Invoke(scriptCommandFrame2), StringPool.Get(10164)))
            {
                array[ConstantPool.Get(2168)] = ParseUInt32Call.Invoke(scriptCommandFrame2.GetParameter(StringPool.Get(10215)));
                array[ConstantPool.Get(2172)] = ParseUInt32Call.Invoke(scriptCommandFrame2.GetParameter(StringPool.Get(10226)));
                array[ConstantPool.Get(2176)] = ParseUInt32Call.Invoke(scriptCommandFrame2.GetParameter(StringPool.Get(10235)));
                array[ConstantPool.Get(2180)] = ParseUInt32Call.Invoke(scriptCommandFrame2.GetParameter(StringPool.Get(10244)));
                return array;
            }
            throw CreateExceptionCall.Invoke(StringPool.Get(10265));
        }
        /// <summary>
        /// Each of the four single-value getters sends its own full info request and keeps only one
        /// slot of the result.
        /// </summary>
        private uint GetInfoFirst(string path)
        {
            uint[] array = this.GetEntryInfo(path);
            return array[ConstantPool.Get(2184)];
        }
        private uint GetInfoSecond(string path)
        {
            uint[] array = this.GetEntryInfo(path);
            return array[ConstantPool.Get(2188)];
        }
        public uint BlockSize
        {
            get
            {
                return this.blockSize;
            }
        }
        public uint BufferSize
        {
            get
            {
                return this.bufferSize;
            }
        }
        private uint GetInfoThird(string path)
        {
            uint[] array = this.GetEntryInfo(path);
            return array[ConstantPool.Get(2192)];
        }
        private uint GetInfoFourth(string path)
        {
            uint[] array = this.GetEntryInfo(path);
            return array[ConstantPool.Get(2196)];
        }
        /// <summary>
        /// With the pooled marker in the path, splits it at the last separator into a name and a
        /// parent, then scans parent entries by index up to a pooled bound. It returns the pooled
        /// true value when a normalized entry name contains the name, so partial matches also
        /// count. Without the marker, reading entry zero-index of the path itself is the test. Any
        /// exception, including the one GetEntryName throws past the last entry, is logged and
        /// yields the final pooled result.
        /// </summary>
        private bool PathExists(string path)
        {
            if (ContainsCall.Invoke(path, StringPool.Get(400)))
            {
                try
                {
                    string input = SliceCall.Invoke(path, LastIndexOfCharCall.Invoke(path, (char)ConstantPool.Get(2200)), LengthCall.Invoke(path) - LastIndexOfCharCall.Invoke(path, (char)ConstantPool.Get(2204)));
                    string value = SliceCall.Invoke(path, ConstantPool.Get(2208), LastIndexOfCharCall.Invoke(path, (char)ConstantPool.Get(2212)) + ConstantPool.Get(2216));
                    for (uint num = (uint)ConstantPool.Get(2220); num < (uint)ConstantPool.Get(2232); num += (uint)ConstantPool.Get(2228))
                    {
                        if (ContainsCall.Invoke(NormalizeCall.Invoke(this.GetEntryName(value, num)), input))
                        {
                            return ConstantPool.Get(2224) != 0;
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.LogMessage(ExceptionMessageCall.Invoke(ex));
                }
            }
            else
            {
                try
                {
                    this.GetEntryName(path, (uint)ConstantPool.Get(2236));
                    return ConstantPool.Get(2240) != 0;
                }
                catch (Exception ex2)
                {
                    this.LogMessage(ExceptionMessageCall.Invoke(ex2));
                }
            }
            return ConstantPool.Get(2244) != 0;
        }
        /// <summary>
        /// Splits parameters into a label, an optional bus, an optional device and an optional
        /// vendor ID (each parsed only when the array is long enough), sets them as a target
        /// override and runs the script file named by a pooled field. A parse failure throws before
        /// the try, so no override is set in that case.
        /// </summary>
        private void RunScriptOnTarget(string parameters)
        {
            this.LogMessage(SingletonHolder25.Invoke(StringPool.Get(10314), parameters));
            string input = parameters;
            char[] separator = new char[ConstantPool.Get(2248)];
            separator[ConstantPool.Get(2252)] = (char)ConstantPool.Get(2256);
            string[] array = SplitCall.Invoke(input, separator);
            ushort? vendorId = default(ushort?);
            byte? deviceId = default(byte?);
            byte? deviceId2 = default(byte?);
            string text = null;
            if (array.Length > ConstantPool.Get(2260))
            {
                text = array[ConstantPool.Get(2264)];
            }
            if (array.Length > ConstantPool.Get(2268))
            {
                InitNullableByteCall.Invoke(ref deviceId2, ParseByteCall.Invoke(array[ConstantPool.Get(2272)]));
            }
            if (array.Length > ConstantPool.Get(2276))
            {
                InitNullableByteCall.Invoke(ref deviceId, ParseByteCall.Invoke(array[ConstantPool.Get(2280)]));
            }
            if (array.Length > ConstantPool.Get(2284))
            {
                InitNullableUInt16Call.Invoke(ref vendorId, ParseUInt16Call.Invoke(array[ConstantPool.Get(2288)]));
            }
            try
            {
                this.SetTargetOverride(deviceId2, deviceId, vendorId);
                string format = StringPool.Get(10387);
                object[] args = new object[ConstantPool.Get(2292)];
                args[ConstantPool.Get(2296)] = text;
                args[ConstantPool.Get(2300)] = this.overrideBus;
                args[ConstantPool.Get(2304)] = this.overrideDevice;
                args[ConstantPool.Get(2308)] = this.overrideVendor;
                this.LogMessage(FormatCall.Invoke(format, args));
                bool flag;
                this.RunScriptFile(array[ConstantPool.Get(2312)], out flag);
            }
            finally
            {
                // Clears the override even when the script throws, so later commands do not
                // inherit this target.
                this.SetTargetOverride(null, null, null);
            }
        }
        /// <summary>
        /// Fills entries with names read by index up to a pooled bound. The loop normally ends when
        /// GetEntryName throws; that exception is logged, not rethrown, so callers receive every
        /// entry read before the failure. Each log line reads the list at position num, which
        /// assumes the list position matches the index.
        /// </summary>
        private void ListEntries(string path, ref List<string> entries)
        {
            this.LogMessage(Concat3Call.Invoke(StringPool.Get(10593), path, StringPool.Get(400)));
            entries = NewListCall.Invoke();
            try
            {
                for (uint num = (uint)ConstantPool.Get(2316); num < (uint)ConstantPool.Get(2324); num += (uint)ConstantPool.Get(2320))
                {
                    ListAddCall.Invoke(entries, this.GetEntryName(path, num));
                    this.LogMessage(Concat2Call.Invoke(StringPool.Get(10664), ListItemCall.Invoke(entries, (int)num)));
                }
            }
            catch (Exception ex)
            {
                this.LogMessage(ExceptionMessageCall.Invoke(ex));
            }
        }
        /// <summary>
        /// Deletes the files listed under path and, unless keepDirectories is set, recurses into
        /// subdirectories and then removes path itself. With keepDirectories set, subdirectories
        /// are skipped entirely, so only the files directly under path are deleted. The first
        /// failure in recursion, file delete or directory removal returns a pooled result instead
        /// of throwing.
        /// </summary>
        private bool DeleteRecursive(string path, bool keepDirectories)
        {
            List<string> list = null;
            this.ListEntries(path, ref list);
            int i = ConstantPool.Get(2328);
            while (i < ListCountCall.Invoke(list))
            {
                string text = string.Empty;
                // Rebuilds the entry name from a pooled number of leading characters, dropping
                // each occurrence of one pooled character.
                for (int j = ConstantPool.Get(2332); j < ConstantPool.Get(2344); j += ConstantPool.Get(2340))
                {
                    if (CharAtCall.Invoke(ListItemCall.Invoke(list, i), j) != ConstantPool.Get(2336))
                    {
                        text = ConcatObjectCall.Invoke(text, CharAtCall.Invoke(ListItemCall.Invoke(list, i), j));
                    }
                }
                // Entries containing the pooled marker are treated as directories. Child paths are
                // joined and then have one pooled substring replaced by the separator used
                // elsewhere for paths.
                if (ContainsCall.Invoke(ListItemCall.Invoke(list, i), StringPool.Get(10689)))
                {
                    if (!keepDirectories)
                    {
                        if (!this.DeleteRecursive(ReplaceCall.Invoke(JoinCall.Invoke(path, text), StringPool.Get(10696), StringPool.Get(4616)), keepDirectories))
                        {
                            return ConstantPool.Get(2348) != 0;
                        }
                    }
                }
                else
                {
                    try
                    {
                        this.DeleteFile(ReplaceCall.Invoke(JoinCall.Invoke(path, text), StringPool.Get(10696), StringPool.Get(4616)));
                    }
                    catch (Exception ex)
                    {
                        this.LogMessage(ExceptionMessageCall.Invoke(ex));
                        return ConstantPool.Get(2352) != 0;
                    }
                }
                i += ConstantPool.Get(2356);
            }
            if (keepDirectories)
            {
                return ConstantPool.Get(2360) != 0;
            }
            try
            {
                this.RemoveDirectory(path);
                return ConstantPool.Get(2364) != 0;
            }
            catch (Exception ex2)
            {
                this.LogMessage(ExceptionMessageCall.Invoke(ex2));
            }
            return ConstantPool.Get(2368) != 0;
        }
        /// <summary>
        /// Splits at the first pooled separator. head is the text before it; tail is the text
        /// starting a pooled offset past the separator's index, left empty when the separator ends
        /// the string. A missing separator throws, so callers can rely on head being set.
        /// </summary>
        private void SplitCommand(string parameters, ref string head, ref string tail)
        {
            head = string.Empty;
            tail = string.Empty;
            int num = IndexOfTextCall.Invoke(parameters, StringPool.Get(3651));
            if (num == ConstantPool.Get(2372))
            {
                throw CreateExceptionCall.Invoke(StringPool.Get(3654));
            }
            head = SubstringCall.Invoke(parameters, ConstantPool.Get(2376), num);
            if (!EndsWithCall.Invoke(parameters, StringPool.Get(3651)))
            {
                tail = SubstringFromCall.Invoke(parameters, num + ConstantPool.Get(2380));
            }
        }
        /// <summary>
        /// Both message handlers forward text to LogMessage; they are subscribed in the
        /// ExecuteCommand script case and in ReadRecord.
        /// </summary>
        private void OnExecutorMessage(object sender, string message)
        {
            this.LogMessage(message);
        }
        private void OnReaderMessage(object sender, string message)
        {
            this.LogMessage(message);
        }
        /// <summary>
        /// Discards every log call and returns empty strings from both formatters. It is the
        /// default sink before a constructor sets one.
        /// </summary>
        public class NullLogSink : ILogSink, IMessageSink, IExceptionFormatter
        {
            public NullLogSink()
            {
            }
            public void Log(string message, LogLevel level)
            {
            }
            public string FormatMessage(string message)
            {
                return string.Empty;
            }
            public string FormatError(Exception exception)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Exposes connection state and version text held in fields that this class never writes.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return this.isConnected;
            }
        }
        public string Version
        {
            get
            {
                return this.version;
            }
        }
    }
}
