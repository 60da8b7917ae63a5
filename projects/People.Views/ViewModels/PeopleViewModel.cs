/*
 * Wraps one EntityPeople as a row in the people panel; its string properties read and write the
 * entity's fields directly. Each row keeps a reference to the panel and to the panel's
 * PeopleEntityList. Deletion removes the entity from that shared list, asks the panel to rebuild
 * its rows and reapply the mode, then saves the list through this row's own PeopleModel. The URL,
 * mail and SNS commands check a value with CheckPattern before passing it to Process.Start, and
 * show E00028 if starting fails. Edit opens the panel's registration dialog and marks the row
 * selected until the dialog's callback runs.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Diagnostics;
using log4net;
using Livet;
using Livet.Commands;
using Livet.Messaging;
using Common.Library;
using Common.Library.Mvvm;
using Common.Library.Utility;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;
using People.Models;

namespace People.ViewModels
{
    public class PeopleViewModel : ViewModelBase
    {
        private readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Each row creates its own PeopleModel, which it uses to save the list and to check for a
        /// save error.
        /// </summary>
        private PeopleModel model = new PeopleModel();//PEOPLE
        /// <summary>
        /// Chooses which regular expression CheckPattern uses.
        /// </summary>
        private enum CheckMode {URL, EMAIL}

        public PeopleViewModel() : this(null, null) { }
        // GRIDからの受け取り
        public PeopleViewModel(EntityPeople people, PeoplePanelViewModel pmvm)
        {
            // pmvm must not be null. Its PeopleEntityList is read here, and that same list
            // instance is kept for deletion.
            this.people = people;
            this.PeopleList = pmvm.PeopleEntityList;
            this.PeoplePanelViewModel = pmvm;
            // New rows start out of edit mode; the panel's CheckMode sets IsEdit afterwards.
            this.IsEdit = false;
        }
        public PeoplePanelViewModel PeoplePanelViewModel { get; private set; }
        private ViewModelCommand peopleEditCommand;
        private Boolean isedit;
        private Boolean isEditSelect;
        #region プロパティ
        public Boolean IsEdit
        {
            get { return isedit; }
            set
            {
                isedit = value;
                this.RaisePropertyChanged("IsEdit");
            }
        }
        /// <summary>
        /// True while this row's edit dialog is open, from PeopleEdit until the dialog's callback
        /// runs.
        /// </summary>
        public Boolean IsEditSelect
        {
            get { return isEditSelect; }
            set
            {
                isEditSelect = value;
                this.RaisePropertyChanged("IsEditSelect");
            }
        }
        #region Facebook、Twitter、LinkedinのボタンのVisibility
        private Visibility visibilityFacebookButton;
        public Visibility VisibilityFacebookButton
        {
            get { return visibilityFacebookButton; }
            set
            {
                visibilityFacebookButton = value;
                this.RaisePropertyChanged(() => VisibilityFacebookButton);
            }
        }
        private Visibility visibilityTwitterButton;
        public Visibility VisibilityTwitterButton
        {
            get { return visibilityTwitterButton; }
            set
            {
                visibilityTwitterButton = value;
                this.RaisePropertyChanged(() => VisibilityTwitterButton);
            }
        }
        private Visibility visibilityLinkedinButton;
        public Visibility VisibilityLinkedinButton
        {
            get { return visibilityLinkedinButton; }
            set
            {
                visibilityLinkedinButton = value;
                this.RaisePropertyChanged(() => VisibilityLinkedinButton);
            }
        }
        #endregion
        private EntityPeople people;
        private List<EntityPeople> peopleList = new List<EntityPeople>();
        public List<EntityPeople> PeopleList
        {
            get { return peopleList; }
            set
            {
                peopleList = value;
                this.RaisePropertyChanged("PeopleList");
            }
        }
        /// <summary>
        /// This property and the ones like it below read and write the wrapped entity directly, so
        /// edits change the saved object itself. They need people to be non-null.
        /// </summary>
        public String Shimei
        {
            get
            {
                return people.Shimei;
            }
            set
            {
                people.Shimei = value;
                this.RaisePropertyChanged("Shimei");
            }
        }
        public String Reading
        {
            get
            {
                return people.Reading;
            }

            set
            {
                people.Reading = value;
                this.RaisePropertyChanged("Reading");
            }
        }
        public String Company
        {
            get
            {
                return people.Company;
            }
            set
            {
                people.Company = value;
                this.RaisePropertyChanged("Company");
            }
        }
        public String Department
        {
            get
            {
                return people.Department;
            }
            set
            {
                people.Department = value;
                this.RaisePropertyChanged("Department");
            }
        }
        public String Address
        {
            get
            {
                return people.Address;
            }
            set
            {
                people.Address = value;
                this.RaisePropertyChanged("Address");
            }
        }
        /// <summary>
        /// Read-only. Only a null Postcode is left out: Postcode "100-0001" with Address "X" gives
        /// "100-0001 X", while an empty Postcode gives " X" with a leading space.
        /// </summary>
        public String Postcode_Address
        {
            get
            {
                if (people.Postcode == null)
                {
                    return people.Address;
                }
                return String.Format("{0} {1}", people.Postcode, people.Address);
            }
        }
        public String Url
        {
            get
            {
                return people.Url;
            }
            set
            {
                people.Url = value;
                this.RaisePropertyChanged("Url");
            }
        }
        public String Tel
        {
            get
            {
                return people.Tel;
            }
            set
            {
                people.Tel = value;
                this.RaisePropertyChanged("Tel");
            }
        }
        public String Mail
        {
            get
            {
                return people.Mail;
            }
            set
            {
                people.Mail = value;
                this.RaisePropertyChanged("Mail");
            }
        }
        public String Facebook
        {
            get
            {
                return people.Facebook;
            }
            set
            {
                people.Facebook = value;
                this.RaisePropertyChanged("Facebook");
            }

        }
        public String Twitter
        {
            get
            {
                return people.Twitter;
            }
            set
            {
                people.Twitter = value;
                this.RaisePropertyChanged("Twitter");
            }
        }
        public String Linkedin
        {
            get
            {
                return people.Linkedin;
            }
            set
            {
                people.Linkedin = value;
                this.RaisePropertyChanged("Linkedin");
            }
        }
        public ViewModelCommand PeopleEditCommand
        {
            get
            {
                if (this.peopleEditCommand == null)
                {
                    this.peopleEditCommand = new ViewModelCommand(PeopleEdit);
                }
                return this.peopleEditCommand;
            }
        }
        private ViewModelCommand peopleDeleteCommand;
        public ViewModelCommand PeopleDeleteCommand
        {
            get
            {
                if (this.peopleDeleteCommand == null)
                {
                    this.peopleDeleteCommand = new ViewModelCommand(PeopleDelete);
                }
                return this.peopleDeleteCommand;
            }
        }
        #region URL
        private ViewModelCommand peopleURLCommand;
        public ViewModelCommand PeopleURLCommand
        {
            get
            {
                if (this.peopleURLCommand == null)
                {
                    this.peopleURLCommand = new ViewModelCommand(PeopleURL);
                }
                return this.peopleURLCommand;
            }
        }
        #endregion
        #region MAIL
        private ViewModelCommand peopleMeilCommand;
        public ViewModelCommand PeopleMailCommand
        {
            get
            {
                if (this.peopleMeilCommand == null)
                {
                    this.peopleMeilCommand = new ViewModelCommand(PeopleMail);
                }
                return this.peopleMeilCommand;
            }
        }
        #endregion
        #region Facebook
        private ViewModelCommand peopleFacebookCommand;
        public ViewModelCommand PeopleFacebookCommand
        {
            get
            {
                if (this.peopleFacebookCommand == null)
                {
                    this.peopleFacebookCommand = new ViewModelCommand(PeopleFacebook);
                }
                return this.peopleFacebookCommand;
            }
        }
        #endregion
        #region Twitter
        private ViewModelCommand peopleTwitterCommand;
        public ViewModelCommand PeopleTwitterCommand
        {
            get
            {
                if (this.peopleTwitterCommand == null)
                {
                    this.peopleTwitterCommand = new ViewModelCommand(PeopleTwitter);
                }
                return this.peopleTwitterCommand;
            }
        }
        #endregion
        #region Linkedin
        private ViewModelCommand peopleLinkedinCommand;
        public ViewModelCommand PeopleLinkedinCommand
        {
            get
            {
                if (this.peopleLinkedinCommand == null)
                {
                    this.peopleLinkedinCommand = new ViewModelCommand(PeopleLinkedin);
                }
                return this.peopleLinkedinCommand;
            }
        }
        #endregion

        /// <summary>
        /// The setter swaps the wrapped entity without raising change notifications for the field
        /// properties.
        /// </summary>
        public EntityPeople People
        {
            set { this.people = value;  }
            get { return this.people; }
        }
        #endregion

        #region メソッド

        /// <summary>
        /// Compares by reference, so a different entity object with identical fields counts as not
        /// equal.
        /// </summary>
        public bool PeopleEquals(EntityPeople people)
        {
            return object.ReferenceEquals(this.people, people);
        }
        /// <summary>
        /// A null or non-matching Url does nothing and shows no message; only a failed start shows
        /// E00028.
        /// </summary>
        public void PeopleURL()
        {
            if (CheckPattern(Url, CheckMode.URL))
            {
                try
                {
                    // Process.Start opens the string through the shell, so the default browser
                    // handles an http or https address.
                    System.Diagnostics.Process.Start(Url);
                    logger.Info("URL ブラウザ起動");
                }
                catch (Exception e)
                {
                    logger.Error("ブラウザの起動に失敗しました");
                    LogUtility.OutputErrorVerboseLog(logger, e);
                    String messageCode = "E00028";
                    MDCommonDialog.ShowDialog(messageCode, MDCommonDialog.DialogButtonType.Ok, (result =>
                    {
                        logger.Info("OP:OKボタン押下 [E00028]");
                    }));
                }
            }
        }

        /// <summary>
        /// Asks for confirmation with M00004, with the person's name substituted into the message.
        /// Every step below runs only when Ok is pressed.
        /// </summary>
        private void PeopleDelete()
        {           
            logger.Info("共通ダイアログ表示：ピープル削除");
            String messageCode = "M00004";
            String[] replaceString = new string[] { this.People.Shimei };
            MDCommonDialog.ShowDialog(messageCode, MDCommonDialog.DialogButtonType.OkCancle, (result =>
            {
                if(result == DialogButtonEnum.Ok)
                {                    
                    logger.Info("ピープル削除");
                    Console.WriteLine("削除前:" + this.peopleList.Capacity + " :: " + this.peopleList.Count);
                    // Removes the entity from the panel's shared entity list. List.Remove uses
                    // Equals, which compares references unless EntityPeople overrides it, and it
                    // removes only the first match.
                    this.PeopleList.Remove(this.People);
                    // TrimExcess shrinks the capacity to the count; the Console lines around it
                    // print capacity and count before and after.
                    this.PeopleList.TrimExcess();
                    Console.WriteLine("削除後:" + this.peopleList.Capacity + " :: " + this.peopleList.Count);
                    // The rebuild has to follow the removal so the deleted person's row
                    // disappears. It replaces every row view model, this one included.
                    this.PeoplePanelViewModel.UpdatePeopleListForUserList();
                    // Rebuilt rows start with IsEdit false, so CheckMode is needed to put them
                    // back into the panel's current edit state.
                    this.PeoplePanelViewModel.CheckMode();
                    // Saves the shared list only after it and the display have been updated.
                    this.model.Serializer(PeopleList);
                }
            }), replaceString);
        }

        private void PeopleEdit()
        {            
            // Set before the dialog is requested and cleared only in the callback, whatever button
            // closed the dialog.
            IsEditSelect = true;
            logger.Info("ピープル編集ダイアログ起動");
            // Passes this row's own entity object, not a copy, together with the panel.
            this.PeoplePanelViewModel.RegistrationDialogShow(this.People,this.PeoplePanelViewModel, (result =>
            {
                this.IsEditSelect = false;
            }));
        }
        /// <summary>
        /// Runs on a SEND_TO_OPENPEOPLEREGISTRATIONDIALOG_ERROR message. It saves PeopleList again
        /// only when this row's own PeopleModel reports a serialize error.
        /// </summary>
        [CommunicationProxy(CommunicationKeyEnum.SEND_TO_OPENPEOPLEREGISTRATIONDIALOG_ERROR)]
        public void SerializeRestoreMessageHandler(object sender, MessageReceiveEventArgs e)
        {
            if (this.model.IsSerializeError())
            {
                this.model.Serializer(PeopleList);
            }
        }

        /// <summary>
        /// Returns false for null; otherwise it returns whether the regular expression chosen by
        /// checkmode matches the string.
        /// </summary>
        private bool CheckPattern(String url, CheckMode checkmode)
        {
            //バリデーション失敗
            if (url == null)
            {
                return false;
            }

            //判定パターンの生成
            String pattern = null;
            switch (checkmode)
            {
                case CheckMode.URL: 
                    pattern = @"^http(s)?://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?"; 
                    break;
                case CheckMode.EMAIL: 
                    pattern = @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";
                    break;
            }

            /*
             * URLと解釈されるかどうか
             */
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern);
            // An empty string gets this far and fails both patterns, since each needs at least
            // "http" or one word character.
            var macthRegex = regex.Match(url);
            return macthRegex.Success;
        }

        public void PeopleMail()
        {
            //バリデーション
            if (CheckPattern(Mail, CheckMode.EMAIL))
            {
                try
                {
                    // The mailto: scheme is added only after validation, so CheckPattern sees the
                    // bare address. Process.Start then hands the mailto string to the shell.
                    String url = String.Format("mailto:{0}", Mail);
                    System.Diagnostics.Process.Start(url);
                    logger.Info("メーラー起動");
                }
                catch (Exception e)
                {
                    logger.Error("メーラーの起動に失敗しました");
                    LogUtility.OutputErrorVerboseLog(logger, e);
                    String messageCode = "E00028";
                    MDCommonDialog.ShowDialog(messageCode, MDCommonDialog.DialogButtonType.Ok, (result =>
                    {
                        logger.Info("OP:OKボタン押下 [E00028]");
                    }));
                }
            }
        }

        public void PeopleFacebook()
        {
            //バリデーション
            if (CheckPattern(Facebook, CheckMode.URL))
            {
                try
                {
                    // The stored value is opened as it is, so it must be a full http or https
                    // address. A bare user name fails CheckPattern and nothing happens.
                    System.Diagnostics.Process.Start(Facebook);
                    logger.Info("Facebook ブラウザ起動");
                }
                catch (Exception e)
                {
                    logger.Error("ブラウザの起動に失敗しました");
                    LogUtility.OutputErrorVerboseLog(logger, e);
                    String messageCode = "E00028";
                    MDCommonDialog.ShowDialog(messageCode, MDCommonDialog.DialogButtonType.Ok, (result =>
                    {
                        logger.Info("OP:OKボタン押下 [E00028]");
                    }));
                }
            }
        }

        public void PeopleTwitter()
        {
            String url = String.Format("https://twitter.com/{0}", Twitter);
            //バリデーション
            if(CheckPattern(url, CheckMode.URL))
            {
                try
                {
                    System.Diagnostics.Process.Start(url);
                    logger.Info("Twitter ブラウザ起動");
                }
                catch (Exception e)
                {
                    logger.Error("ブラウザの起動に失敗しました");
                    LogUtility.OutputErrorVerboseLog(logger, e);
                    String messageCode = "E00028";
                    MDCommonDialog.ShowDialog(messageCode, MDCommonDialog.DialogButtonType.Ok, (result =>
                    {
                        logger.Info("OP:OKボタン押下 [E00028]");
                    }));
                }
            }
        }

        public void PeopleLinkedin()
        {
            //バリデーション
            if(CheckPattern(Linkedin, CheckMode.URL))
            {
                try
                {
                    // As with Facebook, the stored value must already be a full http or https
                    // address.
                    System.Diagnostics.Process.Start(Linkedin);
                    logger.Info("Linkedin ブラウザ起動");
                }
                catch (Exception e)
                {
                    logger.Error("ブラウザの起動に失敗しました");
                    LogUtility.OutputErrorVerboseLog(logger, e);
                    String messageCode = "E00028";
                    MDCommonDialog.ShowDialog(messageCode, MDCommonDialog.DialogButtonType.Ok, (result =>
                    {
                        logger.Info("OP:OKボタン押下 [E00028]");
                    }));
                }
            }
        }

        /// <summary>
        /// Sets each SNS button to Collapsed when its field is null or empty and to Visible
        /// otherwise; a whitespace-only value counts as present. The panel calls this right after
        /// creating each row. The visibilities are not recalculated when Facebook, Twitter or
        /// Linkedin change through their setters.
        /// </summary>
        public void VisibilitySNSButton()
        {
            if(people.Facebook == null || people.Facebook.Equals(String.Empty))
            {
                this.VisibilityFacebookButton = Visibility.Collapsed;
            }
            else
            {
                this.VisibilityFacebookButton = Visibility.Visible;
            }
            if(people.Twitter == null || people.Twitter.Equals(String.Empty))
            {
                this.VisibilityTwitterButton = Visibility.Collapsed;
            }
            else
            {
                this.VisibilityTwitterButton = Visibility.Visible;
            }
            if(people.Linkedin == null || people.Linkedin.Equals(String.Empty))
            {
                this.VisibilityLinkedinButton = Visibility.Collapsed;
            }
            else
            {
                this.VisibilityLinkedinButton = Visibility.Visible;
            }
        }
        #endregion
    }
}
