/*
 * Backs a small dialog for choosing how the windows list is sorted: one key out of five combobox
 * entries plus an ascending/descending toggle. On construction it builds the key list and
 * preselects the key and direction stored in the EntityUserConfig held by GlobalVariableManager.
 * OpenDialog sets IsEditing, OK writes the choice back to that shared config, and Cancel restores
 * the selection from it. Each change of IsEditing is posted as a DIALOG_STATE message tagged
 * "editSortDialog", while incoming "editGroupDialog" messages set IsOtherDialogEdit, and the two
 * flags together decide IsOperationEnable. GetAutoSortDescriptionsList turns the current selection
 * into SortDescription entries that always end with CreateDate.
 */
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using _Application.Resource.Properties;
using Common.Library;
using Common.Library.AutoResort;
using Common.Library.Mvvm;
using Desktop.Models;
using Livet.Commands;
using Livet.Messaging;
using log4net;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;

namespace Desktop.ViewModels.WindowsListSort
{
    /// <summary>
    /// 一覧並び替えのViewModel
    /// </summary>
    public class WindowsListEditSortMiniDialogViewModel : ViewModelBase
    {
        #region ログ
        /// <summary> ログ </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region 定数

        /// <summary> ソート順：昇順 </summary>
        private const string ASCENDING = "Ascending";

        /// <summary> ソート順：降順 </summary>
        private const string DESCENDING = "Descending";

        /// <summary> アイテムタイプ </summary>
        private const string ITEMTYPE = "ItemType";

        /// <summary> 拡張子 </summary>
        private const string FILEEXTENSION = "FileExtension";

        /// <summary> 最前面 </summary>
        private const string ZINDEX = "ZIndex";

        /// <summary> 作成日 </summary>
        private const string CREATEDATE = "CreateDate";

        /// <summary> タイトル </summary>
        private const string TITLE = "Title";

        /// <summary> 編集日 </summary>
        private const string EDITDATE = "EditDate";
        #endregion

        /// <summary> デリゲート解除用 </summary>
        private EventSweep esweep;

        /// <summary> setプロパティ用 </summary>
        private WindowsListComboBoxItem title = new WindowsListComboBoxItem();

        /// <summary> setプロパティ用 </summary>
        private WindowsListComboBoxItem createDate = new WindowsListComboBoxItem();

        /// <summary> setプロパティ用 </summary>
        private WindowsListComboBoxItem editDate = new WindowsListComboBoxItem();

        /// <summary> setプロパティ用 </summary>
        private WindowsListComboBoxItem itemType = new WindowsListComboBoxItem();

        /// <summary> setプロパティ用 </summary>
        private WindowsListComboBoxItem zindex = new WindowsListComboBoxItem();

        /// <summary> ソートキーのリスト </summary>
        private ObservableCollection<WindowsListComboBoxItem> sortKeyList = new ObservableCollection<WindowsListComboBoxItem>();

        /// <summary>
        /// ソートキーのリスト
        /// </summary>
        public ObservableCollection<WindowsListComboBoxItem> SortKeyList
        {
            get
            {
                return this.sortKeyList;
            }
            private set
            {
                // The setter compares references only, so assigning the same collection raises no
                // notification.
                if (this.sortKeyList != value)
                {
                    this.sortKeyList = value;
                    RaisePropertyChanged(() => SortKeyList);
                }
            }
        }

        /// <summary> 選択されているソートキー </summary>
        private WindowsListComboBoxItem selectedSortComboBoxItem;

        /// <summary>
        /// 選択されているソートキー
        /// </summary>
        public WindowsListComboBoxItem SelectedSortComboBoxItem
        {
            get
            {
                return this.selectedSortComboBoxItem;
            }
            set
            {
                // Selection is compared by reference, so the value must be one of the instances
                // held in SortKeyList for the combobox to show it as selected.
                if (this.selectedSortComboBoxItem != value)
                {
                    this.selectedSortComboBoxItem = value;
                    RaisePropertyChanged(() => SelectedSortComboBoxItem);
                }
            }
        }
        /// <summary> 選択されている昇順降順</summary>
        private bool? selectedOrderToggle;

