/*
 * Reads and writes drive values along one of two paths, picked by the drive's communication
 * protocol. On links other than TCP, a value is found by scanning an element's or attribute's
 * children for CCType and CCNumber identifiers and decoding them; an attribute of an Item whose
 * name matches a resource string is instead read by item ID through protocol cast to DataSource.
 * Over TCP, values are addressed by module, table and row, read through protocol.ReadValue, and
 * turned into strings or raw bytes by typeConverter. TryReadItems splits a list into chunks for
 * TryReadItemBatch, while name lookup and writing call protocol as a DbSettings. Most read methods
 * catch exceptions and report failure as false, some logging the message first.
 */
using CommInterfaces;
using CommUtils;
using DataLogger;
using GalbeVan;
using RendaNia;
using System;
using System.Collections.Generic;
using System.Linq;

namespace App
{
    public partial class DriveItemLoader
    {
        /// <summary>
        /// Reads the value described by the children of an element.
        /// Over serial links the value is decoded from the CCType and CCNumber children;
        /// over TCP the content is read using the element's module, table and row.
        /// </summary>
        /// <param name="targetElement"> The Element whose content is going to be read</param>
        /// <param name="o">The return value, containing the read information</param>
        /// <returns>True if the operation was successful</returns>
        public bool TryReadElementValue(Element targetElement, ref object o)
        {
            new CommSession();
            int startingTable = 0;

            try
            {
                // Any protocol other than TCP takes the identifier-decoding path and returns
                // inside this block; only TCP reaches the module/table/row read below.
                if (this.drive.CommunicationSettings.CommunicationProtocol != CommUtils.Protocol.TCP)
                {
                    // Zero marks an identifier as not found, so a child whose value converts to 0
                    // counts the same as a missing child.
                    byte CCTypeElementID = (byte)0;
                    ushort CCNumberElementID = (ushort)0;

                    List<Element> enumList = targetElement.Children;

                    //Go through every element search for CCType and CCNumber 
                    List<DriveElement> elementsOfEnum = enumList.FindAll(IsReadingElement).Cast<DriveElement>().ToList();
                    // Each matching child overwrites the earlier value, so if two children share a
                    // label the last one wins; for example, children CCType=3 and CCNumber=12 give
                    // identifiers 3 and 12.
                    foreach (DriveElement element in elementsOfEnum)
                    {
                        switch (element.Label)
                        {
                            case "CCType":
                                CCTypeElementID = Convert.ToByte(element.Value);
                                break;
                            case "CCNumber":
                                CCNumberElementID = Convert.ToUInt16(element.Value);
                                break;
                        }
                    }

                    // Both identifiers must be present and non-zero; on failure o is left as the
                    // caller passed it.
                    if (CCTypeElementID == 0 || CCNumberElementID == 0)
                    {
                        return false;
                    }

                    // Any exception from the decode, or from the Convert calls above on a value
                    // that does not fit a byte or ushort, lands in the empty catch and the method
                    // returns false.
                    o = DecodeValueOrThrow(CCTypeElementID, CCNumberElementID);

                    return true;
                }

                List<Element> ccNumberList = targetElement.Children;
                // Over TCP only the CCType child matters: its value becomes the data type code for
                // the formatted reads, and the first match ends the search.
                foreach (DriveElement element in ccNumberList.FindAll(IsReadingElementCheck).Cast<DriveElement>())
                {
                    if (element.Label.Equals("CCType"))
                    {
                        startingTable = Convert.ToInt32(element.Value);
                        break;
                    }
                }

                // Zero here means no CCType child passed the filter, or its value was 0, so
                // nothing is read.
                if (startingTable == 0)
                {
                    return false;
                }

                // The element's address fields are converted to integers; a value that cannot be
                // converted throws and the catch turns it into false.
                int module = Convert.ToInt32(targetElement.Module);
                int table = Convert.ToInt32(targetElement.Table);
                int row = Convert.ToInt32(targetElement.Row);

                // The type code decides the shape of o: a string for most types, a byte[] for
                // byte-array types, so callers must check which one they received.
                if (!typeConverter.IsByteArrayType(startingTable))
                {
                    string temp = "";
                    if (!TryReadFormattedString(module, table, row, startingTable, ref temp))
                    {
                        return false;
                    }

                    o = temp;
                    return true;
                }
                else
                {
                    byte[] bytes = null;
                    // If the byte read fails, control drops out of the try to the final return
                    // false.
                    if (TryReadFormattedData(module, table, row, startingTable, ref bytes))
                    {
                        o = bytes;
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Reads the values of the given attributes from the drive
        /// </summary>
        /// <param name="itemAttributes">The attributes to read</param>
        /// <returns>True if the operation was successful</returns>
        public bool TryReadAttributes(List<ItemAttribute> itemAttributes)
        {
            new CommSession();

            try
            {
                // Each attribute is handled on its own: a failed attribute sets success to false
                // but the loop goes on with the rest.
                if (this.drive.CommunicationSettings.CommunicationProtocol != CommUtils.Protocol.TCP)
                {
                    bool success = true;
                    foreach (ItemAttribute attribute in itemAttributes)
                    {
                        // An attribute whose lower-cased name equals resource string 7287 and
                        // whose parent is an Item is read by the item's ID; a non-positive ID
                        // skips the attribute without affecting success.
                        if (attribute.Name.ToLower() == StringResources.ReadString(7287))
                        {
                            if (attribute.Parent is Item)
                            {
                                int itemID = ((Item)attribute.Parent).ItemID;
                                if (itemID <= 0)
                                {
                                    continue;
                                }
                                object itemValue = null;
                                if (TryReadItemValue((ushort)itemID, ref itemValue))
                                {
                                    attribute.Value = itemValue;
                                    continue;
                                }
                                success = false;
                                continue;
                            }
                        }

                        // Every other attribute, including a matching name whose parent is not an
                        // Item, is decoded from its CCType and CCNumber children as in
                        // TryReadElementValue.
                        byte CCTypeElementID = (byte)0;
                        ushort CCNumberElementID = (ushort)0;

                        //Go through every element search for CCType and CCNumber 
                        foreach (DriveElement element in attribute.Children.FindAll(IsReadingElementTest).Cast<DriveElement>())
                        {
                            switch (element.Label)
                            {
                                case "CCType":
                                    CCTypeElementID = Convert.ToByte(element.Value);
                                    break;
                                case "CCNumber":
                                    CCNumberElementID = Convert.ToUInt16(element.Value);
                                    break;
                            }
                        }

                        // Unlike TryReadElementValue, a missing identifier does not skip the
                        // attribute: success becomes false and the decode below still runs with
                        // the zero value, and an exception there ends the whole call with false,
                        // leaving later attributes unset.
                        if (CCTypeElementID == 0 || CCNumberElementID == 0)
                        {
                            success = false;
                        }
                        attribute.Value = DecodeValueOrThrow(CCTypeElementID, CCNumberElementID);
                    }
                    return success;
                }

                // Exceptions on the TCP path are logged under resource string 7294 before the
                // method falls through to return false.
                try
                {
                    List<IECDataTypes> IECtypes;
                    List<byte[]> byteValues;
                    // The lists stay in step: position i of items, of the returned types and of
                    // the values all refer to itemAttributes[i], which the assignment loop below
                    // relies on.
                    List<DriveVariable> items = itemAttributes.Select(x => ToObjectAddress(x)).ToList();
                    if (!protocol.ReadValue(items, out IECtypes, out byteValues))
                    {
                        // Runs only when the batch read fails; the per-item reads fill new
                        // lists, so the counts still have to match
                        // items.Count, checked below, before any value is assigned.
                        IECtypes = new List<IECDataTypes>();
                        byteValues = new List<byte[]>();
                        foreach (DriveVariable item in items)
                        {
                            List<IECDataTypes> singleType;
                            List<byte[]> singleValue;
                            // Each single read adds exactly one entry; a failed one adds a type
                            // code taken from resource 5905 and a null value, so positions stay
                            // aligned with items.
                            if (protocol.ReadValue(new List<DriveVariable>() { item }, out singleType, out singleValue))
                            {
                                IECtypes.Add(singleType[0]);
                                byteValues.Add(singleValue[0]);
                            }
                            else
                            {
                                IECtypes.Add((IECDataTypes)ResourceReader.ReadInt32(5905));
                                byteValues.Add(null);
                            }
                        }
                    }

                    // A batch read that reports success but returns a different number of entries
                    // is rejected before any attribute is changed.
                    if (byteValues.Count != items.Count || IECtypes.Count != items.Count)
                    {
                        return false;
                    }

                    for (int count = 0; count < byteValues.Count; count++)
                    {
                        // Null entries, such as single reads that failed, leave that attribute's
                        // Value as it was, and the method still returns true.
                        if (byteValues[count] != null)
                        {
                            string value = string.Empty;
                            // Byte-array types are stored as raw bytes; other types are converted
                            // to a string, and a failed conversion stores resource string 369 in
                            // place of the value.
                            if (typeConverter.IsByteArrayType((int)IECtypes[count]))
                            {
                                itemAttributes[count].Value = byteValues[count];
                            }
                            else if (typeConverter.ToObject(byteValues[count], (int)IECtypes[count], ref value))
                            {
                                itemAttributes[count].Value = value;
                            }
                            else
                            {
                                itemAttributes[count].Value = StringResources.ReadString(369);
                            }
                        }
                    }
                    return true;
                }
                catch (Exception caught)
                {
                    WriteLog(new LogEntry(TextFormatter.FormatTitle(StringResources.ReadString(7294)) + TextFormatter.FormatDetail(caught.Message), drive.DriveName, LogEntry.LogLevel.Error));
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Reads the value stored in elementID, for COM protocol only
        /// </summary>
        /// <param name="elementID">Element ID</param>
        /// <param name="value">Element value, if found</param>
        /// <returns>True if the value was read</returns>
        public bool TryReadItemValue(ushort elementID, ref object value)
        {
            try
            {
                CommSession session = new CommSession();
                // Over TCP nothing is read and the method returns false.
                if (this.drive.CommunicationSettings.CommunicationProtocol != CommUtils.Protocol.TCP)
                {
                    byte dataType = 0;
                    byte[] dataRead = null;
                    string temp = "";

                    // The first argument comes from resource 5941 and the third is fixed at 0; if
                    // protocol is not a DataSource the cast throws and the catch logs it.
                    if (((DataSource)protocol).ReadElement((byte)ResourceReader.ReadInt32(5941), elementID, (ushort)0, ref dataType, ref dataRead))
                    {
                        if (dataRead == null)
                        {
                            return false;
                        }
                        else
                        {
                            // The bytes pass through session.Reverse before typeConverter
                            // interprets them with the dataType code returned by ReadElement; a
                            // failed conversion falls through to false.
                            dataRead = session.Reverse(dataRead);

                            if (typeConverter.ToObject(dataRead, (int)dataType, ref temp))
                            {
                                value = temp;
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The log title is resource string 7265 with its "to be replaced" placeholder
                // swapped for the element ID.
                WriteLog(new LogEntry(TextFormatter.FormatTitle(StringResources.ReadString(7265)).Replace("to be replaced", elementID.ToString()) + TextFormatter.FormatDetail(e.Message), drive.DriveName, LogEntry.LogLevel.Error));
            }
            return false;
        }

        /// <summary>
        /// Reads the values of the given items
        /// </summary>
        /// <param name="itemAttributes">The items to read</param>
        /// <param name="strings">Receives the values read</param>
        /// <returns>True if the operation was successful</returns>
        public bool TryReadItems(List<Item> itemAttributes, ref List<string> strings)
        {
            // Each Item becomes a DriveVariable from its module, table and row, in the same order,
            // and the chunked overload does the reading.
            List<DriveVariable> items = new List<DriveVariable>();
            foreach (Item i in itemAttributes)
            {
                items.Add(new DriveVariable(i.Module, i.Table, i.Row));
            }
            return TryReadItems(items, ref strings);
        }

        /// <summary>
        /// Reads the values of the given items in chunks
        /// </summary>
        /// <param name="itemAttributes">The items to read</param>
        /// <param name="strings">Receives the values read</param>
        /// <returns>True if the operation was successful</returns>
        public bool TryReadItems(List<DriveVariable> itemAttributes, ref List<string> strings)
        {
            List<IECDataTypes> dataTypes;
            // The chunk size comes from resource 5965; with 25 items and a step of 10, the loop
            // reads ranges starting at 0 and 10 with 10 items each, then shrinks step to 5 for the
            // range starting at 20.
            int step = ResourceReader.ReadInt32(5965);
            List<string> readValues = new List<string>();
            int i;

            for (i = 0; i < itemAttributes.Count; i += step)
            {
                if (itemAttributes.Count < i + step)
                {
                    step = itemAttributes.Count - i;
                }
                readValues.Clear();
                // Results are appended to strings, so its earlier contents are kept; if a chunk
                // fails, strings keeps the values of earlier chunks and the method returns false.
                if (TryReadItemBatch(itemAttributes.GetRange(i, step), out readValues, out dataTypes))
                {
                    strings.AddRange(readValues);
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the values of the given items, for TCP protocol only
        /// </summary>
        /// <param name="targetElements">The items to read</param>
        /// <param name="retValues">The values read</param>
        /// <param name="retDataTypes">The data types of the values read</param>
        /// <returns>True if the operation was successful</returns>
        public bool TryReadItemBatch(List<DriveVariable> targetElements, out List<string> retValues, out List<IECDataTypes> retDataTypes)
        {
            // Both outputs start as null, so they are null when the protocol is not TCP or an
            // exception occurs before ReadValue sets them.
            retDataTypes = null;
            retValues = null;
            try
            {
                if (this.drive.CommunicationSettings.CommunicationProtocol != CommUtils.Protocol.TCP)
                {
                    return false;
                }

                retValues = new List<string>();
                List<byte[]> byteValues;

                if (!protocol.ReadValue(targetElements, out retDataTypes, out byteValues))
                {
                    return false;
                }

                // A successful read that returns a different number of types or values than were
                // requested counts as failure.
                if (byteValues.Count != targetElements.Count || retDataTypes.Count != targetElements.Count)
                {
                    return false;
                }

                for (int count = 0; count < byteValues.Count; count++)
                {
                    string stringValue = string.Empty;
                    // Unlike TryReadAttributes, byte-array types also go through ToObject, and one
                    // failed conversion fails the whole batch, discarding the values already
                    // added.
                    if (typeConverter.ToObject(byteValues[count], (int)retDataTypes[count], ref stringValue))
                    {
                        retValues.Add(stringValue);
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                WriteLog(new LogEntry(TextFormatter.FormatTitle(StringResources.ReadString(7294)) + TextFormatter.FormatDetail(e.Message), drive.DriveName, LogEntry.LogLevel.Error));
            }

            return false;
        }

        /// <summary>
        /// Gets an item from its name.
        /// </summary>
        /// <param name="itemName">Element's name</param>
        /// <returns>The first item found; null if none</returns>
        public DriveVariable FindItemByName(string itemName)
        {
            List<DriveVariable> targetElements = new List<DriveVariable>();
            // protocol is queried as a DbSettings with a one-name list; only the first match is
            // returned, and null comes back if the lookup fails or finds nothing.
            DbSettings targetQuery = protocol;
            List<string> itemNames = new List<string>();
            itemNames.Add(itemName);

            if (targetQuery.FindByName(itemNames, out targetElements))
            {
                if (targetElements.Count > 0)
                {
                    return targetElements[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Gets an item from its name and ID.
        /// </summary>
        /// <param name="itemName">Element's name</param>
        /// <param name="ID">Element's ID</param>
        /// <returns>The first item found; null if none</returns>
        public DriveVariable FindItemByNameAndIndex(string itemName, int ID)
        {
            List<DriveVariable> targetElements = new List<DriveVariable>();
            DbSettings targetQuery = protocol;
            List<string> itemNames = new List<String>();
            itemNames.Add(itemName);
            List<int> itemIDs = new List<int>();
            itemIDs.Add(ID);

            // The name and the ID are passed as parallel one-entry lists, with null for the third
            // argument; as above, only the first match is returned.
            if (targetQuery.FindByName(itemNames, itemIDs, null, out targetElements))
            {
                if (targetElements.Count > 0)
                {
                    return targetElements[0];
                }
            }
            return null;
        }

        /// <summary>
        /// Writes a value to an item
        /// </summary>
        /// <param name="element">The item</param>
        /// <param name="writeValue">The value to write</param>
        /// <returns>True if writing succeeded</returns>
        public bool TryWriteItemValue(DriveVariable element, string writeValue)
        {
            DbSettings targetQuery = protocol;
            List<DriveVariable> targetElements = new List<DriveVariable>();
            targetElements.Add(element);
            // The variable and its value go in as parallel one-entry lists; the result is
            // WriteValue's own, with no exception handling here, so any exception reaches the
            // caller.
            return targetQuery.WriteValue(targetElements, new List<string>() { writeValue });
        }
    }
}
