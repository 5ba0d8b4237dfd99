/*
 * Exposes a fixed set of UI label strings as bindable properties, each read live from one static
 * IStrings source that starts as DefaultStrings. Every constructed instance registers itself in a
 * static list. Passing a new IStrings to the constructor swaps the source for all instances at
 * once. Open bindings keep showing the old text until UpdateBindings is called, which makes every
 * registered instance raise a change notification for each of its property names. To switch
 * languages, construct with the new source first, then call UpdateBindings.
 */
using System.Collections.Generic;
using System.Reflection;
using Utils.GUI.Common.MVVM;

namespace MultiMonitor.Resources
{
    /// <summary>
    /// Holds no text of its own: every getter forwards to the shared _strings, so all instances
    /// always return the same values.
    /// </summary>
    public class Strings : ModelBase, IStrings
    {
        #region Static members

        /// <summary>
        /// All instances of this class will be stored in this variable
        /// </summary>
        private static readonly List<Strings> _instances = new List<Strings>();

        /// <summary>
        /// Only strings object of this class will be updated
        /// </summary>
        private static IStrings _strings = new DefaultStrings();

        /// <summary>
        /// Each time the strings change, bidings are updated on the UI
        /// </summary>
        public static void UpdateBindings()
        {
            // Walks every instance created so far, including those built by the replacing
            // constructor, so every view bound to any instance refreshes together.
            foreach (var instance in _instances)
                instance.UpdateBindingsPrivate();
        }

        #endregion Static members

        #region Constructors

        public Strings()
        {
            // Registration happens in the parameterless constructor, which the other constructor
            // chains to, so no instance escapes the static list.
            _instances.Add(this);
        }

        public Strings(IStrings strings) : this()
        {
            // Replaces the source for all existing and future instances, since the field is
            // static. A later parameterless construction does not reset it to DefaultStrings. No
            // notification is raised here, so UpdateBindings is needed afterwards.
            _strings = strings;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Each time the strings change, bidings are updated on the UI
        /// </summary>
        private void UpdateBindingsPrivate()
        {
            // Reflection picks up the public properties of Strings, including any inherited ones,
            // so a newly added string property is refreshed without editing this method.
            var propertyInfos = typeof(Strings).GetProperties();
            // Notifying each name lets WPF bindings re-read the getter, which now reads from
            // whatever _strings currently holds.
            foreach (var propertyInfo in propertyInfos)
                base.NotifyChanged(propertyInfo.Name);
        }

        #endregion Methods

        #region Properties

        public string ActualSampleRate
        {
            // Returns the current source's value on every read. Nothing is cached, so the new text
            // shows as soon as a binding re-reads it.
            get { return _strings.ActualSampleRate; }
        }

        public string SampleRate
        {
            get { return _strings.SampleRate; }
        }

        public string Remove
        {
            get { return _strings.Remove; }
        }

        public string Visible
        {
            get { return _strings.Visible; }
        }

        public string Device
        {
            get { return _strings.Device; }
        }

        public string Type
        {
            get { return _strings.Type; }
        }

        public string Name
        {
            get { return _strings.Name; }
        }

        public string AutoScale
        {
            get { return _strings.AutoScale; }
        }

        public string BottomRuler
        {
            get { return _strings.BottomRuler; }
        }

        public string TopRuler
        {
            get { return _strings.TopRuler; }
        }

        public string LeftRuler
        {
            get { return _strings.LeftRuler; }
        }

        public string RightRuler
        {
            get { return _strings.RightRuler; }
        }

        public string InvalidValue
        {
            get { return _strings.InvalidValue; }
        }

        public string ValueOutOfRange
        {
            get { return _strings.ValueOutOfRange; }
        }

        public string Id
        {
            get { return _strings.Id; }
        }

        public string Index
        {
            get { return _strings.Index; }
        }

        public string Actual
        {
            get { return _strings.Actual; }
        }

        public string Unit
        {
            get { return _strings.Unit; }
        }

        public string RulerDeltaX
        {
            get { return _strings.RulerDeltaX; }
        }

        public string RulerDeltaY
        {
            get { return _strings.RulerDeltaY; }
        }

        public string Min
        {
            get { return _strings.Min; }
        }

        public string Max
        {
            get { return _strings.Max; }
        }

        public string Offset
        {
            get { return _strings.Offset; }
        }

        public string Second
        {
            get { return _strings.Second; }
        }

        public string Millisecond
        {
            get { return _strings.Millisecond; }
        }

        public string Application
        {
            get { return _strings.Application; }
        }

        public string Firmware
        {
            get { return _strings.Firmware; }
        }

        public string MenuParameter
        {
            get { return _strings.MenuParameter; }
        }

        public string MenuValue
        {
            get { return _strings.MenuValue; }
        }

        public string SelectDeviceCaption
        {
            get { return _strings.SelectDeviceCaption; }
        }

        public string SelectTypeCaption
        {
            get { return _strings.SelectTypeCaption; }
        }

        public string SelectSignalCaption
        {
            get { return _strings.SelectSignalCaption; }
        }

        #endregion Properties
    }
}
