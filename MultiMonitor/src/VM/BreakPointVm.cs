/*
 * A view model that wraps an IBreakPoint for display. Tick, Description, RealTime and Type are
 * read from the wrapped object on each access. It adds a tick position in seconds plus an x
 * offset. Setting either TickInSeconds or Xoffset recomputes TickInSecondsWithOffset. Only that
 * derived property raises a change notification, so views bind to it.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using Callbacks;
using Utils.GUI.Common.MVVM;

namespace MultiMonitor.VM
{
    public class BreakPointVm : ModelBase, IBreakPoint, ISignalDisplay, IAutoScalable, IDeviceItem
    {
        /// <summary>
        /// The wrapped break point, kept for the object's lifetime and exposed through Original.
        /// </summary>
        private readonly IBreakPoint original;
        private double xoffset;
        private double tickInSeconds;
        private double tickInSecondsWithOffset;
        private IDevice device;

        public BreakPointVm(IBreakPoint original, DeviceVm owner, double tickInSeconds)
        {
            this.original = original;
            // Xoffset is set before TickInSeconds, so the first sum is tickInSeconds + 0.
            this.Xoffset = 0;
            this.TickInSeconds = tickInSeconds;
            this.Device = owner;
        }

        #region Xoffset change infuces TickInSecondsWithOffset, which then notifies view.
        public double Xoffset
        {
            get
            {
                return this.xoffset;
            }
            set
            {
                this.xoffset = value;
                // For example, with tickInSeconds 2.5, an Xoffset of 0.5 makes
                // TickInSecondsWithOffset 3.0 and notifies the view.
                this.TickInSecondsWithOffset = this.tickInSeconds + this.Xoffset;
            }
        }

        public double TickInSecondsWithOffset
        {
            get
            {
                return this.tickInSecondsWithOffset;
            } 
            private set
            {
                this.tickInSecondsWithOffset = value;
                // This is the only notification in the class. Setting Xoffset or TickInSeconds
                // alone raises nothing for those properties.
                base.NotifyPropertyChanged(() => this.TickInSecondsWithOffset);
            }
        }
        #endregion
        public double TickInSeconds
        {
            get
            {
                return this.tickInSeconds;
            }
            set
            {
                this.tickInSeconds = value;
                // Both setters use the same sum, so the derived value matches whichever input
                // changed last.
                this.TickInSecondsWithOffset = this.tickInSeconds + this.Xoffset;
            }
        }

        /// <summary>
        /// Original.
        /// </summary>
        public IBreakPoint Original
        {
            get
            {
                return this.original;
            }
        }

        // IBreakPoint

        public long Tick
        {
            // This reads straight through to the wrapped break point and stores no copy.
            get
            {
                return this.original.Tick;
            }
        }

        public string Description
        {
            get
            {
                return this.original.Description;
            }
            set
            {
            }
        }

        public UInt32 RealTime
        {
            get
            {
                return this.original.RealTime;
            }
        }


        public BreakPointType Type
        {
            get
            {
                return this.original.Type;
            }
        }

        /// <summary>
        /// The constructor stores the owning DeviceVm here. The setter replaces it without a change
        /// notification.
        /// </summary>
        public IDevice Device
        {
            get
            {
                return this.device;
            }
            set
            {
                device = value;
            }
        }
    }
}
