/*
 * Orders people by Reading, placing entries with a null or empty Reading after all others; two
 * such entries compare as equal.
 */
using System;
using System.Collections.Generic;
using Common.Library;

namespace People.Models
{
	public class PeopleComparer : System.Collections.Generic.IComparer<EntityPeople>
	{
		#region IComparer メンバ

		public int Compare(EntityPeople x, EntityPeople y)
		{
			bool xEmpty = x.Reading == null || x.Reading == string.Empty;
			bool yEmpty = y.Reading == null || y.Reading == string.Empty;

			if (xEmpty && yEmpty)
				return 0;

			//読み仮名が無い場合は最後
			if (xEmpty)
				return 1;

			if (yEmpty)
				return -1;

			// Both readings are non-empty here, so a culture-sensitive string comparison decides
			// the order.
			return x.Reading.CompareTo(y.Reading);
		}
		#endregion
	}
}
