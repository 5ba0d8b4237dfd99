/*
 * Keeps a process-wide table of event texts keyed by string IDs and turns an ID into display text.
 * InitDefaultDefinitions fills the table through AddDefinition. EditDefinition then changes only
 * the current text of an entry, and GetDefinitionText reads it back, adding the default text below
 * an edited one. All three work on one static list and lock that list, so they can be called from
 * several threads. FormatException either returns exception detail for a message or, with Debug
 * off, records it as a SessionDebug event and returns an empty string.
 */
using System;
using System.Collections.Generic;
using RendaNia.EventReporting;

namespace RendaNia
{

    /// <summary>
    /// Static, so the table and the two switches are shared by every caller for the whole run of
    /// the process; nothing in this class removes entries from the list.
    /// </summary>
    public static class EventDefinitionManager
    {


        /// <summary>
        /// Definitions in insertion order. AddDefinition and EditDefinition update a matching entry
        /// before appending, so as long as entries come only through them each ID occurs at most
        /// once. The list itself is the lock object for every access below.
        /// </summary>
        static List<EventDefinition> EventDefinitions = new List<EventDefinition>();

        /// <summary>
        /// IDs of the definitions that callers name through a constant.
        /// </summary>
        public static class DefinitionKey
        {
            /// <summary>
            /// Each constant equals an ID registered in InitDefaultDefinitions, so
            /// GetDefinitionText(DefinitionKey.MCC3) finds the "ConvPair Error" entry; a constant
            /// without a matching entry would get the not-found text instead.
            /// </summary>
            public const string MCC3 = "MCC3";
            public const string US2 = "US2";
        }

        /// <summary>
        /// When true, FormatException returns exception detail to be appended to a message; when
        /// false it sends the detail to the event log instead. This field and ShowEventIDs are read
        /// without taking the lock.
        /// </summary>
        public static bool Debug = false;
        /// <summary>
        /// When true, GetDefinitionText puts the ID before the text, e.g. "MAIN22 Error", and
        /// leaves out the default text even for edited entries.
        /// </summary>
        public static bool ShowEventIDs = false;

