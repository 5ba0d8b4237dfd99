/*
 * Wraps a WPF message box. A constructor stores the owner window, text, caption and, optionally,
 * the buttons. Show then passes those fields to MessageBox.Show together with an Information image
 * and a None default result, and returns the button the user chose.
 */
using System.Windows;
using MessageBoxService = System.Windows.MessageBox;

namespace App
{
    public class MessageDialog
    {
        #region Member variables

        private Window ownerWindow = null;
        private string caption = string.Empty;
        private string text = string.Empty;
        private MessageBoxButton buttons = MessageBoxButton.OK;
        private MessageBoxImage image = MessageBoxImage.Information;
        private MessageBoxResult defaultResult = MessageBoxResult.None;

        #endregion

        #region Constructor

        /// <summary>
        /// With this constructor the buttons stay at their initial OK.
        /// </summary>
        public MessageDialog(Window oOwnerWnd, string sText, string sCaption)
        {
            this.ownerWindow = oOwnerWnd;
            this.text = sText;
            this.caption = sCaption;
        }

        public MessageDialog(Window oOwnerWnd, string sText, string sCaption, MessageBoxButton yEnButtons)
        {
            // These fields are set to their initializer values before the arguments overwrite
            // text, caption and buttons.
            this.caption = string.Empty;
            this.text = string.Empty;
            this.buttons = MessageBoxButton.OK;
            this.image = MessageBoxImage.Information;
            this.defaultResult = MessageBoxResult.None;

            this.ownerWindow = oOwnerWnd;
            this.text = sText;
            this.caption = sCaption;
            this.buttons = yEnButtons;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Each call opens a new modal box owned by ownerWindow, so Show can be called more than
        /// once.
        /// </summary>
        public MessageBoxResult Show()
        {
            return MessageBoxService.Show(
                this.ownerWindow,
                this.text,
                this.caption,
                this.buttons,
                this.image,
                this.defaultResult);
        }

        #endregion
    }
}
