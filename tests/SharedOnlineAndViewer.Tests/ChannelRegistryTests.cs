/*
 * Tests two static registries shared across the process. ChannelNameVerifier ties a name to one
 * owner and frees it when that owner takes another name or raises Disposing. ChannelIndexFinder
 * hands each object the lowest free index, starting at 1, and hands out again any index that was
 * left. Because the state is static, each test uses its own names and objects, and the index test
 * leaves every index it took so later tests start clean.
 */
using System;
using GeneralItems.Interfaces;
using SharedOnlineAndViewer.Helpers;
using Xunit;

namespace SharedOnlineAndViewer.Tests
{
    public class ChannelRegistryTests
    {
        /// <summary>
        /// Owner whose Dispose raises Disposing, which the test shows frees the owner's registered
        /// name.
        /// </summary>
        class Owner : IDisposeNotifier
        {
            public event EventHandler<EventArgs> Disposing;

            public void Dispose()
            {
                Disposing?.Invoke(this, EventArgs.Empty);
            }
        }

        [Fact]
        public void NameIsRefusedWhileRegisteredAndFreeAfterItsOwnerLeaves()
        {
            Owner first = new Owner(), second = new Owner();
            string info = string.Empty;

            Assert.True(ChannelNameVerifier.RegisterName("REGA1", first, ref info));
            Assert.True(ChannelNameVerifier.IsRegisterationPossible("REGA1", first));
            Assert.False(ChannelNameVerifier.IsRegisterationPossible("REGA1", second));
            // A null owner cannot take a name that is already registered.
            Assert.False(ChannelNameVerifier.IsRegisterationPossible("REGA1", null));
            Assert.False(ChannelNameVerifier.RegisterName("REGA1", second, ref info));
            Assert.Contains("REGA1", info);

            // A new name frees the old one.
            Assert.True(ChannelNameVerifier.RegisterName("REGA2", first, ref info));
            Assert.True(ChannelNameVerifier.IsRegisterationPossible("REGA1", second));

            first.Dispose();
            // Disposing first freed REGA2, so second can now take it.
            Assert.True(ChannelNameVerifier.RegisterName("REGA2", second, ref info));
        }

        [Fact]
        public void IndicesAreTheLowestFreeOnesAndALeftIndexIsHandedOutAgain()
        {
            object a = new object(), b = new object(), c = new object(), d = new object();
            Assert.Equal(1, ChannelIndexFinder.GetNewIndex(a));
            Assert.Equal(2, ChannelIndexFinder.GetNewIndex(b));
            Assert.Equal(3, ChannelIndexFinder.GetNewIndex(c));
            // Asking again for b returns b's existing index rather than a new one.
            Assert.Equal(2, ChannelIndexFinder.GetNewIndex(b));

            ChannelIndexFinder.Leave(b);
            Assert.Equal(2, ChannelIndexFinder.GetNewIndex(d));

            ChannelIndexFinder.Leave(a);
            ChannelIndexFinder.Leave(c);
            ChannelIndexFinder.Leave(d);
        }
    }
}
