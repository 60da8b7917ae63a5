using System.Collections.Generic;
using System.Linq;
using Common.Library;
using People.Models;
using Xunit;

namespace Program.Tests
{
    // The people panel. Mono lacks PresentationCore: PeopleViewModel (Visibility fields) and
    // EntityConfig (Color fields, read by PeopleModel and EntitySerializer) cannot be loaded here, so reading and
    // writing People.XML, the "etc." comparer and deleting a person are not reachable under Mono.
    public class PeopleTests
    {
        private static EntityPeople Person(string shimei, string reading)
        {
            return new EntityPeople { Shimei = shimei, Reading = reading };
        }

        [Fact]
        public void PeopleComparer_OrdersByReading_WithoutReadingLast()
        {
            // Mixed case shows readings are not compared ordinally: ordinally "Suzuki" would come
            // before "aoki". The empty and null readings go after every filled one.
            var list = new List<EntityPeople> { Person("Baba", ""), Person("Suzuki", "Suzuki"), Person("Kato", null), Person("Sato", "sato"), Person("Aoki", "aoki") };
            list.Sort(new PeopleComparer());
            Assert.Equal(new[] { "Aoki", "Sato", "Suzuki" }, list.Take(3).Select(p => p.Shimei));
            // An empty reading and a null one compare equal, so either may come fourth.
            Assert.Equal(0, new PeopleComparer().Compare(list[3], list[4]));
        }
    }
}
