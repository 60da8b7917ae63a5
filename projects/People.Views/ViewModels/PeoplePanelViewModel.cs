/*
 * Drives the people panel: it loads saved people through PeopleModel, and
 * UpdatePeopleListForUserList sorts them into UserList, one display sequence of letter headers and
 * rows with an etc. group last. Each PeopleViewModel it creates receives this panel and its
 * PeopleEntityList, so a deletion made from a row edits the same list the panel rebuilds from. The
 * button commands set the mode field and call CheckMode, which turns it into three exclusive flags
 * and pushes edit mode onto every row. Adding checks a limit, then requests a registration dialog
 * by message, and that dialog's callback returns the panel to Normal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using log4net;
using Livet;
using Livet.Commands;
using Livet.Messaging;
using Common.Library;
using Common.Library.Mvvm;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using People.Models;
using _selmeTro.Common.Wpf;

namespace People.ViewModels
{
    public class PeoplePanelViewModel : ViewModelBase
    {
        private readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private PeopleModel peopleModel = null;
        /// <summary>
        /// Update has the same value as Edit, so CheckMode handles it through the Edit case.
        /// </summary>
        public enum DisplayMode { Normal, Add, Edit, Update = Edit }
        private DisplayMode mode;
        private ViewModelCommand peoplePanelUserListCommand;
        private ViewModelCommand peoplePanelCloseCommand;
        private ViewModelCommand peoplePanelEditCommand;
        private ViewModelCommand peoplePanelAddCommand;
        /// <summary>
        /// Holds PeopleCategoryViewModel headers and PeopleViewModel rows together in display
        /// order, which is why its element type is Object.
        /// </summary>
        private ObservableCollection<Object> userList = new ObservableCollection<Object>();
        private bool isNormalMode;
        private bool isEditMode;
        private bool isAddMode;
        private EventSweep esweep;
        /// <summary>
        /// Holds every row view model, etc. rows included, in sorted order. CheckMode walks this
        /// list, not UserList, to set IsEdit.
        /// </summary>
        private List<PeopleViewModel> peopleList = new List<PeopleViewModel>();
        /// <summary>
        /// These are the saved entities. Each PeopleViewModel keeps this same list instance, so
        /// replacing it through the PeopleEntityList setter leaves rows created earlier pointing at
        /// the old list.
        /// </summary>
        private List<EntityPeople> peopleEntityList = new List<EntityPeople>();
        private ObservableCollection<PeopleCategoryViewModel> peopleCategoryList = new ObservableCollection<PeopleCategoryViewModel>();
        public PeoplePanelViewModel()
        {
            esweep = new EventSweep();
            // Called first, with this instance and the EventSweep kept in esweep.
            // PeopleVisibilityStatusHandler below carries the matching
            // GlobalVariableManagerAttribute for PEOPLE_VISIBILITY_STATUS.
            GlobalVariableManagerAttribute.Construction(this, esweep);
            //ピープルパネルモード変更
            this.IsNormalMode = true;
            this.IsEditMode = false;
            this.IsAddMode = false;
            this.peopleModel = new PeopleModel();
            List<EntityPeople> entityList;
            // When Deserialize returns false, peopleEntityList stays the empty list from its
            // initializer, so the panel opens with no people.
            if (this.peopleModel.Deserialize(out entityList))
            {
                this.peopleEntityList = entityList;
            }
            // Builds UserList and PeopleList right away, so both hold rows before any command
            // runs.
            this.UpdatePeopleListForUserList();
        }
        #region プロパティ
        /// <summary>
        /// ピープルパネル閉じるボタンコマンド実行
        /// </summary>
        public ViewModelCommand PeoplePanelCloseCommand
        {
            get
            {
                // The command is created on first read and reused afterwards, so every binding
                // gets the same instance; the other three command properties work the same way.
                if (peoplePanelCloseCommand == null)
                {
                    peoplePanelCloseCommand = new ViewModelCommand(PeoplePanelClose);
                }
                return peoplePanelCloseCommand;
            }
        }
        /// <summary>
        /// ピープル一覧ボタンコマンド実行
        /// </summary>
        public ViewModelCommand PeoplePanelUserListCommand
        {
            get
            {
                if (peoplePanelUserListCommand == null)
                {
                    peoplePanelUserListCommand = new ViewModelCommand(PeoplePanelUserList);
                }
                return peoplePanelUserListCommand;
            }
        }
        /// <summary>
        /// ピープル編集ボタンコマンド実行
        /// </summary>
        public ViewModelCommand PeoplePanelEditCommand
        {
            get
            {
                if (peoplePanelEditCommand == null)
                {
                    peoplePanelEditCommand = new ViewModelCommand(PeoplePanelEdit);
                }
                return peoplePanelEditCommand;
            }
        }
        /// <summary>
        /// ピープル追加ボタンコマンド実行
        /// </summary>
        public ViewModelCommand PeoplePanelAddCommand
        {
            get
            {
                if (peoplePanelAddCommand == null)
                {
                    peoplePanelAddCommand = new ViewModelCommand(PeoplePanelAdd);
                }
                return peoplePanelAddCommand;
            }
        }
        /// <summary>
        /// 初期画面ユーザー一覧表示
        /// </summary>
        public bool IsNormalMode
        {
            get { return isNormalMode; }
            set
            {
                isNormalMode = value;
                this.RaisePropertyChanged("IsNormalMode");
            }
        }
        /// <summary>
        /// ユーザー一覧
        /// </summary>
        public ObservableCollection<Object> UserList
        {
            get { return userList; }
            set
            {
                userList = value;
                this.RaisePropertyChanged("UserList");
            }
        }
        /// <summary>
        /// ピープル編集モードプロパティ
        /// </summary>
        public bool IsEditMode
        {
            get { return isEditMode; }
            set
            {
                isEditMode = value;
                this.RaisePropertyChanged("IsEditMode");
            }
        }
        /// <summary>
        /// ピープル追加モードプロパティ
        /// </summary>
        public bool IsAddMode
        {
            get { return isAddMode; }
            set
            {
                isAddMode = value;
                this.RaisePropertyChanged("IsAddMode");
            }
        }
        public List<EntityPeople> PeopleEntityList
        {
            get { return peopleEntityList; }
            set
            {
                peopleEntityList = value;
                this.RaisePropertyChanged("PeopleEntityList");
            }
        }
        public List<PeopleViewModel> PeopleList
        {
            get { return peopleList; }
            set
            {
                peopleList = value;
                this.RaisePropertyChanged("PeopleList");
            }
        }
        /// <summary>
        /// The command methods assign the mode field directly and then call CheckMode, so this
        /// setter's "Mode" notification is raised only when Mode is set from outside.
        /// </summary>
        public PeoplePanelViewModel.DisplayMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                this.RaisePropertyChanged("Mode");
            }
        }
        public ObservableCollection<PeopleCategoryViewModel> PeopleCategoryList
        {
            get { return peopleCategoryList; }
        }
        #endregion

        #region メソッド
        /// <summary>
        /// Rebuilds UserList and PeopleList from peopleEntityList. After sorting with
        /// PeopleComparer, each person gets a category from the first character of Reading:
        /// uppercased and kept if it is A to Z, otherwise empty. A header is inserted whenever the
        /// category differs from the previous person's, so grouping relies on the sort placing
        /// equal initials next to each other. People with an empty category are held back and
        /// appended after one etc. header. Example: readings alpha, Amber, beta and 1x give A,
        /// alpha, Amber, B, beta, etc., 1x, assuming the sort keeps that order.
        /// </summary>
        public void UpdatePeopleListForUserList()
        {
            // Both lists are cleared because this method runs again after every deletion. The rows
            // it creates start with IsEdit false, so callers follow it with CheckMode.
            UserList.Clear();
            PeopleList.Clear();
            // Sorts in place, so the list every row holds ends up in this order too.
            this.peopleEntityList.Sort(new PeopleComparer());
            // Starts empty, so a first person without a letter category creates no header and goes
            // straight to the etc. list.
            String category = String.Empty;
            List<PeopleViewModel> etcPeopleList = new List<PeopleViewModel>();
            foreach (EntityPeople people in this.peopleEntityList)
            {
                //カテゴリ切り替わり判定
                String tempReading = String.Empty;
                //ふりがなが含まれていない場合
                if (people.Reading == null || people.Reading.Trim().Length == 0)
                {
                    tempReading = String.Empty;
                }
                else
                {
                    System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^[A-Z]+$");
                    // Kana, kanji, digits and symbols are unchanged by ToUpper and fail the A-Z
                    // match, so they also end up in etc.
                    var macthRegex = regex.Match(people.Reading.Substring(0, 1).ToUpper());
                    if (macthRegex.Success)
                    {
                        tempReading = people.Reading.Substring(0, 1).ToUpper();
                    }
                    else
                    {
                        tempReading = String.Empty;
                    }
                    
                }
                // A changed category starts a new group. Both branches add the person the same
                // way; they differ only in whether a header is created.
                if (category != tempReading)
                {
                    category = tempReading;
                    // カテゴリの作成
                    PeopleCategoryViewModel pcvm = new PeopleCategoryViewModel();
                    pcvm.Category = tempReading;
                    // No header is added for an empty category, because those rows go under the
                    // single etc. header appended after the loop.
                    if (!category.Equals(String.Empty))
                    {
                        UserList.Add(pcvm);
                    }
                    // PeopleModelの追加
                    PeopleViewModel peopleViewModel = new PeopleViewModel(people,this);
                    // Sets the SNS button visibilities from the entity's fields. Without this call
                    // all three stay at the Visibility default, Visible.
                    peopleViewModel.VisibilitySNSButton();
                    this.peopleList.Add(peopleViewModel);
                    if (category.Equals(String.Empty))
                    {
                        etcPeopleList.Add(peopleViewModel);
                    }
                    else
                    {
                        UserList.Add(peopleViewModel);
                    }
                }
                else
                {
                    // PeopleModelの追加
                    PeopleViewModel peopleViewModel = new PeopleViewModel(people,this);
                    peopleViewModel.VisibilitySNSButton();
                    this.peopleList.Add(peopleViewModel);
                    if (category.Equals(String.Empty))
                    {
                        etcPeopleList.Add(peopleViewModel);
                    }
                    else
                    {
                        UserList.Add(peopleViewModel);
                    }
                }

            }
            // The etc. group is added only if at least one person lacked a letter category, and it
            // always comes after every letter group.
            if (etcPeopleList.Count != 0)
            {
                // カテゴリの作成
                PeopleCategoryViewModel pc = new PeopleCategoryViewModel();
                pc.Category = "etc.";
                UserList.Add(pc);
                // Re-sorts the etc. rows by Shimei, with unnamed people last, instead of keeping
                // the PeopleComparer order.
                etcPeopleList.Sort(new PeopleEtcCategoryComparer());
                foreach (PeopleViewModel peopleViewModel in etcPeopleList)
                {
                    UserList.Add(peopleViewModel);
                }
            }

        }
        /// <summary>
        /// ピープルパネルモードチェック
        /// </summary>
        public void CheckMode()
        {
            // For each defined mode, exactly one of the three flags ends up true.
            switch (this.mode)
            {
                case DisplayMode.Normal:
                    this.IsNormalMode = true;
                    this.IsEditMode = false;
                    this.IsAddMode = false;
                    break;
                case DisplayMode.Edit:
                    this.IsNormalMode = false;
                    this.IsEditMode = true;
                    this.IsAddMode = false;
                    break;
                case DisplayMode.Add:
                    this.IsNormalMode = false;
                    this.IsEditMode = false;
                    this.IsAddMode = true;
                    break;
            }
            // Copies the edit flag to every row, etc. rows included, because each row exposes edit
            // state only through its own IsEdit.
            foreach (PeopleViewModel dataGrid in PeopleList)
            {
                dataGrid.IsEdit = this.IsEditMode;
            }
        }
        /// <summary>
        /// ピープルパネルクローズイベント
        /// </summary>
        public void PeoplePanelClose()
        {
            // Publishes true for PEOPLE_VISIBILITY_STATUS. PeopleVisibilityStatusHandler acts only
            // on false, so this value leaves the mode unchanged.
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.PEOPLE_VISIBILITY_STATUS, true);
            logger.Info("ピープルパネルクローズ");
        }
        /// <summary>
        /// ピープルパネルユーザーリスト表示イベント
        /// </summary>
        public void PeoplePanelUserList()
        {
            logger.Info("ユーザーリスト表示ボタン押下");
            this.mode = DisplayMode.Normal;
            this.CheckMode();
        }
        /// <summary>
        /// ピープル編集イベント
        /// </summary>
        public void PeoplePanelEdit()
        {
            logger.Info("ピープル編集ボタン押下");
            this.mode = DisplayMode.Edit;
            this.CheckMode();
        }
        /// <summary>
        /// ピープル追加イベント
        /// </summary>
        public void PeoplePanelAdd()
        {
            logger.Info("ピープル追加ボタン押下");
            this.mode = DisplayMode.Add;
            // The panel switches to Add before the limit check, so the Add flag is already set
            // while the limit warning is open. Both callbacks below return to Normal.
            this.CheckMode();
            EntityConfig config = (EntityConfig)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CONFIG);
            // Counts saved entities, not rows. Example: with PeoplesMax 50 and 50 saved people,
            // the W00015 dialog appears and no registration dialog opens.
            if (this.peopleEntityList.Count >= config.PeoplesMax)
            {
                String messageCode = "W00015";
                String message = String.Format("ピープルを{0}個以上作成することは出来ません。", config.PeoplesMax);
                // ロガーメッセージ
                logger.WarnFormat("{0} ({1})", message, messageCode);
                // The limit goes to the dialog as replacement text for the message code. The
                // message string built above is only written to the log.
                string[] replaceString = new string[] { config.PeoplesMax.ToString() };
                MDCommonDialog.ShowDialog(messageCode, MDCommonDialog.DialogButtonType.Ok, (result =>
                {
                    mode = DisplayMode.Normal;
                    this.CheckMode();
                }), replaceString);
            }
            else
            {
                EntityPeople people = new EntityPeople();
                // A fresh EntityPeople is handed to the dialog and is not added to
                // peopleEntityList here. The callback resets to Normal whatever button was
                // pressed.
                this.RegistrationDialogShow(people,this, (result =>
                {
                    mode = DisplayMode.Normal;
                    this.CheckMode();
                }));
            }

        }
        /// <summary>
        /// Bundles the entity, the panel and the callback into a DialogInfo and posts it under
        /// SEND_TO_OPENPEOPLEREGISTRATIONDIALOG. This method never invokes the callback itself, so
        /// resetting the mode or the row selection depends on the receiver calling it.
        /// </summary>
        public void RegistrationDialogShow(EntityPeople entityPeople, PeoplePanelViewModel peoplePanelViewModel, Action<DialogButtonEnum> callback)
        {
            DialogInfo info = new DialogInfo();
            info.CallBack = callback;
            info.EntityPeople = entityPeople; 
            info.PeoplePanelViewModel = peoplePanelViewModel;
            // イベント発行
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.SEND_TO_OPENPEOPLEREGISTRATIONDIALOG, "open", info);
        }
        // ピープルクローズ
        [GlobalVariableManagerAttribute(GlobalVariableKeyEnum.PEOPLE_VISIBILITY_STATUS)]
        public void PeopleVisibilityStatusHandler(object sender, PropertyChangeEventArgs e)
        {
            logger.Info(this.ToString() + "：GlobalVariableKeyEnum.PEOPLE_VISIBILITY_STATUS受信");
            // Reads the current value from the manager by the event's key rather than from the
            // event arguments. The cast requires a bool to be stored under that key.
            bool isVisibility = (bool)GlobalVariableManager.Instance.GetValue(e.Key);

            // Only a false value returns the panel to Normal.
            if (isVisibility == false)
            {
                mode = DisplayMode.Normal;
                this.CheckMode();
            }
        }
        // ダイアログ定義
        public class DialogInfo
        {
            /// <summary>
            /// Carries everything the message receiver gets for the registration dialog. CallBack
            /// is what returns the caller to its previous state.
            /// </summary>
            public Action<DialogButtonEnum> CallBack { get; set; }
            public EntityPeople EntityPeople { get; set; }            
            public PeoplePanelViewModel PeoplePanelViewModel { get; set; }
        }
        #endregion
    }
}