        /// <summary>
        /// Registers each built-in text through AddDefinition. Because AddDefinition replaces a
        /// matching entry whole, calling this again, or after EditDefinition, resets each listed ID
        /// to its built-in text and drops the edit; entries that EditDefinition added under other
        /// IDs are kept. Each call scans the list, so filling the table costs a number of
        /// comparisons that grows with the square of the entry count.
        /// </summary>
        public static void InitDefaultDefinitions()
        {
            //Card Diagnostics View
            AddDefinition("FDV1", "Faults loaded.");
            AddDefinition("FDV2", "Failed to create fault diagnostics.");
            // Texts are stored exactly as written. Leading spaces, a trailing ": " and texts
            // repeated under different IDs (this one and PBV9, or MAIN10 and MAIN18) are kept as
            // separate entries, since lookup goes by ID only.
            AddDefinition("FDV3", " group loaded.");

            AddDefinition("FDV4", "Active faults cleared.");
            AddDefinition("FDV5", "Fault history cleared.");



            //global
            AddDefinition("HELP1", "Failed to start Help.");
            AddDefinition("LANG1", "Failed to get value from the language file.");
            AddDefinition("LANG2", "Failed to find language file. Default language will be used.");

            //Mainwindow
            AddDefinition("MAIN1", "Failed to open file: ");
            AddDefinition("MAIN2", "Failed to open application.");
            AddDefinition("MAIN3", "Failed to initialize print template.");
            AddDefinition("MAIN4", "Failed to delete temporary files.");
            AddDefinition("MAIN5", "Failed to set window style.");
            AddDefinition("MAIN6", "Failed to set window colors.");
            AddDefinition("MAIN7", "Failed to initialize menus.");
            AddDefinition("MAIN8", "Failed to initialize toolbars.");
            AddDefinition("MAIN9", "Failed to execute print.");
            AddDefinition("MAIN10", "Failed to save file.");
            AddDefinition("MAIN11", "Failed to execute options dialog.");
            AddDefinition("MAIN12", "Error occured while selecting startup mode.");
            AddDefinition("MAIN13", "Brand document missing. Default document will be created and used instead.");
            AddDefinition("MAIN14", "Failed to load brand settings because configuration file is not valid.");
            AddDefinition("MAIN15", "Reset brand settings from the configuration file?");
            AddDefinition("MAIN16", "Click OK to reset brand settings in the configuration file (all changes will be lost).");
            AddDefinition("MAIN17", "Click Cancel to quit application and fix brand settings in the configuration file manually.");
            AddDefinition("MAIN18", "Failed to save file.");
            AddDefinition("MAIN19", "Failed to customize toolbars.");
            AddDefinition("MAIN20", "Application settings not found, default settings will be created and used instead.");
            AddDefinition("MAIN21", "Failed to launch Loader.");
            AddDefinition("MAIN22", "Error");
            AddDefinition("MAIN23", "Warning");
            AddDefinition("MAIN24", "Info");
            AddDefinition("MAIN25", "Failed to apply settings.");
            AddDefinition("MAIN26", "Failed open update tool.");
            AddDefinition("MAIN27", "File does not contain target info.");
            AddDefinition("MAIN28", "File is not supported in this brand.");
            //Monitor
            AddDefinition("MONITOR1", "Failed to open Monitor View.");
            AddDefinition("MONITOR2", "Step disabled");
            AddDefinition("MONITOR3", "No parameters found for step variables.");

            //Monitor CellContentControl
            AddDefinition("MCC1", "Failed to change item value.");
            AddDefinition("MCC2", "Failed edit value with Special Type Editor.");
            AddDefinition("MCC3", "ConvPair Error");

            //Object Browser
            AddDefinition("OB1", "Failed to write Process data. Command: ");

            //Parameter Browser
            AddDefinition("PBV1", "Drag&Drop error.");
            AddDefinition("PBV2", "Failed to download all.");
            AddDefinition("PBV3", "Failed to download selected.");
            AddDefinition("PBV4", "Failed to download parameters.");
            AddDefinition("PBV5", "Failed to add item to monitor because item's value is using special type. Item name: ");
            AddDefinition("PBV6", "Failed to create Parameter Browser.");
            AddDefinition("PBV7", "There are no active drives available.");
            AddDefinition("PBV8", "Tree loaded.");
            AddDefinition("PBV9", " group loaded.");
            AddDefinition("PBV10", "Connection timed out after 30 seconds. Could not connect to the drive.");
            AddDefinition("PBV11", "Failed to change item values to UI.");

            //Parameter Comparison
            AddDefinition("PC1", "Failed to load parameter set from adapter.");
            // Tokens such as #DRIVE#, #ID# or #FILE# stay in the stored text; GetDefinitionText
            // returns them unchanged and does no substitution.
            AddDefinition("PC2", "Failed to load parameter set to #DRIVE#.");
            AddDefinition("PC3", "Failed to create new parameter set.");

            //User Set
            AddDefinition("US1", "Item was not added to User Set.");
            AddDefinition("US2", "Failed to get item ID.");
            AddDefinition("US3", "Only parameters are allowed.");
            AddDefinition("US4", "ID 0 is not allowed in User Set.");
            AddDefinition("US5", "Item already exists in the User Set.");
            AddDefinition("US6", "Failed to add items User Set.");
            AddDefinition("US7", "Drive models do not match.");

            //common
            AddDefinition("SAVE1", "Failed to save document.");
            AddDefinition("SAVE2", "Failed to save unsaved files.");

            //communication / driveobject
            AddDefinition("COMM1", "Failed to open communication.");
            AddDefinition("COMM2", "Failed to close communication.");
            AddDefinition("COMM3", "Failed to open Tool Interface.");
            AddDefinition("COMM4", "Tool Interface opened.");
            AddDefinition("COMM5", "Tool Interface closed.");
            AddDefinition("COMM6", "Failed to close Tool Interface.");
            AddDefinition("COMM7", "Failed to get Fault History address. Errorcode: ");
            AddDefinition("COMM8", "Failed to get Fault History address.");
            AddDefinition("COMM9", "Error clearing active faults.");
            AddDefinition("COMM10", "Error clearing fault history.");
            AddDefinition("COMM11", "Failed to write Process data.");
            AddDefinition("COMM12", "Failed to read Process data.");
            AddDefinition("COMM13", "Special type did not contain default formatter string. Type: ");
            AddDefinition("COMM14", "Invalid group link.");
            AddDefinition("COMM15", "Failed to load group.");
            AddDefinition("COMM16", "Failed to store Conversion Pair Table.");
            AddDefinition("COMM17", "Failed to store Special Format String");
            AddDefinition("COMM18", "Failed to store Special Format Text");
            AddDefinition("COMM19", "Invalid attribute: ");
            AddDefinition("COMM20", "Failed to load Item.");
            AddDefinition("COMM21", "Problems getting attribute to parent: ");
            AddDefinition("COMM22", "Failed to load item ID #ID# value.");
            AddDefinition("COMM23", "Failed to load multiple item values.");
            AddDefinition("COMM24", "Failed to load application variable descriptions.");
            AddDefinition("COMM25", "Failed to load firmware variable descriptions.");
            AddDefinition("COMM26", "Failed to load fault descriptions.");

            //driveobject
            AddDefinition("DRIVE1", "Error loading tree.");
            AddDefinition("DRIVE2", "Error loading group.");
            AddDefinition("DRIVE3", "Failed to clear active faults from drive.");
            AddDefinition("DRIVE4", "Failed to clear fault history from drive.");
            AddDefinition("DRIVE5", "Failed to create communication.");
            AddDefinition("DRIVE6", "Failed to write item value to drive. Index: ");
            AddDefinition("DRIVE7", "Failed to write item value to drive.");
            AddDefinition("DRIVE8", "Failed to read item value from drive. Index: ");
            AddDefinition("DRIVE9", "Untitled");
            AddDefinition("DRIVE10", "User Set");

            //Item

            AddDefinition("ITEM1", "Failed to get item value.");
            AddDefinition("ITEM2", "Special data type format data missing from the file.");

            //DriveBrandFile

            AddDefinition("BRAND1", "Failed to read window settings.");
            AddDefinition("BRAND2", "Failed to read toolbar settings.");
            AddDefinition("BRAND3", "Failed to read function settings.");
            AddDefinition("BRAND4", "Failed to read image settings.");
            AddDefinition("BRAND5", "Failed to read color settings.");
            AddDefinition("BRAND6", "Color number #NUMBER# not found from colorset #NAME#.");
            AddDefinition("BRAND7", "Failed to read application info.");
            AddDefinition("BRAND8", "Couldn't write brandfile #FILE#.");
            AddDefinition("BRAND9", "Couldn't load brandfile #FILE#.");

            //ErrorReportingView
            AddDefinition("ERV1", "Failed to sort items.");
            AddDefinition("ERV2", "Could not load file: ");

            //ParameterCompareView
            AddDefinition("COMP1", "Failed to create Parameter Compare view.");
            AddDefinition("COMP2", "Failure");
            AddDefinition("COMP3", "Drive type mismatch.");
            AddDefinition("COMP4", " Item ID: #ID#, Name: #NAME#.");
            AddDefinition("COMP5", "Failed to get item value.");
            AddDefinition("COMP6", "Failed to set item value.");
            AddDefinition("COMP7", "Can not set special type to default.");
            AddDefinition("COMP8", "Parameter value successfully copied to drive.");

            //Options

            AddDefinition("OPT1", "Options file not found. Using default options.");
            AddDefinition("OPT2", "Failed to load options. Using default options.");
            AddDefinition("OPT3", "Failed to save options.");
            AddDefinition("OPT4", "Application version has changed. Resetting user options to defaults.");

            //MessageBox
            AddDefinition("MB1", "Failed to load messagebox image.");

            //Moxagateway Settings dialog
            AddDefinition("MOXA1", "Failed to edit Moxa settings.");

            //Drive Info
            AddDefinition("INFO1", "Drive info failed.");

            //Service Information
            AddDefinition("SERVICEINFO1", "Service information failed.");
            AddDefinition("SERVICEINFO2", "Failed to get parameters and values for service info.");
            AddDefinition("SERVICEINFO3", "Failed to get faults for service info.");
            AddDefinition("SERVICEINFO4", "Failed to get drive info for service info.");
            AddDefinition("SERVICEINFO5", "Failed to get general info for service info.");
            AddDefinition("SERVICEINFO6", "Failed to get events for service info.");
            AddDefinition("SERVICEINFO7", "Failed to get zip file path for service info.");
            AddDefinition("SERVICEINFO8", "Failed to zip service info files.");
            AddDefinition("SERVICEINFO9", "Failed to delete temporary service info files.");
            AddDefinition("SERVICEINFO10", "Drive is offline.");
            AddDefinition("SERVICEINFO11", "Failed to get communication diagnostics for service info.");
            AddDefinition("SERVICEINFO12", "Failed to copy session files for service info.");

            //drivemodelnames
            AddDefinition("DRIVEMODELNAMES1", "Drive model #MODEL# not supported.");

            //trialbranding
            AddDefinition("TRIALBRANDING1", "Failed to parse brand file creation date.");
            AddDefinition("TRIALBRANDING2", "Current date can not be earlier than creation date.");
            AddDefinition("TRIALBRANDING3", "Branding trial period has expired.");


            //sessionlogger
            AddDefinition("SESSIONLOGGER1", "Failed to start new session.");
            AddDefinition("SESSIONLOGGER2", "Failed to save session.");
            AddDefinition("SESSIONLOGGER3", "Failed to add file to session.");


            //datalogger
            AddDefinition("DATALOGGER1", "Datalogger error occured.");
            AddDefinition("DATALOGGER2", "Failed to load session.");


            //registry
            AddDefinition("REGISTRY1", "Failed to edit system registry.");

            //Drive Parameter Core

            AddDefinition("DPC_BE1", "Command #TYPE# ID #ID# execution failed. Condition, ID #ID# #TYPE# failed.");
            AddDefinition("DPC_BE2", "Command #TYPE# ID #ID# execution failed.");
            AddDefinition("DPC_PROPERTY", "Unknown property data type #TYPE#. Property is handled as binary data.");

            //sut (Software Update Tool)
            //Application
            AddDefinition("SUT_APP1", "Failed to initialize language file.");
            AddDefinition("SUT_APP2", "Could not find application version.");

            //Main
            AddDefinition("SUT_MAIN1", "Select at least one module to continue!");
            AddDefinition("SUT_MAIN2", "Failed to close application.");
            AddDefinition("SUT_MAIN3", "Failed to include / exclude modules from VCX.");
            AddDefinition("SUT_MAIN4", "Unchecked package #PATH# was included. Loading forced.");
            AddDefinition("SUT_MAIN5", "Checked package #PATH# was excluded. Loading forced.");

            //DomainMain
            AddDefinition("SUT_DOMAINMAIN1", "Failed to open VCX.");
            AddDefinition("SUT_DOMAINMAIN2", "#FILENAME# contains unsupported package version #SYNTAX_VERSION#. Currently supported package version is #SUPPORTED_VERSION#.");
            AddDefinition("SUT_DOMAINMAIN3", "Failed to calculate VCX size for maxStatus.");
            AddDefinition("SUT_DOMAINMAIN4", "Failed to load module #PACKAGE_NAME# to drive.");
            AddDefinition("SUT_DOMAINMAIN5", "Failed to close communication.");
            AddDefinition("SUT_DOMAINMAIN6", "Error writing data.");
            AddDefinition("SUT_DOMAINMAIN7", "Failed to create communication.");
        }

