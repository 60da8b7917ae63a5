/*
 * Handles messages that reach the main window view model through CommunicationProxy keys and
 * GlobalVariableManager subscriptions. Most become open or close requests raised on the Livet
 * Messenger; the rest update the material window view models. Common dialog text is read by
 * reflection from the resource class, then formatted and tagged with its key, or shown in a native
 * MessageBox whose answer goes to the caller's callback. Book offset rows are sized on a
 * background task behind a lock layer. On "update", checked rows that are not being edited are
 * turned into a raw data delete request. Group and user-config changes touch each material, and
 * MATERIAL_WINDOW_UPDATE_DISPLAY redraws with WidowResize raised and then forces a garbage
 * collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using _selmeTro.Common.Wpf.DragAndDrop;
using _selmeTro.Common.Wpf.Manager;
using Common.Library;
using Common.Library.Ios;
using DialogInfo = Common.Library.MDCommonDialog.DialogInfo;
using DialogButtonType = Common.Library.MDCommonDialog.DialogButtonType;
using Common.Library.Mvvm;
using Desktop.Models;
using Desktop.ViewModels.Dialog;
using Desktop.ViewModels.Windows;
using log4net;
using Livet.Messaging;
using People.ViewModels;
using System.Windows.Input;

namespace Desktop.ViewModels
{
	public partial class MainWindowViewModel : ViewModelBase, IDropDataReceivable, IDropListReceivable, StackFile.IDropStackFileDataReceivable, IDragPositionChangedReceivable
	{
		/// <summary>
		/// 共通ダイアログメッセージ送信イベントハンドラ
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="message"></param>
		private void CommonDialogItemHandler(object sender, MessageReceiveEventArgs e)
		{
			// 送信データを「messageKey」と「文字列」どちらで渡してきたかによって処理分岐
			// 「messageKey」の場合文言取得してメッセージに設定する
			if (e.Message == "open" || e.Message == "opentext")
			{
				// Both "open" and "opentext" end in the same CommonDialog open request and differ
				// only in how the text is obtained.
				string message = string.Empty;
				// For "open" the text comes from the resource key. For example, a resource "Copied
				// {0}" with parameter "3" becomes "Copied 3", and then "\n\n[KEY]" is appended so
				// the dialog also shows the key.
				if (e.Message == "open")
				{
					// 送信されたデータ（メッセージキー）の取得
					var messageKey = ((DialogInfo)e.Parameter).MessageKey;

					// 文言取得
					message = GetResouceMessage(messageKey);

					// メッセージリソース内に環境変数が存在しているかを確認する
					if (message.IndexOf("{%appdata%}") != -1)
					{
						// メッセージ変換
						message = message.Replace("{%appdata%}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
					}

                    // メッセージの文字列連結処理を行う
                    if (((DialogInfo)e.Parameter).MessageParameter != null)
                    {
                        // The appdata token is replaced before this call, which matters because
                        // string.Format would reject "{%appdata%}" as an invalid format item.
                        // Without a parameter no formatting happens, so any "{0}" stays in the
                        // text as written.
                        message = string.Format(message, ((DialogInfo)e.Parameter).MessageParameter);
                    }

					// メッセージにコードを付与します
					message = string.Format("{0}\n\n[{1}]", message, messageKey);
				}
				else
				{
					// "opentext" uses the caller's ready-made text as is, with no lookup, token
					// replacement, formatting or key suffix.
					message = ((DialogInfo)e.Parameter).MessageText;
				}

				// The callback travels inside the message so the view's dialog can report the
				// pressed button back to the sender.
				this.Messenger.Raise(new CommonDialogActionMessage()
				{
					MessageKey = "CommonDialog",
					DefaultButton = DialogButtonEnum.OK,
					WindowState = Microsoft.Windows.Controls.WindowState.Open,
					CallBack = ((DialogInfo)e.Parameter).CallBack,
					MessageText = message,
					ButtonType = ((DialogInfo)e.Parameter).Button,
				});
			}
			else if (e.Message == "window")
			{
				// "window" shows a blocking native MessageBox instead of the custom dialog. This
				// path does no appdata replacement and adds no key suffix.
				var message = string.Empty;
                
				// 送信されたデータ（メッセージキー）の取得
				var messageKey = ((DialogInfo)e.Parameter).MessageKey;

				// 文言取得
				message = GetResouceMessage(messageKey);

                // メッセージの文字列連結処理を行う
                if (((DialogInfo)e.Parameter).MessageParameter != null)
                {
                    message = string.Format(message, ((DialogInfo)e.Parameter).MessageParameter);
                }

				// Starts from OK so that any button type not matched below also gets a single OK
				// button.
				MessageBoxButton button = MessageBoxButton.OK;
				if (((DialogInfo)e.Parameter).Button == DialogButtonType.OK)
				{
					button = MessageBoxButton.OK;
				}
				else if (((DialogInfo)e.Parameter).Button == DialogButtonType.OKCancel)
				{
					button = MessageBoxButton.OKCancel;
				}
				else if (((DialogInfo)e.Parameter).Button == DialogButtonType.YesNo)
				{
					button = MessageBoxButton.YesNo;
				}
				else if (((DialogInfo)e.Parameter).Button == DialogButtonType.YesNoCancel)
				{
					button = MessageBoxButton.YesNoCancel;
				}

				// MessageBox.Show blocks until the user answers, and the result is then translated
				// back into DialogButtonEnum for the callback.
				var callback = ((DialogInfo)e.Parameter).CallBack;
				var result = MessageBox.Show(
					message,
					_Application.Resource.Properties.Resource.magicdesktop,
					button,
					MessageBoxImage.Asterisk);
				// Only Yes, No, OK and Cancel reach the callback; any other result, such as None,
				// calls nothing.
				if (result == MessageBoxResult.Yes)
				{
					callback(DialogButtonEnum.Yes);
				}
				else if (result == MessageBoxResult.No)
				{
					callback(DialogButtonEnum.No);
				}
				else if (result == MessageBoxResult.OK)
				{
					callback(DialogButtonEnum.OK);
				}
				else if (result == MessageBoxResult.Cancel)
				{
					callback(DialogButtonEnum.Cancel);
				}

				// 同時に開かれてしまいダイアログの起動制御が実施出来ない為
				// ダイアログの閉じるアクションを強制的に実施する。
				CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.COMMONDIALOG_WINDOW_CLOSE, "close");
			}
			else
			{
				// それ以外の場合はダイアログを閉じる
				this.Messenger.Raise(new CommonDialogActionMessage()
				{
					MessageKey = "CommonDialog",
					WindowState = Microsoft.Windows.Controls.WindowState.Closed,
				});
			}
		}

        /// <summary>
        /// RTF取り込み成功ハンドラ
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベントデータ</param>
        [CommunicationProxy(CommunicationKeyEnum.RTF_DOCUMENT_LOADED_NOTIFICATION)]
        public void RtfDocumentLoadedHandler(object sender, MessageReceiveEventArgs e)
        {
            // Only logs the notification and the text carried in e.Message; nothing else reacts to
            // a finished RTF load here.
            logger.Info(this.ToString() + "：CommunicationKeyEnum.RTF_DOCUMENT_LOADED_NOTIFICATION受信");

            logger.Debug("取り込み完了 = " + e.Message);
        }

	    /// <summary>
		/// リソースメッセージを取得する。
		/// </summary>
		/// <param name="messageKey">リソースメッセージのkey</param>
		/// <returns>resourceから取得したメッセージ</returns>
		private string GetResouceMessage(string messageKey)
		{
			// メモリに展開されている
			var type = typeof(_Application.Resource.Properties.Resource);
			// Looks up a public static property of the resource class by exact name. An unknown
			// key gives null, and GetValue on the next line then throws, so a wrong key surfaces
			// as an exception instead of as empty text.
			var property = type.GetProperty(messageKey);

			// 取得出来ないエラーは意図的に落とす。企画の定義と相違あり。
			return (string)property.GetValue(null, null);
		}

		/// <summary>
		/// アプリケーションメッセージ送信イベントハンドラ
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		[CommunicationProxy(CommunicationKeyEnum.APPLICATON_DIALOG)]
		public void ApplicationDialogHandler(object sender, MessageReceiveEventArgs e)
		{
			logger.Info(this.ToString() + "：CommunicationKeyEnum.APPLICATON_DIALOG受信");
			if (e.Message == "open")
			{
				// IsOpenApplicationDialog ignores repeated "open" messages until the close branch
				// or the info dialog's OK callback clears it.
				if (IsOpenApplicationDialog)
				{
					return;
				}

				// Set before the connection check, so the "cannot open" path stays guarded until
				// its info dialog is confirmed.
				IsOpenApplicationDialog = true;

				// openメッセージならOpenAsSettingmポップアップの表示を開始する
				iosReceiver = new IosReceiver();

				// ダイアログを閉じさせない状態を設定する
				GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IsEnableCloseApplicationFlag, true);

				// Open As Settingが可能ならダイアログを出す
				if (iosReceiver.CanOpenAsSetting())
				{
					// ExistRawData is computed at the moment of opening, so the dialog starts
					// knowing whether raw data exists.
					this.Messenger.Raise(new ApplicationDialogActionMessage()
					{
						MessageKey = "ApplicationDialog",
						DefaultButton = DialogButtonEnum.OK,
						WindowState = Microsoft.Windows.Controls.WindowState.Open,
						ExistRawData = this.IsRawData()
					});
				}
				else
				{
					// ダイアログを出さない場合、ダイアログを閉じさせない状態を解除する
					// WAM-ID:IOS_INFO_SETTING
					// W00063=Open As Settingsに接続されていなかったため、[Open as Settings]ダイアログは表示されません。
					string messageKey = "IOS_INFO_SETTING";
					DialogButtonType buttonType = DialogButtonType.OK;
					// Clears the guard only when the user confirms the info dialog; any "open"
					// that arrives earlier is still dropped.
					Action<DialogButtonEnum> callback = (DialogButtonEnum result) =>
					{
						// ダイアログ表示メソッドがoppensetting開始を実施しているのでfalseを設定。
						IsOpenApplicationDialog = false;
						logger.Info("OP:OKボタン押下 [IOS_INFO_SETTING]");
					};

					// MDCommonDialogMessageを作成して表示依頼する。
					MDCommonDialog.ShowDialog(messageKey, buttonType, callback);
					// The close-blocking flag is cleared right after the info dialog is requested,
					// without waiting for its callback.
					GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IsEnableCloseApplicationFlag, false);
				}
			}
			else
			{
				// Closes the view first and then closes Open As Setting on the receiver created by
				// the most recent "open", before resetting both flags.
				this.Messenger.Raise(new ApplicationDialogActionMessage()
				{
					MessageKey = "ApplicationDialog",
					WindowState = Microsoft.Windows.Controls.WindowState.Closed
				});

				// ダイアログを閉じる場合、close as settingsを呼ぶ
				this.iosReceiver.CloseOpenAsSetting();
				IsOpenApplicationDialog = false;
				GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IsEnableCloseApplicationFlag, false);
			}
		}

		/// <summary>
		/// ブック補正確定画面表示イベントハンドラ
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		[CommunicationProxy(CommunicationKeyEnum.BOOKOFFSET_DIALOG)]
		public void BookOffsetDialogHandler(object sender, MessageReceiveEventArgs e)
		{

			logger.Info("BookOffsetDialogHandler：CommunicationKeyEnum.BOOKOFFSET_DIALOG受信");
			if (e.Message == "open")
			{
				logger.Debug("e.Messge == open　:ブック補正確定画面表示");

                // The task is created without starting. Directory sizes are read from disk for
                // each raw ID, so the work runs off the UI thread while the lock layer is shown.
                Task t = new Task(() =>
                {
                    //データ登録
                    try
                    {
                        logger.Debug("BookOffsetDialogHandler：データ登録処理開始 START");

                        ObservableCollection<BookOffsetCommunicator> itemList = new ObservableCollection<BookOffsetCommunicator>();


                        foreach (var material in MaterialWindowViewModelList)
                        {
                            // Only materials that still hold a RawID become rows in the book
                            // offset dialog.
                            if (material.RawID != null)
                            {
                                //エラーメッセージ取得
                                string danagerMessage = null;
                                if (material is PDFViewerViewModel)
                                {
                                    PDFViewerViewModel viewModel = material as PDFViewerViewModel;
                                    danagerMessage = viewModel.FileReadFailMessage;
                                }
                                else if (material is ImageviewerContainerViewModel)
                                {
                                    ImageviewerContainerViewModel viewModel = material as ImageviewerContainerViewModel;
                                    danagerMessage = viewModel.FileReadFailMessage;
                                }

                                //グループ分類LISTを登録
                                var groupColorList = new ObservableCollection<SolidColorBrush>();
                                foreach (var group in material.GroupListViewModelList)
                                {
                                    groupColorList.Add(group.Color);
                                }

                                //ディレクトリ削除後のサイズ計算
                                bool permissionErrorFlg = false;
                                long totalSize = 0;
                                Hashtable tempSize = new Hashtable();
                                // Sums the directory size under AppTempPath for each raw ID and
                                // records it per Id. For example, sizes 100 and 200 give a total
                                // of 300 and a table {id1:100, id2:200}.
                                foreach (RawID rawId in material.RawID.RawIDList)
                                {
                                    long size = IOHelper.GetDirectorySize(Path.Combine(EntityUtility.AppTempPath, rawId.Path));
                                    // A negative size marks a read failure. If any entry fails,
                                    // the total becomes -1, every per-Id size is zeroed below, and
                                    // the row starts unchecked with IsLoadingError set.
                                    if (size < 0)
                                    {
                                        permissionErrorFlg = true;
                                    }
                                    totalSize += size;
                                    // Hashtable.Add throws on a duplicate Id. The catch below then
                                    // handles it, and the dialog is not opened.
                                    tempSize.Add(rawId.Id, size);
                                }

                                //エラー時の処理
                                if (permissionErrorFlg)
                                {
                                    totalSize = -1;
                                    foreach (RawID rawId in material.RawID.RawIDList)
                                    {
                                        tempSize[rawId.Id] = 0;
                                    }
                                }

                                //EntityにItemを追加
                                itemList.Add(new BookOffsetCommunicator()
                                {
                                    BookOffsetListItemGroupColor = groupColorList,
                                    ErrorMessage = danagerMessage,
                                    IsChecked = !permissionErrorFlg,
                                    IsLoadingError = permissionErrorFlg,
                                    RawID = material.RawID,
                                    GUID = material.Entity.GUID,
                                    Title = material.Title,
                                    FileCreateDate = material.CreateDate,
                                    RawDataSize = totalSize,
                                    RawIdSizeHashTable = tempSize
                                });
                            }

                        }
                        logger.Debug("BookOffsetDialogHandler：データ登録処理終了 END");

                        logger.Debug("BookOffsetDialogHandler：ブック補正確定画面表示要求送信(BookOffsetDialogActionMessage　WindowState.Open)");
                        // Raised from the background task with the finished list; a failure
                        // anywhere before this skips the open request.
                        this.Messenger.Raise(new BookOffsetDialogActionMessage()
                        {
                            MessageKey = "BookOffsetDialog",
                            WindowState = Microsoft.Windows.Controls.WindowState.Open,
                            EntityList = itemList
                        });
                    }
                    catch (Exception ex)
                    {
                        // Logs only the stack trace; the lock layer is lowered both here and in
                        // the continuation.
                        logger.Error("ブック補正確定画面に表示するサイズを取得できませんでした:" + ex.StackTrace);
                        //表示要求ロック画面を表示しているならばロックを解除する
                        if (IsShowDisplayLockLayer)
                        {
                            IsShowDisplayLockLayer = false;
                        }

                    }
                });

                //表示要求ロック画面の表示制御を行う
                IsShowDisplayLockLayer = true;
                // IsShowDisplayLockLayer is raised on the line before Start, so the lock is
                // visible before any background work begins.
                t.Start();
                // The continuation runs after the task ends, whether it succeeded or went through
                // the catch, and lowers the lock on the UI dispatcher.
                t.ContinueWith((Task task) =>
                {
                    Livet.DispatcherHelper.UIDispatcher.Invoke(new Action(() =>
                    {
                        IsShowDisplayLockLayer = false;
                    }));
                });
			}
			else if (e.Message == "update")
			{
				logger.Debug("e.Messge == update　:ブック補正確定画面更新");
				// "update" receives the dialog's own collection and edits it in place, so removed
				// rows disappear from the open dialog.
				var itemList = e.Parameter as ObservableCollection<BookOffsetCommunicator>;

				var notConvertList = new Dictionary<EntityMaterial, Raws>();

				//データ確定処理
				logger.Debug("BookOffsetDialogHandler：補正確定処理開始 START");
				// Reset so the W00037 toast appears at most once per update pass, however many
				// rows are being edited.
				isDisplayW00037Toast = false;
				// Iterates backwards because rows are removed by index during the loop; going
				// forwards would skip the row after each removed one.
				for (var i = itemList.Count - 1; i >= 0; i--)
				{
					if (itemList[i].IsChecked)
					{
						//IDが同じものを検索
						var material = MaterialWindowViewModelList.Where(o => o.RawID != null && o.RawID == itemList[i].RawID).FirstOrDefault();

						if (material != null)
						{
							if (material.RawID != null)
							{
								//編集中か取得
								bool isEditing = false;
								if (material is PDFViewerViewModel)
								{
									PDFViewerViewModel viewModel = material as PDFViewerViewModel;
									isEditing = viewModel.IsEditing;
								}
								else if (material is ImageviewerContainerViewModel)
								{
									ImageviewerContainerViewModel viewModel = material as ImageviewerContainerViewModel;
									isEditing = viewModel.IsEditing;
								}

								//編集中の場合はトースト表示（一回だけ）
								if (isEditing)
								{
									if (!isDisplayW00037Toast)
									{
										// 編集中のRawIDリストを取得する
										var editingRawIDList = GlobalVariableManager.Instance.GetValue<List<string>>(GlobalVariableKeyEnum.OorcUserInterfaceRawIDList);
										// The toast is suppressed when "W00037" is already present
										// in the OorcUserInterfaceRawIDList global list.
										var value = editingRawIDList.Find((key) => key == "W00037");
										// ポップアップに”W00037”が無ければ
										if(value == null)
										{
											isDisplayW00037Toast = true;
											ToastPopupEntity toast = new ToastPopupEntity
											{
												ResourceKey = "W00037",
												IsAutoRemove = true,
												IsCloseButton = false
											};
											CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.DISPLAY_TOAST_POPUP, toast);
										}
									}
								}
								else
								{

									//convertRawDataにRAWデータ情報を移動
									notConvertList[material.Entity] = material.RawID;
									// Moving the RawID into notConvertList and nulling it on the
									// material keeps that material out of the next "open" listing.
									// Materials being edited keep both their row and their RawID.
									material.RawID = null;

									//確定処理が完了した行を削除する
									itemList.Remove(itemList[i]);
								}
							}
							else
							{
								//UIから削除を行い、次回呼び出し時にUI表示分を減らす
								itemList.Remove(itemList[i]);
							}
						}
						else
						{
							//UIから削除を行い、次回呼び出し時にUI表示分を減らす
							itemList.Remove(itemList[i]);
						}
					}
				}

				//削除要求完了時にUIから削除を行うリスト
				List<BookOffsetCommunicator> deletedList = null;

				//「RAWデータ削除要求送信(DeleteRawDataRequestData)」 (画面<−共有機能）　※非同期依頼
				var request = new DeleteRawDataRequestData()
				{
					Entry = notConvertList,
					ReflectToScanResultFile = true,
					callbackAction = deleteTargetList =>
					{
						// Removes rows whose GUID appears in the list returned by the delete
						// handler. Because it edits the same collection, the dialog reflects these
						// removals whenever the callback runs.
						deletedList = itemList.Where(item => deleteTargetList.Contains(item.GUID)).ToList();
						foreach (var item in deletedList)
						{
							itemList.Remove(item);
						}
					}
				};
				logger.Debug("BookOffsetDialogHandler：RAWデータ削除要求送信 CommunicationKeyEnum.DELETE_RAWDATA_REQUEST");
				// The delete request is posted with "showIndicator", and notConvertList is the
				// material-to-raws map it acts on.
				CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.DELETE_RAWDATA_REQUEST, "showIndicator", request);

				logger.Debug("BookOffsetDialogHandler：END 補正確定処理終了");
				// Asks for the config file to be written after the RawID changes made above.
				CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.WRITING_CONFIG_FILE);

				// Reopens the dialog with what remains: unchecked rows, rows still being edited,
				// and rows the delete callback has not yet removed.
				this.Messenger.Raise(new BookOffsetDialogActionMessage()
				{
					MessageKey = "BookOffsetDialog",
					WindowState = Microsoft.Windows.Controls.WindowState.Open,
					EntityList = itemList
				});
			}
			else
			{
				logger.Debug("e.Messge == close :ブック補正確定画面閉じる");


				// RAWデータがあれば、素材を再解析
				var hasRawData = this.IsRawData();
				// BOOKOFFSET_CLOSE carries whether any raw data remains, so its receiver can
				// decide whether to re-analyse materials.
				CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.BOOKOFFSET_CLOSE, hasRawData);

				this.Messenger.Raise(new BookOffsetDialogActionMessage()
				{
					MessageKey = "BookOffsetDialog",
					WindowState = Microsoft.Windows.Controls.WindowState.Closed
				});
			}
		}

		/// <summary>
		/// 関連付一覧イベントハンドラ
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		[CommunicationProxy(CommunicationKeyEnum.REGISTRATION_DIALOG)]
		public void RegistrationDialogHandler(object sender, MessageReceiveEventArgs e)
		{
			logger.Info(this.ToString() + "：CommunicationKeyEnum.REGISTRATION_DIALOG受信");
			if (e.Message == "open")
			{
				// For "open", e.Parameter must be a PeoplePanelViewModel.DialogInfo; its people
				// entity, panel and callback are passed to the dialog.
				this.Messenger.Raise(new RegistrationDialogActionMessage()
				{
					MessageKey = "RegistrationDialog",
					WindowState = Microsoft.Windows.Controls.WindowState.Open,
					EntityPeople = ((PeoplePanelViewModel.DialogInfo)e.Parameter).EntityPeople,
					PeoplePanelViewModel = ((PeoplePanelViewModel.DialogInfo)e.Parameter).PeoplePanelViewModel,
					CallBack = ((PeoplePanelViewModel.DialogInfo)e.Parameter).CallBack
				});
			}
			else
			{
				this.Messenger.Raise(new RegistrationDialogActionMessage()
				{
					MessageKey = "RegistrationDialog",
					WindowState = Microsoft.Windows.Controls.WindowState.Closed
				});
			}
		}

		/// <summary>
		/// 一覧削除領域表示イベントハンドラ
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		[GlobalVariableManager(GlobalVariableKeyEnum.IsDragDialogFlag)]
		[GlobalVariableManager(GlobalVariableKeyEnum.IsMaterialSelectJumping)]
		[GlobalVariableManager(GlobalVariableKeyEnum.WINDOW_DRAGOWN_FLAG)]
		public void OpenDeleteLayer(object sender, PropertyChangeEventArgs e)
		{
			// Shared by three global flags. A bool true opens the delete layer and false closes
			// it, any non-bool value is ignored, and the same value is mirrored into
			// IsOpenNotTakenNoConfimationDialog.
			if (e.Latest is bool)
			{
				// 未采取番号取り下げ確認ダイアログ中判定用
				GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.IsOpenNotTakenNoConfimationDialog, ((bool)e.Latest));

				string pathList = (bool)e.Latest ? "OpenDeleteLayer" : "CloseDeleteLayer";
				// RaiseAsync sends an InteractionMessage whose key is the chosen layer action
				// name.
				this.Messenger.RaiseAsync(new Livet.Messaging.InteractionMessage(pathList));
			}
		}

		[GlobalVariableManager(GlobalVariableKeyEnum.EntityUserConfig)]
		public void ChangeSortMethod(object sender, PropertyChangeEventArgs e)
		{
			var entity = e.Parent as EntityUserConfig;

			// Acts only when SortPropertyName or SortDirection changed. ChangeUserConfig is
			// subscribed to the same key and handles the other properties.
			if (e.IsCheckProperty(() => entity.SortPropertyName) ||
				e.IsCheckProperty(() => entity.SortDirection))
			{
				this.SetWindowsListSortDescription();

				SortPropertyNameForIcon = entity.SortPropertyName;

				// 素材ウィンドウ全体更新通知
				CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.MATERIAL_WINDOW_UPDATE_DISPLAY);
			}
		}

		[GlobalVariableManager(GlobalVariableKeyEnum.EntityUserConfig)]
		public void ChangeUserConfig(object sender, PropertyChangeEventArgs e)
		{
			// Runs for every EntityUserConfig change, alongside ChangeSortMethod, and ends by
			// serializing the whole entity through the model.
			logger.Info(this.ToString() + "：GlobalVariableKeyEnum.USER_CONFIG受信");
			
			var entity = e.Parent as EntityUserConfig;

			// 背景色変更処理
			if (e.IsCheckProperty(() => entity.BackGroundColor))
			{
				logger.Info("背景色を変更しました");
				this.BackgroundColor = new SolidColorBrush(entity.BackGroundColor);
			}

			// ヘルプの再表示(デスクトップ領域)
			if (e.IsCheckProperty(() => entity.HelpDesktopDisplay))
			{
				logger.Info("ヘルプをすべて表示するに設定しました");
			}

			// ヘルプの再表示(スタック領域)
			if (e.IsCheckProperty(() => entity.HelpStackDisplay))
			{
				foreach (var material in this.MaterialWindowViewModelList)
				{
					// Only stack file materials with a StackfileContainerViewModel get
					// IsCheckShowHelp, set to the inverse of HelpStackDisplay.
					if (material.Entity.MaterialType == EntityMaterial.MaterialTypes.Stackfile
						&& material is StackfileContainerViewModel)
					{
						//ヘルプを表示するならtrue:ヘルプチップを表示
						(material as StackfileContainerViewModel).IsCheckShowHelp
							= !entity.HelpStackDisplay;
					}
				}
			}

			// ファイル書き込み処理
			this.model.UserSerializer(entity);
		}

		/// <summary>
		/// ヘルプクリア要求イベントハンドラ
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		[CommunicationProxy(CommunicationKeyEnum.HELP_CLEAR_REQUEST)]
		public void HelpClearRequest(object sender, MessageReceiveEventArgs e)
		{
			logger.Info(this.ToString() + "：CommunicationKeyEnum.HELP_CLEAR_REQUEST受信");
		
			//ヘルプを表示するならtrueを設定
			var entity = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.EntityUserConfig) as EntityUserConfig;
			// Sets both help flags to true and stores the entity back under EntityUserConfig, the
			// key that ChangeUserConfig and ChangeSortMethod subscribe to.
			entity.HelpDesktopDisplay = true;
			entity.HelpStackDisplay = true;
			GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.EntityUserConfig, entity);
		}

		/// <summary>
		/// 素材ウィンドウ全体更新通知イベントハンドラ
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		[CommunicationProxy(CommunicationKeyEnum.MATERIAL_WINDOW_UPDATE_DISPLAY)]
		public void MaterialWindowUpdateDisplayHandler(object sender, MessageReceiveEventArgs e)
		{
			// WidowResize stays true while DisplayUpdate runs, and the finally block resets it
			// even if the update throws.
			GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.WidowResize, true);

			try
			{
				// 素材ウィンドウを更新
				this.DisplayUpdate();
			}
			finally
			{
				GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.WidowResize, false);
				// ガーベージコレクション強制実行 ※メモリ解放を行う
				GC.Collect();
			}
		}

		/// <summary>
		/// グループキー更新通知
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		[CommunicationProxy(CommunicationKeyEnum.GROUP_UPDATE_NOTIFICATION)]
		public void GroupKindUpdateHandler(object sender, MessageReceiveEventArgs e)
		{
			logger.Info(this.ToString() + "：CommunicationKeyEnum.GROUP_UPDATE_NOTIFICATION受信");

			// Shows a wait cursor, which the finally block clears even when the early return below
			// is taken.
			GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.CursorPointer, Cursors.Wait);

			try
			{
				// 素材ウィンドウ全体更新通知
				CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.MATERIAL_WINDOW_UPDATE_DISPLAY);

				if (e.Parameter is GroupUpdateNotificationData)
				{
					logger.Debug("素材ウィンドウ：グループ関連付け更新通知");

					var updateData = e.Parameter as GroupUpdateNotificationData;
					// シートビュー表示確認に使用するLISTを取得
					var groupVariableEntityGroups = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.GroupListItems) as List<EntityGroup>;

					// With no group list, returns before recoloring; the display update request
					// has already been posted.
					if (groupVariableEntityGroups == null) return;

					var entityConfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.Configuration) as EntityConfig;
					foreach (var material in MaterialWindowViewModelList)
					{
						// すべての素材の対象グループ分類名を更新
						var groupSheet = material.GroupListViewModelList
							.Where(o => o.GroupId == updateData.GroupId)
							.FirstOrDefault();

						if (groupSheet != null)
						{
							var group = groupVariableEntityGroups.Where(o => o.GUID == updateData.GroupId).FirstOrDefault();
							if (group != null)
							{
								// group.Color is used as the key into the configuration's
								// GroupColors, and the sheet's name is replaced with the group
								// title.
								groupSheet.Color = new SolidColorBrush(entityConfig.GroupColors[group.Color]);
								groupSheet.Name = group.Title;
							}
						}
					}
				}
			}
			finally
			{
				GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.CursorPointer, null);
			}
		}

		/// <summary>
		/// グループキー削除通知
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		[CommunicationProxy(CommunicationKeyEnum.GROUP_DELETE_NOTIFICATION)]
		public void GroupKindDeleteHandler(object sender, MessageReceiveEventArgs e)
		{
			logger.Info(this.ToString() + "：CommunicationKeyEnum.GROUP_DELETE_NOTIFICATION受信");

			bool isNotify = false;
			// e.Parameter must be GroupDeleteNotificationData. The deleted group's sheet is
			// removed from each material that has one.
			var notificationData = e.Parameter as GroupDeleteNotificationData;
			foreach (var material in MaterialWindowViewModelList)
			{
				var groupsheet = material.GroupListViewModelList
					.Where(o => o.GroupId == notificationData.GroupId).FirstOrDefault();
				if (groupsheet != null)
				{
					logger.DebugFormat("グループ分類[{0}]({1})解除", groupsheet.Name, groupsheet.GroupId);
					material.GroupListViewModelList.Remove(groupsheet);
					isNotify = true;
				}
			}

			// The config is written only if some material lost the group, but the display update
			// below is posted in every case.
			if (isNotify)
			{
				// ConfigファイルをUpdate
				CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.WRITING_CONFIG_FILE);
			}

			// 素材ウィンドウ全体更新通知
			CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.MATERIAL_WINDOW_UPDATE_DISPLAY);
		}
	}
}
