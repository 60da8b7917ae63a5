/*
 * Holds one heading in the people panel's list: a Category text, which the panel sets to a capital
 * letter or "etc.", plus a PeopleList collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using log4net;
using Livet;
using Livet.Commands;
using Livet.Messaging;
using Common.Library;
using Common.Library.Mvvm;
using Common.Library.Utility;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;

namespace People.ViewModels
{
    public class PeopleCategoryViewModel : ViewModelBase
    {
        public PeopleCategoryViewModel() { }

        private String category;
        private ObservableCollection<PeopleViewModel> peopleList = new ObservableCollection<PeopleViewModel>();

        public String Category
        {
            get { return category; }
            // This setter raises no PropertyChanged, so the panel sets Category before it adds the
            // header to UserList.
            set
            {
                if (category != value)
                {
                    category = value;
                }
            }
        }

        public ObservableCollection<PeopleViewModel> PeopleList
        {
            get { return peopleList; }
        }
        #region メソッド
        #endregion
    }
}
