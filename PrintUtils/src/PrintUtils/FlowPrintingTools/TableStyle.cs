using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;

namespace PrintUtils.FlowPrintingTools
{
    /// <summary>
    /// These defaults are created per instance, so changing one Definition's style does not affect
    /// other instances.
    /// </summary>
    public class TableStyle
    {
        private Brush _headerBackground = Brushes.LightGray;
        private Brush _tableRow1Color = Brushes.White;
        /// <summary>
        /// The second row colour is parsed from a hex string, giving a very light grey for
        /// alternate rows.
        /// </summary>
        private Brush _tableRow2Color = (Brush)new BrushConverter().ConvertFromString("#EDEDED");
        private double _fontSize = 10;
        private FontFamily _fontFamily = new FontFamily("Verdana");

        /// <summary>
        /// Table header background brush
        /// </summary>
        public Brush TableHeaderBackgroud
        {
            get { return _headerBackground; }
            set { _headerBackground = value; }
        }


        /// <summary>
        /// Table row 1 background brush
        /// </summary>
        public Brush TableRow1Color
        {
            get { return _tableRow1Color; }
            set { _tableRow1Color = value; }
        }

        /// <summary>
        /// Table row 2 background brush
        /// </summary>
        public Brush TableRow2Color
        {
            get { return _tableRow2Color; }
            set { _tableRow2Color = value; }
        }

        /// <summary>
        /// Font size of table font
        /// </summary>
        public double FontSize
        {
            get { return _fontSize; }
            set { _fontSize = value; }
        }

        /// <summary>
        /// Table font family
        /// </summary>
        public FontFamily FontFamily
        {
            get { return _fontFamily; }
            set { _fontFamily = value; }
        }
    }
}
