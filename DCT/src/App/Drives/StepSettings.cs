/*
 * Holds step settings: a mode, a selected item, a step value and interval, a sample interval and a
 * common Y range, each set from the constant pool when constructed. All but one property are plain
 * per-instance fields.
 */
namespace App.Drives
{
    public class StepSettings
    {
        /// <summary>
        /// The numbers are explicit because the constructor casts a pooled integer to this type,
        /// and an integer outside 0 to 2 still casts without error.
        /// </summary>
        public enum StepMode
        {
            Off = 0,
            Fixed = 1,
            Variable = 2
        }

        private StepMode stepType;
        private GalbeVan.Item stepItem;
        private long stepValue;
        private long stepInterval;
        private int sampleInterval;
        private double commonYMin;
        private double commonYMax;

        public StepMode StepType { get { return stepType; } set { stepType = value; } }
        public GalbeVan.Item StepItem { get { return stepItem; } set { stepItem = value; } }
        public long StepValue { get { return stepValue; } set { stepValue = value; } }
        public long StepInterval { get { return stepInterval; } set { stepInterval = value; } }
        /// <summary>
        /// Not stored per instance: it reads and writes the global monitor options, so setting it
        /// on any StepSettings changes it everywhere those options are read.
        /// </summary>
        public bool TimeFromZero { get { return AppHost.Options.MonitorOptions.TimeFromZero; } set { AppHost.Options.MonitorOptions.TimeFromZero = value; } }
        public int SampleInterval { get { return sampleInterval; } set { sampleInterval = value; } }
        public double CommonYMin { get { return commonYMin; } set { commonYMin = value; } }
        public double CommonYMax { get { return commonYMax; } set { commonYMax = value; } }

        public StepSettings()
        {
            StepType = (StepMode)ConstantPool.ReadInt32(19608);
            // No item is chosen by default, so StepItem may be null.
            StepItem = null;
            // StepValue and StepInterval are long but only get 32-bit defaults, widened on
            // assignment.
            StepValue = ConstantPool.ReadInt32(19612);
            StepInterval = ConstantPool.ReadInt32(19616);
            SampleInterval = ConstantPool.ReadInt32(19620);
            CommonYMin = ConstantPool.ReadDouble(19624);
            CommonYMax = ConstantPool.ReadDouble(19632);
        }
    }
}
