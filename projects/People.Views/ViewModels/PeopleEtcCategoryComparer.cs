/*
 * Orders the etc. group of people by Shimei, putting anyone with a null or empty name after the
 * named people.
 */
using System;
using System.Collections.Generic;
using Common.Library;

namespace People.ViewModels
{
    public class PeopleEtcCategoryComparer : IComparer<PeopleViewModel>
    {
        public Int32 Compare(PeopleViewModel x, PeopleViewModel y)
        {
            EntityPeople la = x.People;
            EntityPeople lb = y.People;
            if (la.Shimei == null || la.Shimei == String.Empty)
            {
                return 1;
            }
            if (lb.Shimei == null || lb.Shimei == String.Empty)
            {
                return -1;
            }
            // String.CompareTo compares by the current culture, not ordinally.
            return la.Shimei.CompareTo(y.Shimei);
        }
    }
}
