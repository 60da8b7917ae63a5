/*
 * Holds one row of the book offset confirmation list. The constructor copies a
 * BookOffsetCommunicator's fields into bindable properties, then derives the MB size text and the
 * date string. Most setters raise PropertyChanged only when the value changes. IsLoadingError also
 * refreshes the checkbox command's can-execute state and syncs CheckBoxVisibility. Selecting the
 * row posts BOOKOFFSET_SET_THUMBNAIL with the GUID and error message through CommunicationProxy.
 * Toggling the checkbox posts BOOKOFFSET_CHECKED_SIZE, and that command is blocked while the row
 * has a loading error.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Common.Library.Utility;
using Common.Library.Mvvm;
using Common.Library;
using Livet;
using Livet.Commands;
using Livet.Messaging;

using System.Windows.Controls;
using Desktop.ViewModels.Dialog;
using Desktop.ViewModels.Windows;

using Application = System.Windows.Application;
using Desktop.ViewModels;
using _selmeTro.Common.Wpf.Utility;
using _selmeTro.Common.Wpf.Manager;
using Desktop.ViewModels.StackFile;
using System.Diagnostics;

namespace Desktop.ViewModels.Dialog
{
	/// <summary>
	/// Viewmodel：ブック補正確定用のブック選択画面のViewModel
	/// </summary>
	public class BookOffsetListContainerViewModel : ViewModel
	{
		/// <summary>
		/// One logger shared by every instance, named after the declaring type found by reflection.
		/// </summary>
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// イベントスイープ
		/// </summary>
		private EventSweep esweep;

		#region Titleプロパティ
		private string title;
		/// <summary>
		/// タイトル名
		/// </summary>
		public string Title
		{
			get { return this.title; }
			set
			{
				if (this.title != value)
				{
					this.title = value;
					this.RaisePropertyChanged(() => this.Title);
				}
			}
		}
		#endregion

		#region OffsetDataSizeプロパティ
		private long offsetDataSize;
		/// <summary>
		/// 合計データサイズ
		/// 変な数字もしくは0なら算出していない
		/// </summary>
		public long OffsetDataSize
		{
			get { return this.offsetDataSize; }
			set
			{
				if (this.offsetDataSize != value)
				{
					this.offsetDataSize = value;
					this.RaisePropertyChanged(() => this.OffsetDataSize);
				}
			}
		}
		#endregion

		#region MBSizeプロパティ
		private string offsetDataMBSize;
		/// <summary>
		/// オフセットデータのサイズ(MB)
		/// </summary>
		public string OffsetDataMBSize
		{
			get { return this.offsetDataMBSize; }
			set
			{
				if (this.offsetDataMBSize != value)
				{
					this.offsetDataMBSize = value;
					this.RaisePropertyChanged(() => this.OffsetDataMBSize);
				}
			}
		}
		#endregion

		#region ErrorMessageプロパティ
		private string errorMessage;
		/// <summary>
		/// エラーメッセージ
		/// </summary>
		public string ErrorMessage
		{
			get { return this.errorMessage; }
			set
			{
				if (this.errorMessage != value)
				{
					this.errorMessage = value;
					this.RaisePropertyChanged(() => this.ErrorMessage);
				}
			}
		}
		#endregion

		#region FileCreateDateプロパティ
		private DateTime fileCreateDate;
		/// <summary>
		/// オフセットデータ登録日
		/// </summary>
		public DateTime FileCreateDate
		{
			get { return this.fileCreateDate; }
			set
			{
				if (this.fileCreateDate != value)
				{
					this.fileCreateDate = value;
					this.RaisePropertyChanged(() => this.FileCreateDate);
				}
			}
		}
		#endregion

		#region FileCreateDateStringプロパティ
		private string fileCreateDateString;
		/// <summary>
		/// オフセットデータ登録日String
		/// </summary>
		public string FileCreateDateString
		{
			get { return this.fileCreateDateString; }
			set
			{
				if (this.fileCreateDateString != value)
				{
					this.fileCreateDateString = value;
					this.RaisePropertyChanged(() => this.FileCreateDateString);
				}
			}
		}
		#endregion
		#region IsCheckedプロパティ
		private bool isChecked;
		/// <summary>
		/// チェック状態
		/// </summary>
		public bool IsChecked
		{
			get { return this.isChecked; }
			set
			{
				if (this.isChecked != value)
				{
					this.isChecked = value;
					this.RaisePropertyChanged(() => this.IsChecked);
				}
			}
		}
		#endregion
		#region IsSelectedプロパティ
		private bool isSelected;
		/// <summary>
		/// 選択状態
		/// </summary>
		public bool IsSelected
		{
			get { return this.isSelected; }
			set
			{
				if (this.isSelected != value)
				{
					this.isSelected = value;
					this.RaisePropertyChanged(() => this.IsSelected);
				}
			}
		}
		#endregion
		#region IsLoadingErrorプロパティ
		private bool isLoadingError ;
		/// <summary>
		/// 読み込みエラー状態
		/// </summary>
		public bool IsLoadingError
		{
			get { return this.isLoadingError; }
			set
			{
				// Only the notification is guarded by this check. The command refresh and the
				// visibility sync below run on every set, even when the value is unchanged.
				// Reading CheckBoxCommand there creates the command lazily if nothing has asked
				// for it yet.
				if (this.isLoadingError != value)
				{
					this.isLoadingError = value;
					this.RaisePropertyChanged(() => this.IsLoadingError);
				}
				// トグルを判定させるために必ず呼び出す
				this.CheckBoxCommand.RaiseCanExecuteChanged();

				// チェックボックスの表示/非表示フラグを同期化させる
				this.CheckBoxVisibility = !isLoadingError;
			}
		}
		#endregion

		#region CheckBoxEnabledプロパティ
		/// <summary>
		/// Starts as false and is only driven from the IsLoadingError setter, so after construction
		/// it is true exactly when the row has no loading error.
		/// </summary>
		private bool checkBoxVisibility;
		/// <summary>
		/// チェックボックスの表示/非表示
		/// </summary>
		public bool CheckBoxVisibility
		{
			get { return this.checkBoxVisibility; }
			set
			{
				if (this.checkBoxVisibility == value) { return; }
	
				this.checkBoxVisibility = value;
				this.RaisePropertyChanged(() => this.CheckBoxVisibility);
			}
		}
		#endregion

		#region GUIDプロパティ
		private string guid;
		/// <summary>
		/// オフセットデータ一意識別子
		/// </summary>
		public string GUID
		{
			get { return this.guid; }
			set
			{
				if (this.guid != value)
				{
					this.guid = value;
					this.RaisePropertyChanged(() => this.GUID);
				}
			}
		}
		#endregion

		#region RawIDプロパティ
		private Raws rawid;
		/// <summary>
		/// オフセットデータを取得したRawデータ
		/// </summary>
		public Raws RawId
		{
			get { return this.rawid; }
			set
			{
				if (this.rawid != value)
				{
					this.rawid = value;
					this.RaisePropertyChanged(() => this.RawId);
				}
			}
		}
		#endregion

		#region BookOffsetGroupConteinerプロパティ
		private ObservableCollection<Windows.GroupListContainerViewModel> bookOffsetGroupListViewModelList;
		/// <summary>
		/// バインド対象のグループ情報格納非同期観測コレクション
		/// </summary>
		public ObservableCollection<Windows.GroupListContainerViewModel> BookOffsetGroupListViewModelList
		{
			get { return this.bookOffsetGroupListViewModelList; }
			private set
			{
				if (this.bookOffsetGroupListViewModelList != value)
				{
					this.bookOffsetGroupListViewModelList = value;
					this.RaisePropertyChanged(() => this.BookOffsetGroupListViewModelList);
				}
			}
		}
		#endregion

		#region BookOffsetListItemGroupColorプロパティ
		private ObservableCollection<SolidColorBrush> bookOffsetListItemGroupColor;
		/// <summary>
		/// オフセットデータをグループ分類した際のオレンジの丸の背景色
		/// </summary>
		public ObservableCollection<SolidColorBrush> BookOffsetListItemGroupColor
		{
			get { return this.bookOffsetListItemGroupColor; }
			set
			{
				if (this.bookOffsetListItemGroupColor != value)
				{
					this.bookOffsetListItemGroupColor = value;
					this.RaisePropertyChanged(() => this.BookOffsetListItemGroupColor);
				}
			}
		}
		#endregion

		/// <summary>
		/// ブックIDごとのオフセットデータサイズ
		/// </summary>
		public Hashtable RawIdSizeHashTable = new Hashtable();

		#region CheckBoxCommandプロパティ
		private ListenerCommand<bool> checkBoxCommand;
		/// <summary>
		/// チェックボックス押下時
		/// </summary>
		public ListenerCommand<bool> CheckBoxCommand
		{
			get
			{
				// Created on first access with canCheck as its can-execute test, so the checkbox
				// is disabled while IsLoadingError is true.
				if (checkBoxCommand == null)
					checkBoxCommand = new ListenerCommand<bool>(CheckBox,canCheck);

				return checkBoxCommand;
			}
		}
		#endregion

		#region SelectedCommandプロパティ

		private ViewModelCommand selectedCommand;
		/// <summary>
		/// リスト選択時
		/// </summary>
		public ViewModelCommand SelectedCommand
		{
			get
			{
				if (this.selectedCommand == null)
				{
					// Created on first access; each execution calls UpdateThumbnail.
					this.selectedCommand = new ViewModelCommand(UpdateThumbnail);
				}
				return this.selectedCommand;
			}
		}
		#endregion

		#region BookOffsetListContainerViewModelメソッド
		/// <summary>
		/// コンストラクター以下のサブルーチン
		/// </summary>
		public BookOffsetListContainerViewModel() : base() { }

		/// <summary>
		/// Entity is dereferenced without a check, so a null communicator throws
		/// NullReferenceException. The order matters: OffsetDataSize and FileCreateDate must be
		/// assigned before the two derived strings are computed at the end.
		/// </summary>
		public BookOffsetListContainerViewModel(BookOffsetCommunicator Entity)
		{
			// The sweep object is created first because it is passed into the proxy registration
			// on the next line.
			esweep = new EventSweep();
			CommunicationProxyAttribute.Construction(this, esweep);

			IsChecked = Entity.IsChecked;	// オフセットデータが含まれるブックがチェックされたかどうか
			RawId = Entity.RawID;	// オフセットデータを取得した元Rawデータ
			IsSelected = false;		// 選択されたオフセットデータのサムネイル表示用
			GUID = Entity.GUID;		// オフセットデータの一時ファイルを特定するための一意識別子
			Title = Entity.Title;	// サムネイルのオフセットデータのタイトル用途
			// The same collection instance is assigned, not a copy, so changes to its items are
			// visible both here and in the communicator.
			BookOffsetListItemGroupColor = Entity.BookOffsetListItemGroupColor;
			FileCreateDate = Entity.FileCreateDate;		// サムネイルのオフセットデータの登録日用途
			OffsetDataSize = Entity.RawDataSize;		// チェックされたオフセットデータの合計データサイズ
			// Replaces the empty table made by the field initializer with the communicator's own
			// table instance.
			RawIdSizeHashTable = Entity.RawIdSizeHashTable;	// チェックされたオフセットデータのサイズをブックIDごとに格納(MB指定ではない)
			ErrorMessage = Entity.ErrorMessage;			// オフセットデータのエラーメッセージ
			// Set after the other fields because its setter also refreshes the checkbox command
			// and sets CheckBoxVisibility.
			IsLoadingError = Entity.IsLoadingError;		// オフセットデータにエラーが発生しているか
			// Uses integer division, so the result truncates toward zero. For example, 5,000,000
			// bytes gives 5,000,000 / 1,048,576 = 4 and shows "4", and 1,000,000 bytes shows "0".
			// Any negative size shows "-".
			OffsetDataMBSize = OffsetDataSize < 0 ? "-" : (OffsetDataSize / 1048576).ToString(); // MBサイズに変換
			// Formatted from the FileCreateDate assigned a few lines above, so the two stay
			// consistent at construction only; a later FileCreateDate change does not update this
			// string.
			FileCreateDateString = DateTimeUtility.ToTitleString(FileCreateDate);
		}
		#endregion

		#region UpdateThumbnailメソッド
		/// <summary>
		/// サムネイル設定要求を投げる
		/// </summary>
		public void UpdateThumbnail()
		{
			// Runs on each execution of SelectedCommand; the message carries GUID and then
			// ErrorMessage, in that order.
			logger.Info("UpdateThumbnail: OP:ブック補正確定画面内リスト選択");
			logger.Debug("サムネイル設定要求送信：CommunicationKeyEnum.BOOKOFFSET_SET_THUMBNAIL送信");
			// GUIDとエラーメッセージをパラメータとして送る。
			CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.BOOKOFFSET_SET_THUMBNAIL, GUID, ErrorMessage);
		}
		#endregion

		#region CheckBoxメソッド
		/// <summary>
		/// チェックボックスを押されたときにパラメータとともに送る
		/// </summary>
		public void CheckBox(bool parameter)
		{
			logger.Info("CheckBox: OP:ブック補正確定画面内チェックボックス押下");
			// パラメータ不要
			logger.Debug("合計サイズ計算要求送信：CommunicationKeyEnum.BOOKOFFSET_CHECKED_SIZE送信");
			// Posting is the only effect: the bool argument is dropped and IsChecked is neither
			// read nor changed here.
			CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.BOOKOFFSET_CHECKED_SIZE);
		}
		#endregion

		#region canCheckメソッド
		/// <summary>
		/// オフセットデータがエラーを起こしていない場合はチェックボタン処理を通す
		/// </summary>
		private bool canCheck()
		{
			// Evaluated again each time the IsLoadingError setter raises CanExecuteChanged.
			return !IsLoadingError;
		}
		#endregion

	}
}
