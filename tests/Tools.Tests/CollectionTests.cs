using System;
using System.Collections;
using System.Linq;
using System.Threading;
using PrireFen.Tools.Basic;
using PrireFen.Tools.General;
using Xunit;

namespace Tools.Tests
{
    public class CollectionTests
    {
        [Fact]
        public void T7_SetTokeniserTablesAndLockGuards()
        {
            var set = new Set();
            Assert.True(set.Add("a"));
            Assert.False(set.Add("a"));
            set.Add("b");
            var other = new Set();
            other.Add("b");
            other.Add("a");
            Assert.Equal(set, other);
            Assert.Equal(set.GetHashCode(), other.GetHashCode());
            Set shared = Set.Synchronized(set);
            shared.Add("c");
            Assert.True(set.Contains("c"));
            Assert.NotEqual(set, other);

            Assert.Equal(new object[] { "a", "", "b" }, new Tokeniser("a,,b", new[] { ',' }).Cast<object>());

            Hashtable table = HashtableFactory.New(HashtableHelper.EstimatedBucketCount(1000));
            table["k"] = null;
            Assert.Equal("d", HashtableHelper.GetValue(table, "k", "d"));
            Assert.Equal("d", HashtableHelper.GetValue(table, "missing", "d"));
            HashtableFactory.Return(ref table);
            Assert.NotNull(table);

            object locked = new object();
            using (new ObjectLockGuard(locked))
                Assert.False(OnOtherThread(() => new ObjectLockGuard(locked, false).TryAcquire(50)));
            Assert.True(OnOtherThread(() => { using (var g = new ObjectLockGuard(locked, false)) return g.TryAcquire(50); }));

            var rw = new ReaderWriterLock();
            using (new WriteLockGuard(rw))
                Assert.Throws<ApplicationException>(() => OnOtherThread(() => new WriteLockGuard(rw, false).TryAcquire(50)));
            Assert.True(OnOtherThread(() => { using (var g = new WriteLockGuard(rw, false)) return g.TryAcquire(50); }));
        }

        static bool OnOtherThread(Func<bool> f_)
        {
            bool result = false;
            Exception failure = null;
            var t = new Thread(() => { try { result = f_(); } catch (Exception e) { failure = e; } });
            t.IsBackground = true;
            t.Start();
            Assert.True(t.Join(5000));
            if (failure != null)
                throw failure;
            return result;
        }

        [Fact]
        public void SetCopyToChecksItsTarget()
        {
            var set = new Set();
            set.Add(1);
            set.Add(2);
            var target = new object[3];
            set.CopyTo(target, 1);
            Assert.Equal(new object[] { 1, 2 }, target.Skip(1).OrderBy(o => o));
            Assert.Throws<ArgumentException>(() => set.CopyTo(new object[3], 2));
            Assert.Throws<ArgumentException>(() => new Set().CopyTo(new object[1], 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => set.CopyTo(target, -1));
            Assert.Throws<InvalidOperationException>(() => set.GetEnumerator().Current);
        }

        [Fact]
        public void EventsWaitUntilSetOrTimeOut()
        {
            var first = new ManualResetEvent(false);
            var second = new ManualResetEvent(false);
            Assert.False(EventStore.WaitEvent(first, 20));
            Assert.False(EventStore.WaitEvent(null, 20));
            Assert.Equal(WaitHandle.WaitTimeout, EventStore.WaitAnyEvents(null));
            Assert.False(EventStore.WaitAllEvents(null));
            EventStore.SetEvent(second);
            Assert.Equal(1, EventStore.WaitAnyEvents(new[] { first, second }, 1000));
            Assert.False(EventStore.WaitAllEvents(new[] { first, second }, 20));
            EventStore.SetEvent(first);
            Assert.True(EventStore.WaitAllEvents(new[] { first, second }, 1000));
            EventStore.ResetEvent(first);
            Assert.False(EventStore.WaitEvent(first, 20));
        }

        [Fact]
        public void PoolCleanUpThreadEndsOnShutdown()
        {
            var cleanUp = new Thread(HashtableFactory.funcCleanUp);
            cleanUp.IsBackground = true;
            cleanUp.Start();
            Assert.False(cleanUp.Join(100));
            EventStore.FireShutdown();
            Assert.True(cleanUp.Join(5000));
            Assert.True(EventStore.IsShutdown);
        }
    }
}