        /// <summary>
        /// Adds a definition or, if one with the same ID exists, replaces it with a new object, so
        /// both Text and DefaultText become defaultText and any earlier edit is lost. IDs are
        /// compared with string.Equals, which is ordinal and case-sensitive, so "mcc3" and "MCC3"
        /// would be separate entries.
        /// </summary>
        public static void AddDefinition(string ID, string defaultText)
        {
            // Held across both the scan and the write, so no other thread can add the same ID
            // between the search and the insert and leave two entries for one ID.
            lock (EventDefinitions)
            {
                EventDefinition eventDefinition = new EventDefinition(ID, defaultText);
                for (int i = 0; i < EventDefinitions.Count; i++)
                {
                    if (EventDefinitions[i].ID.Equals(ID))
                    {
                        // Writing into the same slot keeps the entry at its original position in
                        // the list.
                        EventDefinitions[i] = eventDefinition;
                        return;
                    }
                }
                // Reached only when no entry matched, so a new ID always goes to the end.
                EventDefinitions.Add(eventDefinition);
            }
        }

        /// <summary>
        /// Changes the shown text of an entry while keeping its DefaultText, which lets
        /// GetDefinitionText show both. Example: after EditDefinition("MAIN22", "Fault"), MAIN22
        /// has Text "Fault" and DefaultText "Error".
        /// </summary>
        public static void EditDefinition(string ID, string text)
        {
            lock (EventDefinitions)
            {
                // Built before the search but used only if no entry matches. In that case the new
                // entry gets text as both Text and DefaultText, so GetDefinitionText returns it
                // alone, without a second line.
                EventDefinition eventDefinition = new EventDefinition(ID, text);
                for (int i = 0; i < EventDefinitions.Count; i++)
                {
                    if (EventDefinitions[i].ID.Equals(ID))
                    {
                        // Only Text changes here; ID and DefaultText have private setters and keep
                        // their registered values.
                        EventDefinitions[i].Text = text;
                        return;
                    }
                }
                // Appended under the same lock as the scan, so a concurrent AddDefinition cannot
                // insert the same ID in between.
                EventDefinitions.Add(eventDefinition);
            }
        }

