/*
 * Supplies the user-visible labels and captions for the drives views as read-only properties, each
 * computed on every read rather than stored. A getter fetches an entry from StringPool by number
 * and passes it to the injected LocalizationManager's LookupText. The text therefore depends on
 * whatever LookupText returns at the moment of the read, and this object never needs rebuilding to
 * pick up different text. Index is the only property that skips translation. The class is handed
 * out through the IStrings and INotifyPropertyChanged interfaces.
 */
using System;
using System.ComponentModel;
using MultiMonitor.Resources;

namespace App.Drives
{
    public class StringResources : IStrings, INotifyPropertyChanged
    {
        /// <summary>
        /// Kept for the object's lifetime and used by every localized getter. The constructor
        /// accepts it without a check, so a null manager only fails with a NullReferenceException
        /// when a translated property is first read.
        /// </summary>
        private readonly LocalizationManager localizationManager;

        public StringResources(LocalizationManager localizationManager)
        {
            this.localizationManager = localizationManager;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string ActualSampleRate
        {
            // Every translated property follows this pattern: the pool number yields a lookup key,
            // and LookupText turns that key into display text. The numbers are opaque, and each
            // must stay paired with the property it belongs to.
            get { return localizationManager.LookupText(StringPool.ReadString(9371)); }
        }

        public string SampleRate
        {
            get { return localizationManager.LookupText(StringPool.ReadString(9420)); }
        }

        public string Remove
        {
            get { return localizationManager.LookupText(StringPool.ReadString(9469)); }
        }

        public string Visible
        {
            get { return localizationManager.LookupText(StringPool.ReadString(9518)); }
        }

        public string Device
        {
            get { return localizationManager.LookupText(StringPool.ReadString(9571)); }
        }

        public string Type
        {
            get { return localizationManager.LookupText(StringPool.ReadString(9620)); }
        }

        public string Name
        {
            get { return localizationManager.LookupText(StringPool.ReadString(9673)); }
        }

        public string AutoScale
        {
            get { return localizationManager.LookupText(StringPool.ReadString(9726)); }
        }

        public string BottomRuler
        {
            get { return localizationManager.LookupText(StringPool.ReadString(9779)); }
        }

        public string TopRuler
        {
            get { return localizationManager.LookupText(StringPool.ReadString(9832)); }
        }

        public string LeftRuler
        {
            get { return localizationManager.LookupText(StringPool.ReadString(9885)); }
        }

        public string RightRuler
        {
            get { return localizationManager.LookupText(StringPool.ReadString(9938)); }
        }

        /// <summary>
        /// InvalidValue and ValueOutOfRange are separate messages, so callers can distinguish
        /// unparseable input from input outside the allowed bounds.
        /// </summary>
        public string InvalidValue
        {
            get { return localizationManager.LookupText(StringPool.ReadString(9991)); }
        }

        public string ValueOutOfRange
        {
            get { return localizationManager.LookupText(StringPool.ReadString(10040)); }
        }

        public string Id
        {
            get { return localizationManager.LookupText(StringPool.ReadString(10089)); }
        }

        public string Index
        {
            // Unlike its neighbours, Index returns the pooled string as-is, so this label is the
            // same in every language.
            get { return StringPool.ReadString(2620); }
        }

        public string Actual
        {
            get { return localizationManager.LookupText(StringPool.ReadString(10138)); }
        }

        public string Unit
        {
            get { return localizationManager.LookupText(StringPool.ReadString(10191)); }
        }

        public string RulerDeltaX
        {
            get { return localizationManager.LookupText(StringPool.ReadString(10244)); }
        }

        public string RulerDeltaY
        {
            get { return localizationManager.LookupText(StringPool.ReadString(10297)); }
        }

        public string Min
        {
            get { return localizationManager.LookupText(StringPool.ReadString(10350)); }
        }

        public string Max
        {
            get { return localizationManager.LookupText(StringPool.ReadString(10403)); }
        }

        public string Offset
        {
            get { return localizationManager.LookupText(StringPool.ReadString(10456)); }
        }

        /// <summary>
        /// Second and Millisecond are unit labels fetched per read like the others, so a view that
        /// shows both gets two independent lookups.
        /// </summary>
        public string Second
        {
            get { return localizationManager.LookupText(StringPool.ReadString(10505)); }
        }

        public string Millisecond
        {
            get { return localizationManager.LookupText(StringPool.ReadString(10554)); }
        }

        public string Application
        {
            get { return localizationManager.LookupText(StringPool.ReadString(10603)); }
        }

        public string Firmware
        {
            get { return localizationManager.LookupText(StringPool.ReadString(10662)); }
        }

        public string MenuParameter
        {
            get { return localizationManager.LookupText(StringPool.ReadString(10721)); }
        }

        public string MenuValue
        {
            get { return localizationManager.LookupText(StringPool.ReadString(10774)); }
        }

        /// <summary>
        /// The three Select…Caption properties give titles for choosing a device, a type and a
        /// signal, each translated when the view reads it.
        /// </summary>
        public string SelectDeviceCaption
        {
            get { return localizationManager.LookupText(StringPool.ReadString(10827)); }
        }

        public string SelectTypeCaption
        {
            get { return localizationManager.LookupText(StringPool.ReadString(10876)); }
        }

        public string SelectSignalCaption
        {
            get { return localizationManager.LookupText(StringPool.ReadString(10925)); }
        }
    }
}
