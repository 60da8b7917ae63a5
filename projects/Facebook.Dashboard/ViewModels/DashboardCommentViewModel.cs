/*
 * Holds the display state of one comment under a dashboard post: its id, author name, author icon
 * path, text, update time and a display height. Each setter stores the value and calls
 * RaisePropertyChanged only when the new value differs by ==, so an equal assignment produces no
 * notification. Setting UpdateTime also rewrites UpdateTimeString, so callers set the time and
 * read the text. DashboardContributionViewModel writes Height, using NaN when its comments are
 * shown and 0 when they are hidden.
 */
using System;
using Common.Library;
using Common.Library.Mvvm;
using Common.Library.Utility;
using Facebook.Models;

namespace Facebook.ViewModels
{
    public class DashboardCommentViewModel : ViewModelBase
    {
        #region Field
        private string commentId;

        private string userName;

        private string userIconPath;

        private string comment;

        /// <summary>
        /// Starts at DateTime's default value, so assigning that same value later is ignored by the
        /// UpdateTime setter and UpdateTimeString then stays null.
        /// </summary>
        private DateTime updateTime = new DateTime();

        private string updateTimeString;

        /// <summary>
        /// Zero by default; if bound to a WPF Height, NaN means size to content and 0 collapses the
        /// comment.
        /// </summary>
        private double height;

        #endregion

        #region Property
        /// <summary>
        /// コメントID
        /// </summary>
        public string CommentId
        {
            get { return this.commentId; }
            set
            {
                if (this.commentId == value)
                    return;
                this.commentId = value;
                RaisePropertyChanged(() => CommentId);
            }
        }

        /// <summary>
        /// ユーザ名前
        /// </summary>
        public string UserName
        {
            get { return this.userName; }
            set
            {
                if (this.userName == value)
                    return;
                this.userName = value;
                RaisePropertyChanged(() => UserName);
            }
        }

        /// <summary>
        /// ユーザのアイコンパス
        /// </summary>
        public string UserIconPath
        {
            get { return this.userIconPath; }
            set
            {
                if (this.userIconPath == value)
                    return;
                this.userIconPath = value;
                RaisePropertyChanged(() => UserIconPath);
            }
        }

        /// <summary>
        /// コメント文
        /// </summary>
        public string Comment
        {
            get { return this.comment; }
            set
            {
                if (this.comment == value)
                    return;
                this.comment = value;
                RaisePropertyChanged(() => Comment);
            }
        }

        /// <summary>
        /// コメント更新時刻
        /// </summary>
        public DateTime UpdateTime
        {
            get { return this.updateTime; }
            set
            {
                if (this.updateTime == value)
                    return;
                this.updateTime = value;
                // The text is refreshed before UpdateTime's own notification, so a listener
                // reacting to UpdateTime already finds the matching string.
                UpdateTimeString = DateTimeUtility.ToTitleString(updateTime);
                RaisePropertyChanged(() => UpdateTime);
            }
        }

        /// <summary>
        /// コメント更新時刻テキスト
        /// </summary>
        public string UpdateTimeString
        {
            get { return this.updateTimeString; }
            set
            {
                if (this.updateTimeString == value)
                    return;
                this.updateTimeString = value;
                RaisePropertyChanged(() => UpdateTimeString);
            }
        }

        /// <summary>
        /// コメント表示の高さ
        /// </summary>
        public double Height
        {
            get { return this.height; }
            set
            {
                // Because NaN == NaN is false, assigning NaN again always passes this check and
                // raises another notification, while assigning 0 to an existing 0 is skipped.
                if (this.height == value)
                    return;
                this.height = value;
                RaisePropertyChanged(() => Height);
            }
        }

        #endregion
        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DashboardCommentViewModel()
            : base()
        { }

        #endregion
    }
}
