/*
 * Backs the dialog used to add or edit one person. IniPeopleData copies an entity into text
 * properties that the view binds to. On OK, GetPeopleData writes the edited text back into that
 * same entity, trimming the name and reading. CanSave then validates the entity, and if it passes,
 * the entity is added or replaced in PeopleEntityList by the panel's mode. After that the list is
 * serialized, CallBack is invoked, and a close notification is posted. Cancel swaps in a blank
 * entity, reports Cancel and posts the same close notification. CallBack, PeoplePanelViewModel,
 * PeopleEntityList and, for edits, SelectIndex must be set before OK or Cancel runs.
 */
using Common.Library;
using Microsoft.Windows.Controls;
using People.Models;
using People.ViewModels;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using _selmeTro.Common.Wpf.Manager;
using Livet;
using Livet.Commands;
using Livet.Messaging;
using log4net;
using Desktop.Models;

namespace Desktop.ViewModels.Dialog
{
    public class RegistrationDialogViewModel : ViewModel
    {
        public RegistrationDialogViewModel()
        {
        }

        #region フィールド

        private readonly ILog logger = LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private ViewModelCommand cancelbuttonCommand;
        private ViewModelCommand okbuttonCommand;
        private double verticaloffset;
        private string shimei;
        private string reading;
        private string company;
        private string department;
        private string address;
        private string url;
        private string tel;
        private string mail;
        private string facebook;
        private string twitter;
        private string linkedin;
        /// <summary>
        /// This is the shared list that OK appends to or overwrites; it is replaced wholesale only
        /// through the PeopleEntityList setter.
        /// </summary>
        private List<EntityPeople> peopleEntityList = new List<EntityPeople>();
        /// <summary>
        /// This is the entity that the OK path edits in place. IniPeopleData points it at the
        /// caller's object, and Cancel replaces it with a new blank one.
        /// </summary>
        private EntityPeople people = new EntityPeople();
        /// <summary>
        /// This model serializes the whole PeopleEntityList after each successful OK.
        /// </summary>
        private PeopleModel pm = new PeopleModel();

        #endregion フィールド

        #region プロパティ

        /// <summary>
        /// SelectIndex is read only in Update mode, as the position to overwrite. It must be a
        /// valid index into PeopleEntityList there, or the list indexer throws.
        /// </summary>
        public int SelectIndex { get; set; }

        /// <summary>
        /// ピープルエンティティ
        /// </summary>
        public EntityPeople People
        {
            get { return this.people; }
            set
            {
                this.people = value;
                this.RaisePropertyChanged("People");
            }
        }

        /// <summary>
        /// ピープルリストプロパティ
        /// </summary>
        public List<EntityPeople> PeopleEntityList
        {
            get { return this.peopleEntityList; }
            set
            {
                this.peopleEntityList = value;
                this.RaisePropertyChanged("PeopleList");
            }
        }

        /// <summary>
        /// ピープルパネルビューモデルプロパティ
        /// </summary>
        public PeoplePanelViewModel PeoplePanelViewModel { get; set; }

        /// <summary>
        /// 氏名
        /// </summary>
        public string Shimei
        {
            get { return this.shimei; }
            set
            {
                this.shimei = value;
                this.RaisePropertyChanged("Shimei");
            }
        }

        /// <summary>
        /// ふりがな
        /// </summary>
        public string Reading
        {
            get { return this.reading; }
            set
            {
                this.reading = value;
                this.RaisePropertyChanged("Reading");
            }
        }

        /// <summary>
        /// 会社名
        /// </summary>
        public string Company
        {
            get { return this.company; }
            set
            {
                this.company = value;
                this.RaisePropertyChanged("Company");
            }
        }

        /// <summary>
        /// 部署
        /// </summary>
        public string Department
        {
            get { return this.department; }
            set
            {
                this.department = value;
                this.RaisePropertyChanged("Department");
            }
        }

        /// <summary>
        /// 住所
        /// </summary>
        public string Address
        {
            get { return this.address; }
            set
            {
                this.address = value;
                this.RaisePropertyChanged("Address");
            }
        }

