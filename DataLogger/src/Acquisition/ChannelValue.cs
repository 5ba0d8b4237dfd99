/*
 * Turns a channel's raw payload into a number on demand. A value that has been set wins over
 * decoding, and a configured divisor is applied whenever Length matches a configured length.
 */
namespace Acquisition
{
    using CommUtils;
    using System;

    public struct ChannelValue
    {
        public byte ChannelId;
        public string Label;
        public ushort Length;
        public byte[] Payload;
        private double? cachedValue;
        public double Value
        {
            get
            {
                // Configured default returned when decoding fails or the text does not parse.
                double e = AppConfig.GetDouble(1544);
                // A set value still goes through the division below, so it comes back scaled when
                // Length matches.
                if (cachedValue.HasValue)
                    e = (double) cachedValue;
                else
                {
                    IECTypeConverter f = new IECTypeConverter();
                    string g = String.Empty;
                    // Decoded results are not stored in the cache, so every read converts Payload
                    // again.
                    if ( f.c63dbdce511fc05db0064f0a413efe684(this.Payload, this.Length, ref g) )
                        e = Double.TryParse(g, out double parsed) ? parsed : e;
                }

                if ( this.Length == AppConfig.GetInt(1552) )
                    e /= AppConfig.GetDouble(1556);

                return e;
            }
            set
            {
                // ChannelValue is a struct, so setting Value on a copy leaves the original's cache
                // unchanged.
                this.cachedValue = new double?(value);
            }
        }
    }
}
