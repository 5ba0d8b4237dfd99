using System.Windows;

namespace RendaNia.UIComponents
{
    /// <summary>
    /// Asks the user to confirm an action with OK or Cancel.
    /// </summary>
    public class ConfirmActionMessageBox
    {
        private System.Windows.Window m_owner;
        private string m_title;
        private string m_message;

        public ConfirmActionMessageBox(System.Windows.Window owner, string title, string message)
        {
            m_owner = owner;
            m_title = title;
            m_message = message;
        }

        /// <summary>
        /// Shows the question modally; OK confirms the action.
        /// </summary>
        public MessageBoxResult Show()
        {
            return CustomMessageBox.Show(m_owner, m_message, m_title, MessageBoxButton.OKCancel, MessageBoxImage.Question);
        }
    }
}
