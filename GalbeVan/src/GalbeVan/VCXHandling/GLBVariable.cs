/*
 * Holds one global variable as the strings read from a GLB package and derives two numbers from
 * them. IECType maps the Type string, ignoring case, to a type code and gives 0 with a logged
 * warning for any type it does not list. NumericScale parses Scale with invariant culture after
 * removing every '#'.
 */
using System;
using System.Globalization;
using RendaNia.EventReporting;

namespace GalbeVan.VCXHandling
{
    public class GLBVariable : Variable
    {
        /// <summary>
        /// Type and Scale can only be set from outside; they are read back only through IECType and
        /// NumericScale.
        /// </summary>
        public string Type 
        {
            private get;
            set;
        }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Size { get; set; }
        public string BaseType { get; set; }
        public double NumericScale
        {
            get
            {
                return ConvertScaleToDouble(Scale);
            }
        }
        public string Scale
        {
            private get;
            set;
        }

        public string Unit { get; set; }

        public GLBVariable()
        {
        }

        /// <summary>
        /// Several spellings share a code, for example UINT8 and INT8U both give 0x06, and UINT16
        /// and INT16U both give 0x07.
        /// </summary>
        private int ConvertToIECType(string type)
        {
            switch (type.ToUpper())
            {
                case "FRAC32":
                    return 0x04;
                case "REAL4":
                    return 0x0A;
                case "SINT16":
                    return 0x03;
                case "WORD16":
                    return 0x12;
                case "UINT32":
                    return 0x08;
                case "FRAC64":
                    return 0x05;
                case "BOOL":
                    return 0x08;
                case "SINT32":
                    return 0x04;
                case "UINT16":
                    return 0x07;
                case "BOOLEAN":
                    return 0x01;
                case "UWORD8":
                    return 0x11;
                case "INT8U":
                    return 0x06;
                case "UINT8":
                    return 0x06;
                case "FRAC16":
                    return 0x03;
                case "INT32U":
                    return 0x08;
                case "INT16U":
                    return 0x07;
                case "U32_T":
                    return 0x08;
                case "SINT8":
                    return 0x02;
                case "INT8S":
                    return 0x02;
                case "UWORD16":
                    return 0x12;
                case "UINT64":
                    return 0x09;

            }
            // This runs on every IECType read, so an unknown type is logged once per read.
            EventStorage.AddEvent(new DCTEvent("GLB type " + type + " not found! Variable: " + this.Name, DCTEvent.EventType.WARNING));
            return 0x00;
        }

        private double ConvertScaleToDouble(string scale)
        {
            // A null Scale keeps this default of 1.
            double result = 1;
            
            if (scale != null)
            {
                scale = scale.Replace("#", "");
                
                // TryParse overwrites result with 0 when parsing fails, so an unparsable scale
                // gives 0 rather than 1; "1,000.5#" becomes "1,000.5" and parses to 1000.5.
                double.TryParse(scale, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result);
                
            }

            return result;
        }         

        /// <summary>
        /// Type must be set before this is read, because ToUpper on a null Type throws.
        /// </summary>
        public int IECType
        {
            get
            {
                return ConvertToIECType(this.Type);
            }
        }

        public string VariableName
        {
            get { return Name; }
        }
    }
}
