/*
 * Tests the shared EventAggregator singleton. A handler subscribed twice gets a published message
 * only once per handled interface. Both a handler that has unsubscribed and one that nothing else
 * references get nothing.
 */
using System;
using System.Runtime.CompilerServices;
using CL3EventAggregator;
using Xunit;

namespace CalClient.Tests
{
    public class EventAggregatorTests
    {
        public class Ping : IMessage { }

        /// <summary>
        /// It handles both Ping and its base interface, so one Ping should count once in each
        /// handler.
        /// </summary>
        public class PingHandler : IHandleEvent<Ping>, IHandleEvent<IMessage>
        {
            public int PingCount;
            public int MessageCount;
            public void Handle(Ping message) { PingCount++; }
            public void Handle(IMessage message) { MessageCount++; }
        }

        public class CountingHandler : IHandleEvent<Ping>
        {
            public static int Count;
            public void Handle(Ping message) { Count++; }
        }

        [Fact]
        public void PublishedMessageReachesEachHandlerOnce()
        {
            var handler = new PingHandler();
            EventAggregator.Instance.Subscribe(handler);
            EventAggregator.Instance.Subscribe(handler);

            EventAggregator.Instance.Publish(new Ping());
            // The aggregator is a process-wide singleton, so the handler is unsubscribed to keep
            // it out of the other test.
            EventAggregator.Instance.Unsubscribe(handler);

            Assert.Equal(1, handler.PingCount);
            Assert.Equal(1, handler.MessageCount);
        }

        [Fact]
        public void UnsubscribedOrCollectedSubscriberGetsNothing()
        {
            var handler = new PingHandler();
            EventAggregator.Instance.Subscribe(handler);
            EventAggregator.Instance.Unsubscribe(handler);
            CountingHandler.Count = 0;
            // The handler is created and subscribed on another thread in a method that is not
            // inlined, so no local slot here keeps it reachable. The collect, finalize, collect
            // sequence then lets it be collected unless the aggregator holds it strongly.
            SubscribeAndDrop();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            EventAggregator.Instance.Publish(new Ping());

            Assert.Equal(0, handler.PingCount);
            Assert.Equal(0, CountingHandler.Count);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SubscribeAndDrop()
        {
            var thread = new System.Threading.Thread(() => EventAggregator.Instance.Subscribe(new CountingHandler()));
            thread.Start();
            thread.Join();
        }
    }
}
