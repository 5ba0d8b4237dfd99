/*
 * Holds restore settings: twelve string settings kept as named entries in the base dictionary,
 * plus a drive variable and a byte array held in plain fields. The string properties write through
 * SetEntry, which adds or replaces an entry, and read through GetEntry. Reading a setting that was
 * never set therefore gives the Value of the base class's fallback entry instead of throwing.
 * IsSameAs and ToString walk only the dictionary, so the two field-backed properties take no part
 * in comparison or text output.
 */
namespace App
{
    public class RestoreSettings : SettingsBase
    {
        private DriveVariable _ParRestoreOn;
        private byte[] _DefineVDB;

        public RestoreSettings() { }

        public DriveVariable ParRestoreOn
        {
            get { return _ParRestoreOn; }
            set { _ParRestoreOn = value; }
        }

        /// <summary>
        /// The array reference is stored as given and handed back as is, so changes made through it
        /// show in this object.
        /// </summary>
        public byte[] DefineVDB
        {
            get { return _DefineVDB; }
            set { _DefineVDB = value; }
        }

        /// <summary>
        /// This uses the key Descript, not the base DisplayName key Description, so the two
        /// properties hold separate entries.
        /// </summary>
        public string StringSetting01
        {
            // Every setter here builds its LocalizedValue with an empty second argument and false.
            // Setting a property a second time replaces the earlier entry rather than adding
            // another.
            set { SetEntry("Descript", new LocalizedValue(value, "", false)); }
            get { return GetEntry("Descript").Value; }
        }
        public string StringSetting02
        {
            set { SetEntry("StartedOn", new LocalizedValue(value, "", false)); }
            get { return GetEntry("StartedOn").Value; }
        }
        public string StringSetting03
        {
            set { SetEntry("FinishedOn", new LocalizedValue(value, "", false)); }
            get { return GetEntry("FinishedOn").Value; }
        }
        public string StringSetting04
        {
            set { SetEntry("FenronixID", new LocalizedValue(value, "", false)); }
            get { return GetEntry("FenronixID").Value; }
        }
        public string StringSetting05
        {
            set { SetEntry("FenronixName", new LocalizedValue(value, "", false)); }
            get { return GetEntry("FenronixName").Value; }
        }
        public string StringSetting06
        {
            set { SetEntry("FullFilepath", new LocalizedValue(value, "", false)); }
            get { return GetEntry("FullFilepath").Value; }
        }
        public string StringSetting07
        {
            set { SetEntry("FileHash", new LocalizedValue(value, "", false)); }
            get { return GetEntry("FileHash").Value; }
        }
        public string StringSetting08
        {
            set { SetEntry("IsValidProg", new LocalizedValue(value, "", false)); }
            get { return GetEntry("IsValidProg").Value; }
        }
        public string StringSetting09
        {
            set { SetEntry("FWVersion", new LocalizedValue(value, "", false)); }
            get { return GetEntry("FWVersion").Value; }
        }
        public string StringSetting10
        {
            set { SetEntry("SAMDC32Version", new LocalizedValue(value, "", false)); }
            get { return GetEntry("SAMDC32Version").Value; }
        }
        public string StringSetting11
        {
            set { SetEntry("SAUC32Version", new LocalizedValue(value, "", false)); }
            get { return GetEntry("SAUC32Version").Value; }
        }
        public string StringSetting12
        {
            set { SetEntry("SACC16Version", new LocalizedValue(value, "", false)); }
            get { return GetEntry("SACC16Version").Value; }
        }

    }
}
