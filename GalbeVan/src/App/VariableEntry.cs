using System;

namespace App {
    /// <summary>
    /// Eine globale Variable des GLB-Paketes.
    /// </summary>
    public class VariableEntry : ILabeled {
        private string type;
        private string name;
        private string address;
        private string size;
        private string baseType;
        private string scale;
        private string unit;

        public VariableEntry() {
        }

        /// <summary>
        /// BOOL, BYTE, WORD, DINT (=INT32), UDINT (=UINT32), REAL (=FLOAT32), LINT (=INT64) und LREAL (=FLOAT64) :
        /// Type ist der Datentyp der Varibale. Um aussagefähige Fehlermeldungen zu kriegen
        /// </summary>
        public string Type { private get => type; set => type = value; }
        /// <summary>
        /// Typischerweise : VAR_INT, VAR_TRIGGER, VAR_DIGOUT
        /// </summary>
        public string Name { get => name; set => name = value; }
        /// <summary>
        /// Typischerweise _%Q*,%I*
        /// </summary>
        public string Address { get => address; set => address = value; }
        /// <summary>
        /// 1-8, je nach Type.
        /// </summary>
        public string Size { get => size; set => size = value; }
        /// <summary>
        /// Global, Input oder Output.
        /// </summary>
        public string BaseType { get => baseType; set => baseType = value; }
        /// <summary>
        /// Der Faktor, der zur Umrechnung des Integers aus der PLC in den Double der im Diagramm angezeift wird.
        /// </summary>
        public double ScaleFactor => ParseScale(Scale);
        /// <summary>
        /// Umrechung der PLC-Integervariablen in einen "realen" Wert.
        /// </summary>
        public string Scale { private get => scale; set => scale = value; }
        /// <summary>
        /// Einheit der Variablen.
        /// </summary>
        public string Unit { get => unit; set => unit = value; }
        /// <summary>
        /// Liefert den Index des Datentyps. Bei unbekanntem Typ wird ein Fehler protokolliert.
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        private int TypeIndex(string typeName) {
            // ToUpper makes the match case-insensitive; a null Type throws here.
            switch (typeName.ToUpper()) {
                case "BOOL":
                    return 0;
                case "BYTE":
                    return 1;
                case "WORD":
                    return 2;
                case "DINT":
                    return 3;
                case "UDINT":
                    return 4;
                case "REAL":
                    return 5;
                case "LINT":
                    return 6;
                case "LREAL":
                    return 7;
                case "STRING":
                    return 8;
                case "STRUCT":
                    return 9;
                case "XYZRTZ":
                    return 10;
                case "ARRAY":
                    return 11;
                case "INT16":
                    return 12;
                case "INT64":
                    return 13;
                case "INT8":
                    return 14;
                case "REAL32":
                    return 15;
                case "REAL64":
                    return 16;
                case "UINT16":
                    return 17;
                case "UINT64":
                    return 18;
                case "UINT8":
                    return 19;
                default:
                    // An unknown type is logged on every read of Size2, because the index is not
                    // stored.
                    Logger.Log(new LogEntry(
                        "VariableEntry.TypeIndex(" + typeName + ") unbekannt in Variable " + Name,
                        LogEntry.LogLevel.Error));
                        return -1;
            }
        }
        /// <summary>
        /// Returns 1 when there is no scale text, and 0 when the text does not parse, since
        /// TryParse sets factor to 0 on failure. Single quotes are removed first, so "1'000" parses
        /// as 1000.
        /// </summary>
        private double ParseScale(string scaleText) {
            double factor = 1;
            if (scaleText != null) {
                scaleText = scaleText.Replace("'", "");
                double.TryParse(scaleText, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out factor);
            }
            return factor;
        }
        /// <summary>
        /// Despite the name, this is the type index from TypeIndex, not a size; -1 marks an unknown
        /// type.
        /// </summary>
        public int Size2 => TypeIndex(Type);
        public string Label => Name;
    }
}
