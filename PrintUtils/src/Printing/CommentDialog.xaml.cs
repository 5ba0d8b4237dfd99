/*
 * Shows a modal prompt whose title, message, starting text and three button captions come from the
 * constructor. The OK and no-comment handlers record the choice in _resultType, then close with
 * DialogResult true. Afterwards the caller reads Result and Comment.
 */
using System.Windows;
using System.Windows.Controls;

namespace Printing
{
    /// <summary>
    /// Interaction logic for CommentDialog.xaml
    /// </summary>
    public partial class CommentDialog : Window
    {
        public enum CommentResult
        {
            Ok = 0,
            NoComment = 1,
            Cancel = 2
        }

        /// <summary>
        /// Starts as Ok, the enum's zero value, until a handler sets it.
        /// </summary>
        private CommentResult _resultType;

        /// <summary>
        /// Maintains the comment
        /// </summary>
        public string Comment { get { return CommentTextBox.Text; } }
        /// <summary>
        /// Maintains the result type
        /// </summary>
        public CommentResult Result { get { return _resultType; } }

        /// <summary>
        /// Constructor
        /// </summary>
        public CommentDialog(string title, string message, string text, string okayButtonCaption, string noCommentButtonCaption, string cancelButtonCaption)
        {
            // Must run first, because the named controls below are created from the XAML here.
            InitializeComponent();
            Title = title;
            CommentPrompt.Text = message;
            CommentTextBox.Text = text;
            OkButton.Content = okayButtonCaption;
            NoCommentButton.Content = noCommentButtonCaption;
            CancelButton.Content = cancelButtonCaption;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            _resultType = CommentResult.Ok;
            // Both handlers return true from ShowDialog, so Result is what tells OK from no
            // comment.
            DialogResult = true;
            Close();
        }

        private void NoCommentButton_Click(object sender, RoutedEventArgs e)
        {
            _resultType = CommentResult.NoComment;
            DialogResult = true;
            Close();
        }
    }
}
