using System;
using System.Diagnostics;
using System.Threading;
using PrireFen.Tools.General;
using Xunit;

namespace Tools.Tests
{
    public class QueueTests
    {
        [Fact]
        public void T6_ProducerBlocksOnAFullQueueAndTheConsumerGetsEverythingInOrder()
        {
            IBoundedPCQueue queue = new BoundedPCQueue(10);
            // Capacities below 256 are raised to 256.
            Assert.Equal(256, queue.Capacity);
            var producer = new Thread(() => { for (int i = 0; i < 1000; i++) queue.Enqueue(i); });
            producer.IsBackground = true;
            producer.Start();
            for (int i = 0; i < 1000; i++)
                Assert.Equal(i, queue.Dequeue(TimeSpan.FromSeconds(10)));
            Assert.True(producer.Join(10000));
            Assert.Equal(0, queue.Count);
        }

        [Fact]
        public void TimedCallsGiveUpAndBadArgumentsAreRefused()
        {
            var queue = new BoundedPCQueue(1);
            Assert.Null(queue.Dequeue(TimeSpan.FromMilliseconds(50)));
            for (int i = 0; i < queue.Capacity; i++)
                Assert.True(queue.Enqueue(i, TimeSpan.Zero));
            // Full: a zero timeout returns at once, a positive one after about that long.
            Assert.False(queue.Enqueue("x", TimeSpan.Zero));
            Stopwatch watch = Stopwatch.StartNew();
            Assert.False(queue.Enqueue("x", TimeSpan.FromMilliseconds(100)));
            Assert.InRange(watch.ElapsedMilliseconds, 80, 5000);
            Assert.Equal(queue.Capacity, queue.Count);

            Assert.Throws<ArgumentOutOfRangeException>(() => queue.Dequeue(TimeSpan.Zero));
            Assert.Throws<ArgumentNullException>(() => queue.Enqueue(null));
            Assert.Throws<NotSupportedException>(() => queue.Capacity = 10);
            Assert.Throws<ArgumentOutOfRangeException>(() => new BoundedPCQueue(0));
            Assert.Equal(10240, new BoundedPCQueue(50000).Capacity);
        }
    }
}