        /// <summary>
        /// 選択されている昇順降順を参照
        /// </summary>
        public bool? SelectedOrderToggle
        {
            get
            {
                return this.selectedOrderToggle;
            }
            set
            {
                // null is a valid third state; OK and GetAutoSortDescriptionsList both treat it as
                // descending.
                if (this.selectedOrderToggle != value)
                {
                    this.selectedOrderToggle = value;
                    RaisePropertyChanged(() => SelectedOrderToggle);
                }
            }
        }

        /// <summary> 他のダイアログで編集中か</summary>
        private bool isOtherDialogEdit;

        /// <summary>
        /// 他のダイアログで編集中か参照
        /// </summary>
        public bool IsOtherDialogEdit
        {
            get { return this.isOtherDialogEdit; }
            set
            {
                // Only IsOperationEnable is notified, because that is the value derived from this
                // flag.
                if (this.isOtherDialogEdit == value)
                {
                    return;
                }
                this.isOtherDialogEdit = value;
                RaisePropertyChanged(() => IsOperationEnable);
            }
        }

        /// <summary>
        /// 既存の一覧からの操作が可能かどうかを表す値を取得
        /// </summary>
        public bool IsOperationEnable
        {
            get
            {
                // Operations on the existing list are allowed only when neither this dialog nor
                // the group editing dialog is open; for example, isEditing false and
                // isOtherDialogEdit true gives false.
                return !isEditing && !(this.isOtherDialogEdit);
            }
        }

        /// <summary> 編集中かどうか</summary>
        private bool isEditing;

        /// <summary>
        /// 編集中かどうか参照
        /// </summary>
        public bool IsEditing
        {
            get { return this.isEditing; }
            set
            {
                if (this.isEditing == value)
                {
                    return;
                }
                this.isEditing = value;
                // The state is broadcast before the local notifications, so other listeners on
                // DIALOG_STATE learn that this dialog opened or closed even if nothing in this
                // view reacts.
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.DIALOG_STATE, "editSortDialog", this.isEditing);
                RaisePropertyChanged(() => IsOperationEnable);
                RaisePropertyChanged(() => IsEditing);
            }
        }

        /// <summary>
        /// 昇順降順入れ替えコマンド
        /// </summary>
        private ViewModelCommand editSortDirectionChangeCommand;

        /// <summary> 昇順降順入れ替えコマンド参照</summary>
        public ViewModelCommand EditSortDirectionChangeCommand
        {
            get
            {
                // Each command is created lazily on first read and the same instance is returned
                // afterwards.
                if (this.editSortDirectionChangeCommand == null)
                    this.editSortDirectionChangeCommand = new ViewModelCommand(EditSortDirectionChange);

                return this.editSortDirectionChangeCommand;
            }
        }

        /// <summary>
        /// ソートダイアログ決定ボタンクリック
        /// </summary>
        private ViewModelCommand editSortOkCommand;

        /// <summary> ソートダイアログ決定ボタンクリック参照</summary>
        public ViewModelCommand EditSortOkCommand
        {
            get
            {
                // The OK command stays disabled while CommandEnableConditions reports a display
                // update in progress.
                if (this.editSortOkCommand == null)
                    this.editSortOkCommand = new ViewModelCommand(EditSortOk, () => { return !CommandEnableConditions.IsDisplayUpdating(); });

                return this.editSortOkCommand;
            }
        }

        /// <summary>
        /// ソートダイアログキャンセルボタンクリック
        /// </summary>
        private ViewModelCommand editSortCancelCommand;

        /// <summary> ソートダイアログキャンセルボタンクリック参照</summary>
        public ViewModelCommand EditSortCancelCommand
        {
            get
            {
                if (this.editSortCancelCommand == null)
                    this.editSortCancelCommand = new ViewModelCommand(EditSortCancel);

                return this.editSortCancelCommand;
            }
        }

        /// <summary>
        /// ソートダイアログを開く処理
        /// </summary>
        private ViewModelCommand openDialogCommand;