        /// <summary>
        /// Builds the exception part of a user message, and the result can be appended in both
        /// cases. With Debug on it yields " Exception: " plus the message. With Debug off the same
        /// string is stored as a SessionDebug event and an empty string comes back, so the text
        /// shown to the user stays short.
        /// </summary>
        public static string FormatException(string ExceptionMessage)
        {
            if (Debug)
            {
                return " Exception: " + ExceptionMessage;
            }
            // The logged event carries only the exception detail and the SessionDebug type, not
            // the user message it belongs to.
            EventStorage.AddEvent(new DCTEvent(" Exception: " + ExceptionMessage, DCTEvent.EventType.SessionDebug));
            return "";
        }

        /// <summary>
        /// Looks up the display text for an ID with a linear scan under the lock, and the first
        /// entry whose ID matches wins. With ShowEventIDs set it returns the ID and the text. An
        /// unedited entry gives its text, and an edited one gives the edited text, a newline and
        /// the default text. An unknown ID gives a not-found message that contains the ID.
        /// </summary>
        public static string GetDefinitionText(string ID)
        {
            lock (EventDefinitions)
            {
                try
                {
                    foreach (EventDefinition eventDefinition in EventDefinitions)
                    {
                        if (eventDefinition.ID.Equals(ID))
                        {
                            // Checked first, so while IDs are shown an edited entry still gives a
                            // single line without its default text.
                            if (ShowEventIDs)
                            {
                                return eventDefinition.ID + " " + eventDefinition.Text;
                            }
                            else if (eventDefinition.Text.Equals(eventDefinition.DefaultText))
                            {
                                // Reached when Text equals DefaultText by ordinal comparison, e.g.
                                // an unregistered-edit MAIN22 gives just "Error"; editing to an
                                // identical string also counts as unedited.
                                return eventDefinition.Text;
                            }
                            else
                            {
                                // Environment.NewLine splits the result into two lines: after
                                // EditDefinition("MAIN22", "Fault") this returns "Fault", a
                                // newline, then "Error".
                                return eventDefinition.Text + Environment.NewLine + eventDefinition.DefaultText;
                            }
                        }
                    }
                    // An unknown ID produces visible text that names the ID rather than an
                    // exception, so a missing registration shows up in the displayed message
                    // instead of stopping the caller.
                    return "EVENT TEXT NOT FOUND!!! ID: " + ID;
                }

                catch (Exception exception)
                {
                    // Any exception raised during the search is turned into returned text holding
                    // the ID and the exception message, so callers always get a string back from
                    // inside the lock.
                    return "Failed to get event text for ID " + ID + ". " + exception.Message;
                }
            }
            
        }

    }
}