        /// <summary>
        /// This value is built from the entity, not from the Address text property, so it reflects
        /// edits only after GetPeopleData has run. No change notification is raised for it.
        /// </summary>
        public string Postcode_Address
        {
            get
            {
                // With a null Postcode only the address is returned. Otherwise the two are joined
                // with a space, so "123" and "X" give "123 X". An empty Postcode still takes the
                // second path and yields " X".
                if (people.Postcode == null)
                    return people.Address;
                return string.Format("{0} {1}", people.Postcode, people.Address);
            }
        }

        /// <summary>
        /// URL
        /// </summary>
        public string Url
        {
            get { return this.url; }
            set
            {
                this.url = value;
                this.RaisePropertyChanged("Url");
            }
        }

        /// <summary>
        /// 電話番号
        /// </summary>
        public string Tel
        {
            get { return this.tel; }
            set
            {
                this.tel = value;
                this.RaisePropertyChanged("Tel");
            }
        }

        /// <summary>
        ///　メールアドレス
        /// </summary>
        public string Mail
        {
            get { return this.mail; }
            set
            {
                this.mail = value;
                this.RaisePropertyChanged("Mail");
            }
        }

        /// <summary>
        /// Facebook
        /// </summary>
        public string Facebook
        {
            get { return this.facebook; }
            set
            {
                this.facebook = value;
                this.RaisePropertyChanged("Facebook");
            }
        }

        /// <summary>
        /// Twitter
        /// </summary>
        public string Twitter
        {
            get { return this.twitter; }
            set
            {
                this.twitter = value;
                this.RaisePropertyChanged("Twitter");
            }
        }

        /// <summary>
        /// Linkedin
        /// </summary>
        public string Linkedin
        {
            get { return this.linkedin; }
            set
            {
                this.linkedin = value;
                this.RaisePropertyChanged("Linkedin");
            }
        }

        /// <summary>
        /// OKボタン
        /// </summary>
        public ViewModelCommand OkButtonCommand
        {
            get
            {
                // The command is created on first read and the same instance is reused afterwards.
                // OkButtonCommand and CancelButtonCommand behave alike in this.
                if (this.okbuttonCommand == null)
                    this.okbuttonCommand = new ViewModelCommand(OkButton);
                return this.okbuttonCommand;
            }
        }

        /// <summary>
        /// キャンセルボタン
        /// </summary>
        public ViewModelCommand CancelButtonCommand
        {
            get
            {
                if (this.cancelbuttonCommand == null)
                    this.cancelbuttonCommand = new ViewModelCommand(CancelButton);
                return this.cancelbuttonCommand;
            }
        }

        /// <summary>
        /// Y軸スクロールバーの位置
        /// </summary>
        public double VerticalOffset
        {
            get { return verticaloffset; }
            set
            {
                verticaloffset = value;
                this.RaisePropertyChanged("VerticalOffset");
            }
        }

        /// <summary>
        /// コールバック
        /// </summary>
        public Action<DialogButtonEnum> CallBack { get; set; }

        #endregion プロパティ

        #region メソッド

        /// <summary>
        /// ダイアログを開く際スクロールを先頭にもどす
        /// </summary>
        public void InitVerticalOffset()
        {
            // Assigning the value it already holds would not change a dependency property bound to
            // it. The offset is therefore moved by 0.1 and back, which gives two real changes;
            // each one reaches ScrollViewerBehaviors and scrolls the view. Starting from 0, the
            // offset goes to 0.1 and then to 0.
            VerticalOffset += 0.1;
            VerticalOffset -= 0.1;
        }

        /// <summary>
        /// 対象のエンティティをダイアログの項目にセットします
        /// </summary>
        /// <param name="p"></param>
        public void IniPeopleData(EntityPeople p)
        {
            // A null entity leaves both the fields and the current text untouched.
            if (p == null)
                return;

            // The field is assigned directly rather than through People, so no People change
            // notification is raised. Later edits on OK are written into this same object.
            this.people = p;
            this.Shimei = p.Shimei;
            this.Reading = p.Reading;
            this.Company = p.Company;
            this.Department = p.Department;
            this.Address = p.Address;
            this.Url = p.Url;
            this.Tel = p.Tel;
            this.Mail = p.Mail;
            this.Facebook = p.Facebook;
            this.Twitter = p.Twitter;
            this.Linkedin = p.Linkedin;
        }