        /// <summary>
        /// ソートダイアログを開く処理の参照
        /// </summary>
        public ViewModelCommand OpenDialogCommand
        {
            get
            {
                if (this.openDialogCommand == null)
                    this.openDialogCommand = new ViewModelCommand(OpenDialog);
                return this.openDialogCommand;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WindowsListEditSortMiniDialogViewModel()
        {
            // EventSweep must exist before Construction receives it, because it is what
            // OnUninitialize later uses to leave the listeners.
            this.esweep = new EventSweep();//デリゲート解除用
            //メッセージハンドラー初期化
            CommunicationProxyAttribute.Construction(this, this.esweep);
            // The list must be filled before SetComboboxState runs, since that method selects the
            // item instances that SetComboboxItem adds to the list.
            EntityUserConfig userConfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.USER_CONFIG_INFO)as EntityUserConfig;
            //コンボボックスのアイテムを読出し
            SetComboboxItem();
            //デフォルト設定反映
            SetComboboxState(userConfig);
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        public override void OnInitialize()
        {
            base.OnInitialize();
        }

        /// <summary>
        /// 終了処理※デリゲート解除用
        /// </summary>
        protected override void OnUninitialize()
        {
            base.OnUninitialize();
            // Listeners are left after the base cleanup so that this view model no longer receives
            // DIALOG_STATE messages once it is uninitialized.
            if (this.esweep != null)
            {
                this.esweep.LeaveEventListener();
            }
        }

        /// <summary>
        /// 昇順降順入れ替え処理
        /// </summary>
        public void EditSortDirectionChange()
        {
            // Flips true to false and false to true; a null toggle stays null, so the button does
            // nothing until a direction has been set.
            SelectedOrderToggle = (SelectedOrderToggle == null) ? null : !SelectedOrderToggle;
        }

        #region 仕分け用EditBoxのEditBox用のメソッド
        /// <summary>
        /// ソートOK設定
        /// </summary>
        public void EditSortOk()
        {
            //値の取得
            EntityUserConfig userConfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.USER_CONFIG_INFO) as EntityUserConfig;
            // Only an explicit true is stored as "Ascending"; false and null both store
            // "Descending".
            userConfig.SortDirection = this.SelectedOrderToggle == true ? ASCENDING : DESCENDING;
            // The stored name is the SortType of the selected item, which is one of the five names
            // that SetComboboxState recognizes when the config is read back.
            userConfig.SortPropertyName = this.SelectedSortComboBoxItem.SortType;
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.USER_CONFIG_INFO, userConfig);
            // Clearing IsEditing closes the dialog state and posts "editSortDialog" with false to
            // other listeners.
            this.IsEditing = false;
        }

