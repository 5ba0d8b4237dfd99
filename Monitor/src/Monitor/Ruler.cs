namespace Monitor
{
    /// <summary>
    /// One ruler. Position is an X value for Left/Right and a pixel Y for Top/Bottom; LinePosition
    /// is the pixel where it was last drawn.
    /// </summary>
    public class Ruler
    {
        private double offset;

        public Ruler(RulerType type)
        {
            Type = type;
        }

        public RulerType Type { get; private set; }

        public bool IsHorizontal
        {
            get { return Type == RulerType.Top || Type == RulerType.Bottom; }
        }

        public double Position { get; set; }

        public double LinePosition { get; set; }

        /// <summary>
        /// Stores where Position lies inside min..max, as a fraction of the range.
        /// </summary>
        public void XOffsetValues(double minimum, double maximum)
        {
            double range = maximum - minimum;
            offset = range == 0 ? 0 : (Position - minimum) / range;
        }

        /// <summary>
        /// The position at the stored fraction of the new range min..max.
        /// </summary>
        public double ReturnPositionFromValue(double minimum, double maximum)
        {
            return minimum + offset * (maximum - minimum);
        }
    }
}
