/*
 * Represents one group entry in the feed selector: its SNS id and name, a color index, and a brush
 * built from that index. Setting GroupColor raises its notification and then converts the index
 * through FacebookCommonModel.ConvertColorFromIndex into a new SolidColorBrush assigned to
 * GroupColorBrush. PushButtonCommand, created on first read, runs PushButton, which logs the press
 * and posts a feed-change request through CommunicationProxy with this item.
 */
using System.Windows.Media;
using _selmeTro.Common.Wpf.Manager;
using Common.Library;
using Common.Library.Mvvm;
using Facebook.Models;
using Livet.Commands;
using log4net;

namespace Facebook.ViewModels
{
    /// <summary>
    /// Item of the feed selector
    /// </summary>
    public class GroupSelecterItem : ViewModelBase
    {
        #region Field
        private string snsGroupId;
        private string snsGroupName;
        /// <summary>
        /// Zero by default, while groupColorBrush stays null until GroupColor is first assigned.
        /// </summary>
        private int groupColor;
        private Brush groupColorBrush;
        #endregion
        #region Property
        /// <summary>
        /// Property for SNS ID of the group
        /// </summary>
        public string SNSGroupId
        {
            get { return this.snsGroupId; }
            set
            {
                if (this.snsGroupId == value)
                    return;
                this.snsGroupId = value;
                RaisePropertyChanged(() => SNSGroupId);
            }
        }
        /// <summary>
        /// Property for SNS' name of the group
        /// </summary>
        public string SNSGroupName
        {
            get { return this.snsGroupName; }
            set
            {
                if (this.snsGroupName == value)
                    return;
                this.snsGroupName = value;
                RaisePropertyChanged(() => SNSGroupName);
            }
        }

        /// <summary>
        /// Property for color index of the group
        /// </summary>
        public int GroupColor
        {
            get { return this.groupColor; }
            set
            {
                // No equality check here, so every assignment, even of the same index, notifies
                // and builds a new brush; because GroupColorBrush compares references, that new
                // brush always notifies too.
                this.groupColor = value;
                RaisePropertyChanged(() => GroupColor);
                // The brush is assigned after GroupColor's notification, so a listener on
                // GroupColor still sees the previous brush.
                GroupColorBrush = new SolidColorBrush(FacebookCommonModel.ConvertColorFromIndex(value));
            }
        }

        /// <summary>
        /// Property for color of the group
        /// </summary>
        public Brush GroupColorBrush
        {
            get { return this.groupColorBrush; }
            set
            {
                if (this.groupColorBrush == value)
                    return;
                this.groupColorBrush = value;
                RaisePropertyChanged(() => GroupColorBrush);
            }
        }
        private ViewModelCommand pushButtonCommand;
        /// <summary>
        /// Command of push button
        /// </summary>
        public ViewModelCommand PushButtonCommand
        {
            get
            {
                if (this.pushButtonCommand == null)
                {
                    // Created once and reused for every later read of PushButtonCommand.
                    this.pushButtonCommand = new ViewModelCommand(PushButton);
                }
                return this.pushButtonCommand;
            }
        }

        #endregion

        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #region Constructer
        /// <summary>
        /// Constructer
        /// </summary>
        public GroupSelecterItem() : base()
        {
        }
        #endregion
        #region Public Method
        /// <summary>
        /// Event of push button
        /// </summary>
        public void PushButton()
        {
            logger.Info("[ダッシュボード]：フィードセレクタボタン押下");
            // Uses the two-argument PostMessage, passing only the request key and this item.
            CommunicationProxy.Instance.PostMessage(FacebookCommunicationKeyEnum.DASHBOARD_CHANGE_FEED_REQUEST, this);
        }
        #endregion
    }
}