        /// <summary>
        /// キャンセルボタンが押されたときの処理
        /// </summary>
        private void CancelButton()
        {
            //ピープルエンティティを初期化する
            this.People = new EntityPeople();

            // The entity has already been replaced at this point, so edits typed before Cancel are
            // not written to any entity.
            logger.Info("ピープル編集ダイアログ Cancelボタン押下");

            //キャンセルイベントをオーナーに伝える
            this.CallBack(DialogButtonEnum.Cancel);
            // The callback runs before the close notification is posted. An exception thrown in
            // CallBack, including one from a null CallBack, keeps the dialog from being told to
            // close.
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.CloseRegistrationDiarogNotification, "close");
        }

        /// <summary>
        /// OKボタンが押されたときの処理
        /// </summary>
        private void OkButton()
        {
            // GetPeopleData runs before validation, so the entity is updated even when CanSave
            // rejects it and the dialog stays open.
            logger.Info("ピープル編集ダイアログ OKボタン押下");

            //ダイアログのデータを取得する
            GetPeopleData();
            //ピープルエンティティの保存可否チェック
            if (CanSave())
            {
                //モードによって追加と更新で処理を分ける
                if (PeoplePanelViewModel.Mode == PeoplePanelViewModel.DisplayMode.Add)
                {
                    //画面のデータを取得しピープルリストの最後に追加する
                    this.PeopleEntityList.Add(this.people);
                }
                else
                {
                    // Any mode other than Add takes this branch and overwrites the entry at
                    // SelectIndex with the edited entity.
                    this.PeopleEntityList[SelectIndex] = this.people;
                }
                //ユーザーリストパネルのキャッシュを更新する
                this.PeoplePanelViewModel.UpdatePeopleListForUserList();
                // CheckMode is called after the user-list cache update, and only for edits.
                if (PeoplePanelViewModel.Mode == PeoplePanelViewModel.DisplayMode.Update)
                {
                    PeoplePanelViewModel.CheckMode();
                }

                // The whole list is serialized each time, not just the changed entry.
                pm.Serializer(PeopleEntityList);
                //OKボタンをイベントを返す
                this.CallBack(DialogButtonEnum.Ok);
                // The close notification is posted only on the success path. A failed validation
                // leaves the dialog open with the warning shown.
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.CloseRegistrationDiarogNotification, "close");
            }
        }

        /// <summary>
        /// テキストの値を保持する変数に値を設定する
        /// </summary>
        private void GetPeopleData()
        {
            //名前の前後をトリムする
            this.people.Shimei = this.BothEndsTrimming(this.Shimei);
            // Only the name and reading are trimmed; every other field is copied as typed.
            this.people.Reading = this.BothEndsTrimming(this.Reading);
            this.people.Company = this.Company;
            this.people.Department = this.Department;
            this.people.Address = this.Address;
            this.people.Url = this.Url;
            this.people.Tel = this.Tel;
            this.people.Mail = this.Mail;
            this.people.Facebook = this.Facebook;
            this.people.Twitter = this.Twitter;
            this.people.Linkedin = this.Linkedin;
        }

        /// <summary>
        /// テキストボックスデータの前後をトリムする
        /// </summary>
        /// <param name="s"></param>
        /// <returns>トリムしたテキストの値</returns>
        private string BothEndsTrimming(String s)
        {
            //空のときは処理しない
            if (s != null)
            {
                // Passing null to TrimStart and TrimEnd trims white space, so "  Taro " becomes
                // "Taro". A null input is returned as null.
                s = (s.TrimStart(null));
                s = (s.TrimEnd(null));
            }
            return s;
        }

        /// <summary>
        /// エンティティの保存可否チェック
        /// </summary>
        /// <returns></returns>
        private bool CanSave()
        {
            // The checks run in a fixed order, and the first failing one wins; later fields are
            // not checked once a message is set.
            logger.Debug("保存前チェック");

            // The empty string marks "no error so far", and the final test relies on it.
            string MessageCode = string.Empty;
            string chkerrormessage = string.Empty;

            //氏名が空の場合
            if (this.people.Shimei == null || this.people.Shimei.Equals(string.Empty))
            {
                MessageCode = "W00008";
                chkerrormessage = "氏名が入力されていません";
            }
            //URLの形式判定
            else if (people.Url != null && people.Url.Length != 0 &&
                !CheckPattern(people.Url, CheckMode.URL))
            {
                // An empty or null URL is allowed; only non-empty values must match the pattern.
                MessageCode = "W00010";
                chkerrormessage = "URLの形式が正しくありません";

            }
            //Facebookの形式判定
            else if (people.Facebook != null && people.Facebook.Length != 0 &&
                (this.people.Facebook.ToLower().IndexOf("facebook.com") == -1 ||
                !CheckPattern(people.Facebook, CheckMode.URL)))
            {
                // Facebook must both contain "facebook.com", compared in lower case, and match the
                // URL pattern; failing either gives W00011.
                MessageCode = "W00011";
                chkerrormessage = "Facebookの形式が正しくありません";
            }
            //Linkedinの形式判定
            else if (people.Linkedin != null && people.Linkedin.Length != 0 &&
                (this.people.Linkedin.ToLower().IndexOf("linkedin.com") == -1 ||
                !CheckPattern(people.Linkedin, CheckMode.URL)))
            {
                // This uses the same two-part rule as Facebook, with "linkedin.com".
                MessageCode = "W00013";
                chkerrormessage = "Linkedinの形式が正しくありません";
            }
            //メールアドレスの形式判定
            else if (people.Mail != null && people.Mail.Length != 0 &&
                !CheckPattern(people.Mail, CheckMode.EMAIL))
            {
                // Mail uses the EMAIL pattern. Because the match is not anchored, text around a
                // valid-looking address still passes.
                MessageCode = "W00014";
                chkerrormessage = "メールアドレスの形式が正しくありません";
            }

            //エラーメッセージがあるときはダイアログメッセージを返す
            if (!chkerrormessage.Equals(string.Empty))
            {
                logger.WarnFormat("{0} ({1})", chkerrormessage, MessageCode);
                // The dialog shows only the message code; the Japanese text is written to the log
                // alone. The empty result handler means nothing follows the user's
                // acknowledgement.
                MDCommonDialog.ShowDialog(MessageCode, MDCommonDialog.DialogButtonType.OK, result => { });
                return false;
            }
            // Reaching here means every non-empty field passed its check.
            return true;
        }

        /// <summary>
        /// This enum selects which regular expression CheckPattern applies.
        /// </summary>
        private enum CheckMode { URL, EMAIL }

        /// <summary>
        /// 文字列からチェックするメソッド
        /// </summary>
        /// <param name="url">作成された正規表現</param>
        /// <param name="cm">チェックするモード</param>
        /// <returns>true:正規表現に合っている,false:合っていない</returns>
        private bool CheckPattern(string url, CheckMode cm)
        {
            //作成した正規表現パターン
            string Pattern = null;
            //正規表現のオブジェクト
            Regex r;
            //パターンにマッチしたかどうかのオブジェクト
            Match m;
            //引数からモードを判定し対象の正規表現を使う
            switch (cm)
            {
                case CheckMode.URL:
                    Pattern = @"http(s)?://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?";
                    break;

                case CheckMode.EMAIL:
                    Pattern = @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";
                    break;

                default:
                    break;
            }
            //正規表現オブジェクトに正規表現パターンをセット
            r = new Regex(Pattern);
            //正規表現を照らし合わせしその結果を返す
            m = r.Match(url);
            // A new Regex is built on every call. The result is true as soon as one match is found
            // anywhere in the input.
            return m.Success;
        }

        #endregion メソッド
    }
}
