/*
 * Holds one row of the dashboard's member list: the user's name, id and icon file path, each
 * raising PropertyChanged through its setter so bound views update.
 * DashboardGroupMemberBaseViewModel fills these from a member's JSON object and sets UserId and
 * UserIconPath together from the same id.
 */
namespace Facebook.ViewModels
{
    #region using


    using Common.Library.Mvvm;

    #endregion

    /// <summary>
    /// ダッシュボード画面のグループメンバーを管理したViewModel
    /// </summary>
    public class DashboardGroupMemberViewModel : ViewModelBase
    {
        #region インスタンス変数
        private string userIconPath;
        /// <summary>
        /// ユーザアイコンのファイルパスプロパティ
        /// </summary>
        public string UserIconPath
        {
            get
            {
                return this.userIconPath;
            }

            set
            {
                // The setters check with == first, which compares strings by value, so assigning
                // the same text again raises no notification; UserName and UserId work the same
                // way.
                if (this.userIconPath == value)
                {
                    return;
                }

                this.userIconPath = value;
                this.RaisePropertyChanged(() => this.UserIconPath);
            }
        }

        private string userName;
        /// <summary>
        /// ユーザ名プロパティ
        /// </summary>
        public string UserName
        {
            get
            {
                return this.userName;
            }

            set
            {
                if (this.userName == value)
                {
                    return;
                }

                this.userName = value;
                this.RaisePropertyChanged(() => this.UserName);
            }
        }

        private string userId;
        /// <summary>
        /// ユーザIDプロパティ
        /// </summary>
        public string UserId
        {
            get
            {
                return this.userId;
            }

            set
            {
                if (this.userId == value)
                {
                    return;
                }

                this.userId = value;
                this.RaisePropertyChanged(() => this.UserId);
            }
        }

        #endregion
    }
}
