/*
 * Exercises FastSmartWeakEvent<EventHandler>. It holds subscribed handlers without keeping their
 * targets alive, and Raise calls the handlers still subscribed. Remove takes an equal delegate
 * built from the same target and method. Add rejects a lambda that captures a local variable with
 * ArgumentException.
 */
using System;
using System.Runtime.CompilerServices;
using Elvedex.SYRELIN.WpfTools.Mvvm;
using Xunit;

namespace SYRELIN.Tests.WpfTools
{
    public class FastSmartWeakEventTests
    {
        private class Listener
        {
            public int Calls;

            public void OnEvent(object sender, EventArgs e)
            {
                Calls++;
            }
        }

        [Fact]
        public void RaiseCallsTheLiveHandlersUntilTheyAreRemoved()
        {
            var weakEvent = new FastSmartWeakEvent<EventHandler>();
            var first = new Listener();
            var second = new Listener();
            weakEvent.Add(first.OnEvent);
            weakEvent.Add(second.OnEvent);

            weakEvent.Raise(this, EventArgs.Empty);
            // A new delegate for the same target and method removes the earlier subscription, so
            // first stops counting after one call.
            weakEvent.Remove(first.OnEvent);
            weakEvent.Raise(this, EventArgs.Empty);

            Assert.Equal(1, first.Calls);
            Assert.Equal(2, second.Calls);
        }

        [Fact]
        public void TheEventDoesNotKeepItsListenerAliveAndRefusesClosures()
        {
            var weakEvent = new FastSmartWeakEvent<EventHandler>();
            var listener = Subscribe(weakEvent);
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // Raising after the listener is collected must run without error.
            weakEvent.Raise(this, EventArgs.Empty);

            Assert.False(listener.IsAlive);
            var count = 0;
            // The lambda captures count, so it is a closure, and Add throws.
            Assert.Throws<ArgumentException>(() => weakEvent.Add((sender, e) => count++));
        }

        /// <summary>
        /// Without inlining, the listener lives only in this method's frame. After the call
        /// returns, nothing in the calling method holds it, so GC.Collect can reclaim it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference Subscribe(FastSmartWeakEvent<EventHandler> weakEvent)
        {
            var listener = new Listener();
            weakEvent.Add(listener.OnEvent);
            return new WeakReference(listener);
        }
    }
}
