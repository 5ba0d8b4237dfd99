/*
 * An XML-serializable pair of a string value and an ErrorCode type, where the type is written to
 * and read from XML as text.
 */
namespace Core
{
    using System.Xml.Serialization;

    public class DataTableEntry
    {
        private string value;        
        private ErrorCode type;

        public DataTableEntry() { }

        public string Value {
            get { return this.value; }
            set { this.value = value; }
        }

        /// <summary>
        /// Kept out of XML; TypeName below stands in for it as the "Type" element.
        /// </summary>
        [XmlIgnore]
        public ErrorCode Type {
            get { return type; }
            set { type = value; }
        }

        [XmlElement("Type")]
        public string TypeName {
            // Converts through EnumConverter in both directions, so setting TypeName also changes
            // Type.
            get { return EnumConverter<ErrorCode>.ToText(Type); }
            set { Type = EnumConverter<ErrorCode>.FromText(value); }
        }
    }
}
