/*
 * Checks that Messenger hands a published message to one subscribed handler, chosen by the
 * message's type.
 */
using System;
using System.Collections.Generic;
using RalteRo.LightningRegistration;
using Xunit;

namespace RalteRo.Tests.Program
{
    [Collection("Messenger")]
    public class P8_MessengerTests
    {
        /// <summary>
        /// Leaf derives from Mid, which derives from Root, which implements IMark. Marked
        /// implements only IMark, and Plain implements nothing.
        /// </summary>
        interface IMark { }
        class Root : IMark { }
        class Mid : Root { }
        class Leaf : Mid { }
        class Marked : IMark { }
        class Plain { }

        // One test, since Messenger's subscriptions are static: the object handler catches every class.
        [Fact]
        public void P8_Messenger_RoutesExactTypeThenBaseClassesThenInterfacesThenObject()
        {
            Assert.False(Messenger.Publish(new Plain()));

            var got = new List<string>();
            Messenger.Subscribe<Leaf>(m => { got.Add("leaf"); return true; });
            Messenger.Subscribe<Root>(m => { got.Add("root"); return true; });
            Messenger.Subscribe<IMark>(m => { got.Add("mark"); return true; });
            Messenger.Subscribe(typeof(object), o => { got.Add("object"); return false; });

            // Each publish records exactly one name. Leaf hits its own handler, Mid falls to its
            // base Root, Marked to its interface, and Plain to the object handler, whose false
            // return becomes Publish's result.
            Assert.True(Messenger.Publish(new Leaf()));
            Assert.True(Messenger.Publish(new Mid()));
            Assert.True(Messenger.Publish(new Marked()));
            Assert.False(Messenger.Publish(new Plain()));
            Assert.Equal(new[] { "leaf", "root", "mark", "object" }, got);
            // A second handler for a type that already has one is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => Messenger.Subscribe<Leaf>(m => false));
        }
    }
}
