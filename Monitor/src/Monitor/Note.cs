/*
 * Holds a note's text and the point it belongs at; the constructor sets both and either can change
 * afterwards.
 */
using System.Windows;

namespace Monitor
{
    public class Note
    {
        #region Public Properties

        public string NoteText { get; set; }

        public Point Position { get; set; }

        #endregion

        /** Constructor for a note */
        public Note(string text, Point pos)
        {
            this.NoteText = text;
            this.Position = pos;
        }
    }
}
