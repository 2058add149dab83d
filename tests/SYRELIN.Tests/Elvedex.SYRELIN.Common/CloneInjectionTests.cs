/*
 * Checks that injecting with CloneInjection into a fresh object gives a deep copy. Each test
 * changes the clone's nested object, list, dictionary or set, then asserts that the source still
 * holds its old values. A nested type that implements IDeepCloneable is copied through its own
 * DeepClone method, and Stamp shows that by raising a counter.
 */
using System.Collections.Generic;
using Elvedex.SYRELIN.Common.DeepClone;
using Omu.ValueInjecter;
using Xunit;

namespace SYRELIN.Tests.Common
{
    public class CloneInjectionTests
    {
        public class Calendar
        {
            public string Name { get; set; }
        }

        public class Stamp : IDeepCloneable<Stamp>
        {
            public int Copies { get; set; }

            /// <summary>
            /// Adds one to Copies so a copy made by this method can be told apart from a plain
            /// property copy. A source of 1 comes back as 2.
            /// </summary>
            public Stamp DeepClone()
            {
                return new Stamp { Copies = Copies + 1 };
            }
        }

        public class Resource
        {
            public string Name { get; set; }
            public Calendar Calendar { get; set; }
            public List<Calendar> Calendars { get; set; }
            public Stamp Stamp { get; set; }
            public Dictionary<string, int> Rates { get; set; }
            public HashSet<string> Roles { get; set; }
        }

        [Fact]
        public void CloneCopiesNestedObjectsSoTheSourceStaysAsItWas()
        {
            var source = new Resource
            {
                Name = "Иванов",
                Calendar = new Calendar { Name = "5x8" },
                Calendars = new List<Calendar> { new Calendar { Name = "Летний" } }
            };

            var clone = (Resource)new Resource().InjectFrom<CloneInjection>(source);
            clone.Calendar.Name = "Сменный";
            clone.Calendars[0].Name = "Зимний";
            // The source list must still have one item after this add, which holds only if the
            // list was copied and not shared.
            clone.Calendars.Add(new Calendar());

            Assert.Equal("Иванов", clone.Name);
            Assert.Equal("5x8", source.Calendar.Name);
            Assert.Equal("Летний", source.Calendars[0].Name);
            Assert.Single(source.Calendars);
        }

        [Fact]
        public void ObjectThatClonesItselfIsClonedByItsOwnMethod()
        {
            var source = new Resource { Stamp = new Stamp { Copies = 1 } };

            var clone = (Resource)new Resource().InjectFrom<CloneInjection>(source);

            Assert.Equal(2, clone.Stamp.Copies);
            Assert.NotSame(source.Stamp, clone.Stamp);
        }

        [Fact]
        public void DictionaryAndSetAreCopiedToo()
        {
            var source = new Resource
            {
                Rates = new Dictionary<string, int> { { "Ставка", 100 } },
                Roles = new HashSet<string> { "Инженер" }
            };

            var clone = (Resource)new Resource().InjectFrom<CloneInjection>(source);
            // Writing through the clone's dictionary and set must not reach the source's, so both
            // collections must be new instances.
            clone.Rates["Ставка"] = 200;
            clone.Roles.Add("Мастер");

            Assert.Equal(100, source.Rates["Ставка"]);
            Assert.Single(source.Roles);
            Assert.Equal(new[] { "Инженер", "Мастер" }, clone.Roles);
        }
    }
}
