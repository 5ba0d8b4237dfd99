/*
 * Modal dialog that asks the user for a comment, pre-filled by the caller, and records which
 * button closed it. The constructor sets the title, info text, starting comment and button
 * captions. After ShowDialog returns, the caller reads Result to tell the comment choice from the
 * no-comment choice, and reads Comment for the edited text.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrintUtils
{
    public partial class CommentView : Window
    {
        #region [ Constants & Enums ]

        public enum CommentResult
        {
            /// <summary>
            /// UNDEFINED is the default of m_result, so Result stays UNDEFINED whenever the dialog
            /// closes without either click handler below running.
            /// </summary>
            UNDEFINED = 0,
            COMMENT = 1,
            NO_COMMENT = 2,
        }
        #endregion

        #region [ Variables ]
        CommentResult m_result;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public CommentView(string windowTitle,
            string infoText,
            string commentText,
            string OKButtonContent,
            string NoCommentButtonContent,
            string CancelButtonContent)
        {
            InitializeComponent();

            this.Title = windowTitle;
            CommentTextblock.Text = infoText;
            CommentTextBox.Text = commentText;
            OKButton.Content = OKButtonContent;
            NoCommentButton.Content = NoCommentButtonContent;
            CancelButton.Content = CancelButtonContent;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            m_result = CommentResult.COMMENT;
            // Both handlers set DialogResult to true, so ShowDialog cannot tell them apart; only
            // Result can.
            this.DialogResult = true;
            this.Close();
        }

        private void NoCommentButton_Click(object sender, RoutedEventArgs e)
        {
            m_result = CommentResult.NO_COMMENT;
            this.DialogResult = true;
            this.Close();
        }

        public string Comment
        {
            get
            {
                return CommentTextBox.Text;
            }
        }

        public CommentResult Result
        {
            get
            {
                return m_result;
            }
        }
    }
}
