/*
 * Turns one fixed-layout fault record from a drive into typed fields, then into a group of
 * name/value display items. The constructor walks the byte list with a running offset: a 4-byte
 * header, 60 bytes of text, an 8-byte time stamp, 32 bytes of event data, an 8-byte storage date
 * and four little-endian trailer fields. BuildFaultItems reads those fields afterwards. It also
 * uses FaultDef, which must be set after construction for a fault name to be looked up through
 * GetFaultName.
 */
namespace GalbeVan
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;

    using App;

    using FileHandler;

    using GalbeVan.DeviceTexts;

    /// <summary>
    /// Holds one decoded fault record; all fields except FaultDef are filled once by the
    /// constructor.
    /// </summary>
    [Serializable()]
    public class V20Fault
    {
        /// <summary>
        /// Liste der Fehlerdefinitionen
        /// </summary>
        public DataTable FaultDef { get; set; }

        /// <summary>
        /// Byte 0
        /// </summary>
        public byte Fcode { get; set; }

        /// <summary>
        /// Byte 1
        /// </summary>
        public byte Fclass { get; set; }

        /// <summary>
        /// Byte 2
        /// </summary>
        public StatusFlags Ftype { get; set; }

        /// <summary>
        /// Byte3
        /// </summary>
        public byte Fcounter { get; set; }

        /// <summary>
        /// Text des Fehlers, von Byte 4 bis Byte 63
        /// </summary>
        public string FaultText { get; set; }

        /// <summary>
        /// Zeit, von Byte 64 bis Byte 71
        /// </summary>
        public TimeStamp time { get; set; }

        /// <summary>
        /// Ereignisdaten des Fehlers, von B72 bis Byte103
        /// </summary>
        public DriveTelemetry faultEvent { get; set; }

        /// <summary>
        /// Speicherungszeitpunkt des Fehlers, von Byte 104 bis Byte 111
        /// </summary>
        public DateTimeValue faultDate { get; set; }

        /// <summary>
        /// B112-B113, spezieller Datentyp
        /// </summary>
        public ushort SpecialDataType { get; set; }

        /// <summary>
        /// B114, Nummer des Device im Device Controller
        /// </summary>
        public byte DeviceNumber { get; set; }

        /// <summary>
        /// B115-B116, spezieller Code
        /// </summary>
        public ushort SpecialCode { get; set; }

        /// <summary>
        /// B117-B118, Subfehlercode
        /// </summary>
        public ushort Subcode { get; set; }

        /// <summary>
        /// Expects at least 119 bytes (offsets 0 to 118); a shorter list makes the indexer,
        /// GetString or GetRange throw before the object is complete.
        /// </summary>
        public V20Fault(List<byte> MessageList)
        {
            // Advanced after every read, so each field's position depends on all reads before it;
            // reordering lines shifts every later field.
            int offset = 0;

            Fcode = MessageList[offset++];
            Fclass = MessageList[offset++];
            Ftype = new StatusFlags(MessageList[offset++]);
            Fcounter = MessageList[offset++];

            // Decodes exactly bytes 4 to 63 as UTF-8, whatever the list length beyond that.
            string NotCut = System.Text.Encoding.UTF8.GetString(MessageList.ToArray(), offset, 60);
            // remove the 0x00 bytes that are stuck between the letters
            FaultText = string.Empty;
            foreach (var i in NotCut)
            {
                // Each decoded character is kept unless its value cast to byte is zero.
                byte tmpd = (byte)i;
                if (tmpd != 0)
                {
                    FaultText += i;
                }
            }
            // Skips the full 60 bytes regardless of how many characters survived filtering.
            offset += 60;

            // The next three blocks hand copied sub-ranges (64–71, 72–103, 104–111) to their own
            // parsers.
            time = new TimeStamp(MessageList.GetRange(offset, 8));
            offset += 8;

            faultEvent = new DriveTelemetry(MessageList.GetRange(offset, 32));
            offset += 32;

            faultDate = new DateTimeValue(MessageList.GetRange(offset, 8));
            offset += 8;

            // Little-endian: the low byte comes first, then the high byte is shifted in, so bytes
            // 0x34, 0x12 give 0x1234 (4660).
            SpecialDataType = MessageList[offset++];
            SpecialDataType += (ushort)(MessageList[offset++] << 8);

            // Single byte at offset 114, between the two 16-bit fields.
            DeviceNumber = MessageList[offset++];

            SpecialCode = MessageList[offset++];
            SpecialCode += (ushort)(MessageList[offset++] << 8);

            Subcode = MessageList[offset++];
            Subcode += (ushort)(MessageList[offset++] << 8);
        }

        /// <summary>
        /// Always adds the code, class, type, time parts and subcode. A "Name" item is added only
        /// when FaultDef is set. The event, text and trailer items are added only when the event
        /// reports nonzero frequency and current formats.
        /// </summary>
        public ItemGroup BuildFaultItems(Drive drive)
        {
            ItemGroup result = new ItemGroup(drive, 0, 0, 0);
            if (FaultDef != null)
            {
                string FaultName = GetFaultName(this.Fcode, drive);

                //Name
                this.AddItem(result, "Name", FaultName);
                // An empty lookup result still becomes the group's default name.
                result.DefaultName = FaultName;
            }

            //Num
            this.AddItem(result, "Num", this.Fcode.ToString());

            //Bit
            this.AddItem(result, "Bit", this.Fclass.ToString());

            //Typ
            this.AddItem(result, "Typ", this.Ftype.Value.ToString());

            //Year
            this.AddItem(result, "Year", this.time.Year.ToString());

            //Day
            this.AddItem(result, "Day", this.time.Day.ToString());

            //Hour
            this.AddItem(result, "Hour", this.time.Hour.ToString());

            //Minute
            this.AddItem(result, "Minute", this.time.Minute.ToString());

            //Second
            this.AddItem(result, "Second", this.time.Second.ToString());

            //SUB
            this.AddItem(result, "SUB", this.Subcode.ToString());

            // Both formats must be nonzero; otherwise the counter, text, archive date and all
            // measured values are left out.
            if (faultEvent.FreqFormat != 0)
            {
                if (faultEvent.CurrentFormat != 0)
                {
                    //Cnt
                    this.AddItem(result, "Cnt", this.Fcounter.ToString());

                    //Fault Text
                    this.AddItem(result, "Fault Text", this.FaultText);

                    //Time Archiving
                    this.AddItem(result, "Time Archiving", faultDate.ToString());

                    //freq
                    {
                        // Raw values are fixed-point: frequency, current, power and torque carry
                        // two decimals, so FreqOut 5000 shows as 50.
                        double normalizedValue = ((double)faultEvent.FreqOut) / 100;
                        this.AddItem(result, "F", normalizedValue.ToString());
                    }

                    this.AddItem(result, "FreqFormat", faultEvent.FreqFormat.ToString());

                    //current
                    {
                        double normalizedValue = ((double)faultEvent.MotorCurrent) / 100;
                        this.AddItem(result, "C", normalizedValue.ToString());
                    }

                    this.AddItem(result, "CurrentFormat", faultEvent.CurrentFormat.ToString());

                    //Voltage
                    {
                        // Voltage carries one decimal: 4000 shows as 400.
                        double normalizedValue = ((double)faultEvent.MotorVoltage) / 10;
                        this.AddItem(result, "U", normalizedValue.ToString());
                    }

                    //Power
                    {
                        double normalizedValue = ((double)faultEvent.MotorPower) / 100;
                        this.AddItem(result, "P", normalizedValue.ToString());
                    }

                    //Torque
                    {
                        double normalizedValue = ((double)faultEvent.MotorTorque) / 100;
                        this.AddItem(result, "T", normalizedValue.ToString());
                    }

                    // These three values are shown raw, without scaling.
                    this.AddItem(result, "MCStatus", faultEvent.MCStatus.ToString());
                    this.AddItem(result, "DCVoltage", faultEvent.DCVoltage.ToString());
                    this.AddItem(result, "UnitTemperature", faultEvent.UnitTemperature.ToString());

                    this.AddItem(result, "SpecialDataType", SpecialDataType.ToString());
                    this.AddItem(result, "DeviceNumber", DeviceNumber.ToString());
                    this.AddItem(result, "SpecialCode", SpecialCode.ToString());
                }
            }

            return result;

        }

        /// <summary>
        /// Looks for a row whose "Nr" text equals the decimal fault code and resolves its
        /// "TextIndex". It returns an empty string when either column is missing, no row resolves,
        /// or FaultDef has no rows.
        /// </summary>
        private string GetFaultName(byte faultcode, Drive drive)
        {
            if (FaultDef.Columns.Contains("Nr"))
            {
                if (FaultDef.Columns.Contains("TextIndex"))
                {
                    foreach (DataRow row in FaultDef.Rows)
                    {
                        if (row["Nr"].ToString().Equals(faultcode.ToString()))
                        {
                            ushort textIndex = 0;
                            // An unparsable index leaves textIndex at 0, so that row is skipped
                            // like an explicit 0.
                            ushort.TryParse(row["TextIndex"].ToString(), out textIndex);
                            if (textIndex != 0)
                            {
                                // Any of the top four bits set selects the application text
                                // provider, keyed by the drive's micro application id; the index
                                // is offset by 0x1000, so 0x1005 asks for text 5.
                                if ((textIndex & 0xF000) != 0)
                                {
                                    IApplicationTextProvider tmp = DeviceTextManager.GetApplicationTextProvider(drive.CommunicationSettings.Info.MicroVersionInfos.MicroAppId);
                                    if (tmp != null)
                                    {
                                        return tmp.GetText(textIndex - 0x1000);
                                    }

                                    // With no application provider, the search moves on to later
                                    // rows that may carry the same number.
                                    continue;
                                }

                                // Indices without high bits go to the general provider unchanged;
                                // a null provider also falls through to the next row.
                                ITextProvider tmp2 = DeviceTextManager.GeneralTextProvider;
                                if (tmp2 != null)
                                {
                                    return tmp2.GetText(textIndex);
                                }
                            }
                        }
                    }
                }
            }

            return string.Empty;
        }



        /// <summary>
        /// Builds one row item holding two attributes: the first, under the text column, carries
        /// the identifier; the second, under the value column, carries the value. Then it appends
        /// the row to the target group, so items appear in call order.
        /// </summary>
        private void AddItem(ItemGroup target, string identifier, string value)
        {
            Item title = new Item(target.Drive, 0, 0, 0);
            ItemAttribute helper = new ItemAttribute(target.Drive, 0, 0, 0, Item.TABLE_COLUMN_NAME_TEXT);
            helper.AddElement(new AttributeValue(target.Drive, 0, 0, 0, Item.TABLE_COLUMN_NAME_TEXT, identifier));
            title.AddElement(helper);
            ItemAttribute helper2 = new ItemAttribute(target.Drive, 0, 0, 0, Item.TABLE_COLUMN_NAME_VALUE);
            helper2.AddElement(new AttributeValue(target.Drive, 0, 0, 0, Item.TABLE_COLUMN_NAME_TEXT, value));
            title.AddElement(helper2);
            target.AddElement(title);
        }
    }
}
