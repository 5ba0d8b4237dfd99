/*
 * Wraps a SignalContext as a view model for a plotted signal. Most members read and write straight
 * through to the wrapped signal, while visibility, X offset, manual min/max overrides, auto-scaled
 * limits and ruler positions are kept locally. The effective vertical range comes from Min and
 * Max, which use the auto-scaled limits first, then a manual override, then the wrapped signal's
 * own range. MinValue, MaxValue and the ruler strings format these numbers with the signal's
 * Decimals under the current thread culture. The constructor builds one converter chain shared by
 * the actual-value and ruler converter view models, and subscribes to Texts changes, which Dispose
 * removes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Callbacks;
using MultiMonitor.VM.Conversion;
using MultiMonitor.VM.Core;
using MultiMonitor.VM.ValueConvert;
using Utils.Core.IO.Monitoring;
using Utils.Core.IO.Monitoring.Enums;
using Utils.GUI.Common.MVVM;


namespace MultiMonitor.VM
{
    /// <summary>
    ///     Sledovany signal 
    /// </summary>
    public class SignalVM : ViewModelBase, SignalContext, ISignalDisplay, IRulerSource, IAutoScalable, ISignalGridItem, IDisposable
    {
        private readonly PointDataSourceVM _owner;
        private readonly SignalContext _signal;
        private ISignalOnline _signalOnline;
        /// <summary>
        /// Never empty after construction: a null list is replaced and an empty one gets a
        /// Base10ValueConverter added.
        /// </summary>
        private IList<IBaseValueConverter<double, SignalContext>> _converters;
        private readonly ConverterChain<double, SignalContext> _chainConverter;
        private double _leftRulerValue;
        private double _rightRulerValue;
        private double _topRulerValue;
        private double _bottomRulerValue;

        private IDevice _device;

        /// <summary>
        /// Null means no manual override, so Min falls back to the wrapped signal's Min.
        /// </summary>
        private double? _min;
        /// <summary>
        /// Null means no manual override, so Max falls back to the wrapped signal's Max.
        /// </summary>
        private double? _max;
        private bool _autoscale;
        private double _xOffset;
        private bool isEditing;
        private RulerDeltaXValueConverterVm rulerDeltaX;
        private RightRulerValueConverterVm rightRuler;
        private LeftRulerValueConverterVm leftRuler;
        private SignalActualConverterVm actualValue;
        private bool _signalChanged;
        private bool _highLight;
        /// <summary>
        /// Used by Max only while AutoScale is true. Both auto-scaled limits start at 0, so
        /// SetMinMax in the constructor widens them to -4 and 4.
        /// </summary>
        private double autoScaledMax;
        private double autoScaledMin;

        private double _maxValue;
        private double _minValue;

        #region controls that record.useres settings

        private bool _visible;

        private bool selectedFromSignalGrid;
        #endregion

        /// <summary>
        /// Visible, XOffset and the min/max overrides are copied from the signal only here. Later
        /// changes to the signal's Visible or XOffset are not picked up, and XOffset is never
        /// written back to it.
        /// </summary>
        public SignalVM(PointDataSourceVM owner, SignalContext originalSignal, IList<IBaseValueConverter<double, SignalContext>> converters)
        {
            _owner = owner;
            _signal = originalSignal;
            if(originalSignal!=null)
            {
                IsVisible = originalSignal.Visible;
                XOffset = _signal.XOffset;
                if (_signal != null)
                {
                    // Runs before AutoScale can be set, so Min and Max here read and write the
                    // manual overrides.
                    SetMinMax(_signal.Min, originalSignal.Max);
                }
            }
            _converters = converters;
            _signalOnline = originalSignal as ISignalOnline;
            if (converters == null)
            {
                _converters = new List<IBaseValueConverter<double, SignalContext>> { new Base10ValueConverter() };
            }

            if (_converters.Count == 0)
            {
                // This adds to the caller's list, because _converters holds the same reference
                // that was passed in.
                _converters.Add(new Base10ValueConverter());
            }
            _chainConverter = new ConverterChain<double, SignalContext>(_converters, 0);
            // All four converter view models share one chain, so a change to the chain affects the
            // actual value and every ruler readout together.
            ActualValue = new SignalActualConverterVm(this,_chainConverter);
            LeftRuler = new LeftRulerValueConverterVm(this, _chainConverter);
            RightRuler = new RightRulerValueConverterVm(this, _chainConverter);
            RulerDeltaX = new RulerDeltaXValueConverterVm(this, _chainConverter);
            // Dispose detaches this handler and should be called when the signal is removed.
            Texts.PropertyChanged += TextsOnPropertyChanged;
        }

        public SignalContext Original => _signal;

        private void TextsOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to MenuParameter refreshes TypeText. Changes to the other Texts
            // strings do not raise it.
            if(e.PropertyName== PropertyResolver.GetPropertyName(() => Texts.MenuParameter))
            {
                NotifyPropertyChanged(() => TypeText);
            }
        }

        /// <summary>
        /// Sets the manual overrides from the wrapped signal's MonitorMin and MonitorMax. A
        /// zero-height range is widened by 4 on each side, so 10 and 10 become 6 and 14, which
        /// keeps the plot range from being zero.
        /// </summary>
        public void SetMinMax(double min,double max)
        {
            Min = MonitorMin;
            Max = MonitorMax;
            if (Min == Max)
            {
                Min -= 4;
                Max += 4;
            }

            // The same widening is applied to the auto-scaled limits, through the fields so that
            // no change notification is raised.
            if (AutoScaledMin == AutoScaledMax)
            {
                autoScaledMin-=4;
                autoScaledMax +=4;
            }
        }
       

        public bool SelectedFromSignalGrid
        {
            get => selectedFromSignalGrid;
            set => selectedFromSignalGrid = value;
        }

        public PointDataSourceVM Owner => _owner;

        public bool IsVisible
        {
            get =>_visible;
            set
            {
                _visible = value; 
                // Visible depends on IsVisible, so both names are raised. A change in the owner's
                // visibility does not raise Visible from here.
                NotifyPropertyChanged(()=> Visible);
                NotifyPropertyChanged(() => IsVisible);
            }
        }

        public bool Visible
        {
            get
            {
                // A hidden owner hides every one of its signals, whatever their own IsVisible flag
                // is.
                if (_owner.IsVisible == false)
                {
                    return false;
                }

                return IsVisible;
            }
        }

        public double LeftRulerValue
        {
            internal get => _leftRulerValue;
            set
            {
                _leftRulerValue = value;
                NotifyPropertyChanged(() => LeftRulerValue);
            }
        }

        public double RightRulerValue
        {
            internal get => _rightRulerValue;
            set
            {
                _rightRulerValue = value; 
                NotifyPropertyChanged(()=> RightRulerValue);
            }
        }

        public double TopRulerValue
        {
            // Top and Bottom raise the formatted TopRuler, BottomRuler and RulerDeltaY strings,
            // since the views read those rather than the raw doubles.
            internal get => _topRulerValue;
            set
            {
                _topRulerValue = value;
                NotifyPropertyChanged(() => TopRuler);
                NotifyPropertyChanged(() => RulerDeltaY);
            }
        }

        public double BottomRulerValue
        {
            set
            {
                _bottomRulerValue = value;
                NotifyPropertyChanged(()=> BottomRuler);
                NotifyPropertyChanged(() => RulerDeltaY);
            }
        }

        public RulerDeltaXValueConverterVm RulerDeltaX
        {
            get => rulerDeltaX;
            set => rulerDeltaX = value;
        }

        public string RulerDeltaY
        {
            get   
            {
                // Top minus bottom, in fixed-point with Decimals places. For example, top 5.5,
                // bottom 2 and Decimals 2 give "3.50".
                var result = _topRulerValue - _bottomRulerValue;
                return result.ToString("F" + Decimals, GetCultureInfo());
            }
        }

        public RightRulerValueConverterVm RightRuler
        {
            get => rightRuler;
            set => rightRuler = value;
        }

        public LeftRulerValueConverterVm LeftRuler
        {
            get => leftRuler;
            set => leftRuler = value;
        }

        public string TopRuler
        {
            get
            {
                return _topRulerValue.ToString("F" + Decimals, GetCultureInfo());
            }
        }

        private CultureInfo GetCultureInfo()
        {
            // The same culture is used for formatting and for parsing in MinValue and MaxValue, so
            // text round-trips on one thread. The decimal separator changes with the thread
            // culture.
            return Thread.CurrentThread.CurrentCulture;
        }

        public string BottomRuler
        {
            get
            {
                return _bottomRulerValue.ToString("F" + Decimals, GetCultureInfo());
            }
        }

        public string MinValue
        {
            get
            {
                var result = Min;
                return result.ToString("F" + Decimals, GetCultureInfo());
            }
            set
            {
                // A double.Parse failure throws before any check. A value at or above the current
                // Max throws, so with Max 10, entering "10" is rejected and Min is left unchanged.
                var result = double.Parse(value, GetCultureInfo());
                if (result >= Max)
                {
                    throw new Exception();
                }

                // While AutoScale is on, this stored override stays hidden, because the Min getter
                // returns AutoScaledMin.
                Min = result;
            }
        }

        public string MaxValue
        {
            get
            {
                var result = Max;
                return result.ToString("F" + Decimals, GetCultureInfo());
            }
            set
            {
                var result = double.Parse(value, GetCultureInfo());
                // Rejects any value at or below the current Min. That Min may be the auto-scaled
                // one when AutoScale is on.
                if (result <= Min)
                {
                    throw new Exception();
                }

                Max = result;
            }
        }

        public double ActualValueOnline
        {
            get
            {
                if (_signalOnline != null)
                {
                    // Returns 0 when the wrapped signal is not an ISignalOnline or has no current
                    // value yet. A real 0 reading cannot be told apart from these cases.
                    if (_signalOnline.CurrentValue != null) return _signalOnline.CurrentValue.Value;
                }

                return 0;
            }
        }

        public SignalActualConverterVm ActualValue
        {
            get => actualValue;
            set => actualValue = value;
        }

        /// <summary>
        /// The online value is read on demand, so callers must call this to make bindings re-read
        /// ActualValueOnline.
        /// </summary>
        public void UpdateActual()
        {
            NotifyPropertyChanged(()=> ActualValueOnline);
        }

        public string TypeText
        {
            get
            {
                // Maps known signal types to Texts strings. Any other type falls back to its enum
                // name.
                switch (Type)
                {
                    case SignalType.Application:
                        return Texts.Application; 
                    case SignalType.Firmware:
                        return Texts.Firmware;
                    case SignalType.MenuParameter:
                        return Texts.MenuParameter; 
                    case SignalType.MenuValue:
                        return Texts.MenuValue;
                    case SignalType.MenuId:
                        return Texts.Id;
                    case SignalType.MenuIndex:
                        return Texts.Index;
                    default:
                        return Type.ToString();
                }
            }
        }

        /// <summary>
        /// Signals, Position and the other pass-through setters below write into the wrapped signal
        /// without raising change notifications.
        /// </summary>
        public IList<SignalContext> Signals
        {
            get => _signal.Signals;
            set => _signal.Signals = value;
        }

        public int Position
        {
            get => _signal.Position;
            set => _signal.Position = value;
        }

        public virtual string DeviceName
        {
            get
            {
                // With no device assigned, the device name is null rather than an empty string.
                if (_device == null)
                {
                    return null;
                }

                return _device.DeviceName;
            }
        }

        public IDevice Device
        {
            get => _device;
            set => _device = value;
        }

        
        public virtual string Name => _signal.Name;

        public string Unit => _signal.Unit;

        public uint VariableModule => _signal.VariableModule;

        public uint VariableTable => _signal.VariableTable;

        public uint VariableRow => _signal.VariableRow;

        public uint VariableID => _signal.VariableID;

        public SignalType Type => _signal.Type;


        public uint Decimals => _signal.Decimals;

        public uint DataType => _signal.DataType;

      

        public double Min
        {
            get
            {
                // Resolution order is auto-scaled limit, then manual override, then the wrapped
                // signal's own Min. The Max getter follows the same order.
                if (AutoScale)
                {
                    return AutoScaledMin;
                }
                if (_min.HasValue)
                {
                    return _min.Value;
                }

                return _signal.Min;
            }
            set
            {
                // The override stays set until replaced. There is no way here to clear it back to
                // null.
                _min = value;
                NotifyPropertyChanged(()=> Min);
                NotifyPropertyChanged(() => MinValue);
            }
        }

        public bool AutoScale
        {
            get => _autoscale;
            set
            {
                // Switching AutoScale changes where Min and Max read from, so all four range
                // properties are raised even though their stored values are unchanged.
                _autoscale = value;
                NotifyPropertyChanged(()=> AutoScale);
                NotifyPropertyChanged(() => Min);
                NotifyPropertyChanged(() => MinValue);
                NotifyPropertyChanged(() => Max);
                NotifyPropertyChanged(() => MaxValue);
            }
        }

        public double Max
        {
            get
            {
                if (AutoScale)
                {
                    return AutoScaledMax;
                }
                if (_max.HasValue)
                {
                    return _max.Value;
                }

                return _signal.Max;
            }
            set
            {
                _max = value;
                NotifyPropertyChanged(() => Max);
                NotifyPropertyChanged(() => MaxValue);
            }
        }

        public Color SignalColor
        {
            get
            {
                // Unpacks the stored int as ARGB bytes. For example, unchecked((int)0xFF00FF00)
                // gives A 255, R 0, G 255, B 0, an opaque green.
                var sysCol = System.Drawing.Color.FromArgb(_signal.Color);
                var mediaColor = System.Windows.Media.Color.FromArgb(sysCol.A, sysCol.R, sysCol.G, sysCol.B);
                return mediaColor;
            }
        }

        public double MonitorMin
        {
            get => _signal.MonitorMin;
            set => _signal.MonitorMin = value;
        }

        public double MonitorMax
        {
            get => _signal.MonitorMax;
            set => _signal.MonitorMax = value;
        }

        public int Color
        {
            get => _signal.Color;
            set
            {
                _signal.Color = value;
                // Raises SignalColor rather than Color, because bindings use the converted media
                // color.
                NotifyChanged(PropertyResolver.GetPropertyName(() => SignalColor));
            }
        }

        public string Symbol
        {
            get => _signal.Symbol;
            set => _signal.Symbol = value;
        }

        public double AuxLineFirstPosition
        {
            get => _signal.AuxLineFirstPosition;
            set => _signal.AuxLineFirstPosition = value;
        }

        public double AuxLineSecondPosition
        {
            get => _signal.AuxLineSecondPosition;
            set => _signal.AuxLineSecondPosition = value;
        }

        public bool AuxLinesVisible
        {
            get => _signal.AuxLinesVisible;
            set => _signal.AuxLinesVisible = value;
        }

        public uint GridPosition
        {
            get => _signal.GridPosition;
            set => _signal.GridPosition = value;
        }

        public bool Deleted
        {
            get => _signal.Deleted;
            set => _signal.Deleted = value;
        }

        public double XOffset
        {
            get => _xOffset;
            set => _xOffset = value;
        }

        public bool signalChanged { get =>_signalChanged; set=> _signalChanged = value; }
        public bool HighLight
        {
            get => _highLight;
            set=> _highLight = value;
        }
        public bool IsSignal => true;
        public bool IsDevice => false;
        public bool IsSelector => false;

        public bool IsEditing
        {
            get => isEditing;
            set
            {
                isEditing = value;
                NotifyPropertyChanged(()=> IsEditing);
            }
        }

        public double AutoScaledMax
        {
            get => autoScaledMax;
            set { autoScaledMax = value;
                // Notifies only while AutoScale is on. Otherwise Max does not read this value, so
                // nothing visible changes.
                if (AutoScale)
                {
                    NotifyPropertyChanged(() => Max);
                    NotifyPropertyChanged(() => MaxValue);
                }
            }
        }

        public double AutoScaledMin
        {
            get => autoScaledMin;
            set
            {
                autoScaledMin = value;
                // Same rule as AutoScaledMax: Min exposes this value only while AutoScale is on.
                if (AutoScale)
                {
                    NotifyPropertyChanged(() => Min);
                    NotifyPropertyChanged(() => MinValue);
                }
            }
        }

        /// <summary>
        /// These explicit implementations keep their own doubles and are reachable only through
        /// SignalContext. They are separate from the public MinValue and MaxValue strings, which
        /// show Min and Max.
        /// </summary>
        double SignalContext.MaxValue { get => _maxValue; set => _maxValue = value; }
        double SignalContext.MinValue { get=>_minValue; set=> _minValue = value; }

        public void Dispose()
        {
            Texts.PropertyChanged -= TextsOnPropertyChanged;
        }
    }
}
