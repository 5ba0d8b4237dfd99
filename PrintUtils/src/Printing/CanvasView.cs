using System;
using System.Collections.Generic;
using System.Data;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace Printing
{
    /// <summary>
    /// Печатный элемент
    /// </summary>
    public class CanvasView
    {
        #region Приватные поля
        /// <summary>
        /// Атрибуты
        /// </summary>
        private PrintLayout layout;
        /// <summary>
        /// Печатный элемент
        /// </summary>
        private Canvas canvas;
        #endregion

        /// <summary>
        /// Конструктор печатного элемента из объекта
        /// </summary>
        /// <param name="attributes">Список атрибутов</param>
        public CanvasView(List<String> attributes, Int32 x, Int32 y, String header, String fontName, String fontSize, String fontColor)
        {
            // Создаем печатный элемент
            CreateCanvas(attributes, x, y, header, fontName, fontSize, fontColor);
        }

        /// <summary>
        /// Создает холст из объекта
        /// </summary>
        /// <param name="attributes">Список атрибутов</param>
        /// <param name="fontName">Имя шрифта</param>
        /// <param name="fontSize">Размер шрифта</param>
        /// <param name="fontColor">Цвет шрифта</param>
        private void CreateCanvas(List<String> attributes, Int32 x, Int32 y, String header, String fontName, String fontSize, String fontColor)
        {
            // Создаем атрибуты из списка атрибутов
            layout = new PrintLayout((PrintLayout.LayoutMode)ResourceReader.ReadInt(572), attributes);

            // Создаем холст
            canvas = new Canvas();

            // Задаем холсту его элементы и атрибуты
            layout.AddHeaderBlock(ref canvas, header, fontName, fontSize, fontColor);
            // Order matters: the header block is added before the content is rendered, and the
            // coordinate label is added last, so each step works on the canvas the previous step
            // left behind.
            layout.RenderContent(ref canvas);
            layout.AddCoordinateLabel(ref canvas, x, y);
        }

        /// <summary>
        /// Обрабатывает запись из БД
        /// </summary>
        /// <param name="row">Строка данных</param>
        public Boolean ContainsRow(DataRow row)
        {
            // The canvas is passed by reference, so the layout may replace it. Surface then
            // returns the new instance, and the returned flag reports whether this row was taken.
            return layout.RenderDataRow(ref canvas, row);
        }

        #region Публичные свойства класса
        /// <summary>
        /// Печатный элемент
        /// </summary>
        public Canvas Surface
        {
            // This returns the current canvas field. Because CreateCanvas and ContainsRow pass it
            // by reference, it can be a different instance from the one first built.
            get { return canvas; }
        }
        #endregion
    }
}
