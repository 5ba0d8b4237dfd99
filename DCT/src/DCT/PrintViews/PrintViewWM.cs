/*
 * Wraps one printable item for binding in a print view, adding a Print flag and an optional shared
 * comment that overrides the item's own comment for display. Setters raise change notifications
 * for dependent properties, so the view re-reads the comment and CommentEditEnabled when the flags
 * change.
 */
using App.Drives;
using DCT.PrintViews;
using PrintOptions = Printing.IPrintableItem;

namespace DCT.PrintViews
{
    [System.Serializable]
    public class PrintViewWM : ObservableBase
    {
        /// <summary>
        /// When true, Comment reads CommonCommentValue instead of the item's own comment.
        /// </summary>
        private bool _useCommonComment;
        private bool _Print;
        private string _comment = string.Empty;
        private string _commonCommentValue = string.Empty;
        public PrintViewWM(PrintOptions printView)
        {
            Model = printView;
        }

        public PrintOptions Model { get; private set; }
        public bool UseCommonComment
        {
            get
            {
                return _useCommonComment;
            }
            set
            {
                _useCommonComment = value;
                RaisePropertyChangedFor(() => Model.Comment);
                RaisePropertyChangedFor(() => CommentEditEnabled);
            }
        }

        public string CommonCommentValue
        {
            get
            {
                return _commonCommentValue;
            }
            // Notification is raised only when the common value is the one Comment shows.
            set
            {
                _commonCommentValue = value;
                if (UseCommonComment)
                    RaisePropertyChangedFor(() => Model.Comment);
            }
        }

        public string Comment
        {
            get {
                if (UseCommonComment)
                    return CommonCommentValue;
                return Model.Comment; 
            }
            // Writes go to the item even while the common comment is shown, so the item keeps its
            // own text.
            set { Model.Comment = value; }
        }

        public bool PrintComment
        {
            get { return Model.PrintComment; }
            set {
                Model.PrintComment = value;
                RaisePropertyChangedFor(() => PrintComment);
                RaisePropertyChangedFor(() => CommentEditEnabled);
            }
        }

        public bool Print
        {
            get { return _Print; }
            set
            {
                _Print = value;
                RaisePropertyChangedFor(() => Print);
                RaisePropertyChangedFor(() => CommentEditEnabled);

            }
        }

        /// <summary>
        /// Editing is allowed whenever the common comment is used; otherwise only when both Print
        /// and the item's PrintComment are true, so Print true with PrintComment false gives false.
        /// </summary>
        public bool CommentEditEnabled
        {
            get
            {
                if (UseCommonComment)
                    return true;
                else
                    return Print ? Model.PrintComment : false;
            }
        }
    }
}