        /// <summary>
        /// ソートキャンセル
        /// </summary>
        public void EditSortCancel()
        {
            // The config is read again rather than cached, so Cancel restores whatever OK last
            // wrote, discarding any unsaved key or direction picked while the dialog was open.
            EntityUserConfig userConfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.USER_CONFIG_INFO) as EntityUserConfig;
            SetComboboxState(userConfig);
            IsEditing = false;
        }

        /// <summary>
        /// ダイアログの表示
        /// </summary>
        public void OpenDialog()
        {
            IsEditing = true;
        }
        #endregion
        /// <summary>
        /// コンボボックスのアイテム読出し
        /// </summary>
        private void SetComboboxItem()
        {
            //タイトル
            title.Text = Resource.list_combobox_title;
            // The five items are kept in fields so that SetComboboxState can select the very same
            // instances later; the order in which they are added here is the order shown in the
            // combobox.
            title.SortType = TITLE;

            sortKeyList.Add(title);

            //作成日
            createDate.Text = Resource.list_combobox_createDate;
            createDate.SortType = CREATEDATE;
            sortKeyList.Add(createDate);

            //更新日
            editDate.Text = Resource.list_combobox_updateDate;
            editDate.SortType = EDITDATE;
            sortKeyList.Add(editDate);

            //アイテムタイプ
            itemType.Text = Resource.list_combobox_itemType;
            itemType.SortType = ITEMTYPE;
            sortKeyList.Add(itemType);

            //最前面
            zindex.Text = Resource.list_combobox_zindex;
            zindex.SortType = ZINDEX;
            sortKeyList.Add(zindex);

            // Items are added to the field directly, so the SortKeyList setter never runs and the
            // notification is raised by hand.
            this.RaisePropertyChanged(() => SortKeyList);
        }

        /// <summary>
        /// コンボボックスの初期状態設定
        /// </summary>
        /// <param name="entityUserConfig">ユーザー設定</param>
        private void SetComboboxState(EntityUserConfig entityUserConfig)
        {
            // Any name not matched here, including "CreateDate" itself, an empty string or null,
            // selects the creation date item. The direction becomes true only for an exact
            // "Ascending", so a stored "ascending" or "Descending" both give false (descending).
            switch (entityUserConfig.SortPropertyName)
            {
                case TITLE:
                    this.SelectedSortComboBoxItem = title;
                    break;
                case ITEMTYPE:
                    this.SelectedSortComboBoxItem = itemType;
                    break;
                case ZINDEX:
                    this.SelectedSortComboBoxItem = zindex;
                    break;
                case EDITDATE:
                    this.SelectedSortComboBoxItem = editDate;
                    break;
                default:
                    this.SelectedSortComboBoxItem = createDate;
                    break;
            }
            //Trueは昇順,falseは降順
            this.SelectedOrderToggle = entityUserConfig.SortDirection == ASCENDING ? true : false;
            logger.InfoFormat("ソートダイアログのComboboxの選択状態を設定={0} {1}", entityUserConfig.SortPropertyName, entityUserConfig.SortDirection);
        }

        /// <summary>
        /// 自動ソート用に選択されているソートキーから生成した引数を返す
        /// </summary>
        /// <returns>ソート条件のリスト(最後に作成日を付加)</returns>
        public List<SortDescriptionEntity> GetAutoSortDescriptionsList()
        {
            // One direction is applied to every key in the result; a null toggle counts as
            // descending.
            ListSortDirection sortOrderlistState = SelectedOrderToggle == true ? ListSortDirection.Ascending : ListSortDirection.Descending;
            List<SortInfoEntity> infoList = new List<SortInfoEntity>();
            var returnlist = new List<SortDescriptionEntity>();

            // Item type sorts by ItemType and then FileExtension, and only ZIndex carries a resort
            // condition, "DoZindexSort". The other keys leave sortEventName null. When the
            // creation date is selected, no case matches, and CreateDate alone is added below.
            switch (SelectedSortComboBoxItem.SortType)
            {
                case TITLE:
                    infoList.Add(new SortInfoEntity { sortKeyName = TITLE });
                    break;
                case ITEMTYPE:
                    infoList.Add(new SortInfoEntity { sortKeyName = ITEMTYPE });
                    infoList.Add(new SortInfoEntity { sortKeyName = FILEEXTENSION });
                    break;
                case ZINDEX:
                    infoList.Add(new SortInfoEntity { sortKeyName = ZINDEX, sortEventName = "DoZindexSort" });
                    break;
                case EDITDATE:
                    infoList.Add(new SortInfoEntity { sortKeyName = EDITDATE });
                    break;
            }
            // CreateDate is appended as the final tie-breaker for every key. For example, item
            // type with the toggle false yields ItemType, FileExtension, CreateDate, all
            // Descending.
            infoList.Add(new SortInfoEntity { sortKeyName = CREATEDATE });
            foreach (var entity in infoList)
            {
                // Each SortInfoEntity becomes one SortDescriptionEntity in the same order, pairing
                // the property name and shared direction with the entity's resort condition.
                SortDescription sSortDescription = new SortDescription { PropertyName = entity.sortKeyName, Direction = sortOrderlistState };
                SortDescriptionEntity sortDescriptionsEntity = new SortDescriptionEntity { Sortdescription = sSortDescription, ResortCondition = entity.sortEventName };
                returnlist.Add(sortDescriptionsEntity);
            }


            return returnlist;
        }

        /// <summary>
        /// Receives DIALOG_STATE messages, but only those tagged "editGroupDialog" are handled; its
        /// own "editSortDialog" posts fall through unhandled.
        /// </summary>
        [CommunicationProxyAttribute(CommunicationKeyEnum.DIALOG_STATE)]
        public void CommonDialogHandler(object sender, MessageReceiveEventArgs e)
        {
            if (e.Message == "editGroupDialog")
            {
                // The parameter must be a boxed bool for this message; any other type makes the
                // cast throw InvalidCastException.
                bool isEdit = (bool)e.Parameter;//仕分け情報編集ダイアログ中か
                IsOtherDialogEdit = isEdit;
            }
        }

        /// <summary>
        /// ソートに使用するプロパティ情報
        /// </summary>
        private class SortInfoEntity
        {
            /// <summary>
            /// ソートキー
            /// </summary>
            public string sortKeyName { get; set; }

            /// <summary>
            /// 再ソート条件
            /// </summary>
            public string sortEventName { get; set; }
        }
    }
}
