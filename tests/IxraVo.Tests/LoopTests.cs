using System;
using System.Threading;
using System.Threading.Tasks;
using PrireFen.IxraVo;
using Xunit;

namespace IxraVo.Tests
{
    /// <summary>
    /// Each loop runs a callback handed to it from another thread and a timer, skips a cancelled
    /// timer, and Loop returns after Quit.
    /// </summary>
    public class LoopTests
    {
        const int WAIT = 10000;

        /// <summary>
        /// Builds the loop on a thread of its own and runs it there; returns once Loop has
        /// returned. The callback is handed over from the test thread; the timer quits the loop.
        /// </summary>
        static void RunLoop(Func<IIxraVoLoop> create_)
        {
            IIxraVoLoop loop = null;
            Exception error = null;
            ManualResetEvent created = new ManualResetEvent(false);
            ManualResetEvent invoked = new ManualResetEvent(false);
            ManualResetEvent timed = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                try
                {
                    loop = create_();
                    created.Set();
                    loop.Loop();
                }
                catch (Exception e)
                {
                    error = e;
                    created.Set();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            Assert.True(created.WaitOne(WAIT));
            Assert.Null(error);

            loop.InvokeLaterWithState(o => { if ((string)o == "state") invoked.Set(); }, "state");
            Assert.True(invoked.WaitOne(WAIT));
            // A timed wait off the loop thread for an operation that does not finish times out.
            Assert.Throws<IxraVoSyncTimeoutException>(() => loop.CompleteAsyncOperationSynchronously(new TaskCompletionSource<int>().Task, 100));
            ManualResetEvent past = new ManualResetEvent(false);
            loop.CallbackAt(DateTime.Now.AddSeconds(-1), (t, a) => past.Set());
            Assert.True(past.WaitOne(WAIT));
            bool cancelledRan = false;
            loop.CancelCallback(loop.CallbackAfterDelay(20, (t, a) => cancelledRan = true));
            // A repeating timer gets its own handle as timer_, so it can cancel itself.
            loop.CallbackRepeatedly(50, (t, a) => { loop.CancelCallback(t); timed.Set(); loop.Quit(); });
            Assert.True(timed.WaitOne(WAIT));
            Assert.True(thread.Join(WAIT));
            Assert.Null(error);
            Assert.False(cancelledRan);
            Assert.False(loop.IsRunning);
        }

        [Fact]
        public void DefaultLoopRunsCallbacksAndTimersOnItsThreadUntilQuit()
        {
            RunLoop(() => new IxraVoLoopDefaultImpl());
        }

        [Fact]
        public void UILoopRunsCallbacksAndTimersUntilQuit()
        {
            RunLoop(() => new IxraVoLoopUIImpl());
        }

        [Fact]
        public void DefaultLoopInvokeFromAnotherThreadRunsOnTheLoopAndWaits()
        {
            IxraVoLoopDefaultImpl loop = null;
            ManualResetEvent created = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                loop = new IxraVoLoopDefaultImpl();
                created.Set();
                loop.Loop();
            });
            thread.IsBackground = true;
            thread.Start();
            Assert.True(created.WaitOne(WAIT));

            Thread ranOn = null;
            object result = loop.Invoke(new Func<int, int>(x => { ranOn = Thread.CurrentThread; return x * 2; }), 21);
            Assert.Equal(42, result);
            Assert.Same(thread, ranOn);
            Assert.Throws<IxraVoInvocationException>(() => loop.Invoke(() => { throw new InvalidOperationException(); }));

            loop.Quit();
            Assert.True(thread.Join(WAIT));
        }

        [Fact]
        public void DefaultLoopRunsASoonTimerAddedAfterOneAMonthAhead()
        {
            IxraVoLoopDefaultImpl loop = null;
            Exception error = null;
            ManualResetEvent created = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                loop = new IxraVoLoopDefaultImpl();
                created.Set();
                try { loop.Loop(); } catch (Exception e) { error = e; }
            });
            thread.IsBackground = true;
            thread.Start();
            Assert.True(created.WaitOne(WAIT));

            ManualResetEvent soon = new ManualResetEvent(false);
            object later = loop.CallbackAfterDelay((long)TimeSpan.FromDays(30).TotalMilliseconds, (t, a) => { });
            loop.CallbackAfterDelay(50, (t, a) => soon.Set());
            Assert.True(soon.WaitOne(WAIT));
            loop.CancelCallback(later);
            loop.Quit();
            Assert.True(thread.Join(WAIT));
            Assert.Null(error);
        }

        [Fact]
        public void PoolLoopRunsCallbacksAndTimersAndLoopReturnsOnQuit()
        {
            IxraVoLoopPoolImpl loop = IxraVoLoopPoolImpl.Instance();
            ManualResetEvent invoked = new ManualResetEvent(false);
            ManualResetEvent timed = new ManualResetEvent(false);
            loop.InvokeLater(new Action<int>(x => { if (x == 7) invoked.Set(); }), 7);
            Assert.True(invoked.WaitOne(WAIT));
            int ticks = 0;
            loop.CallbackRepeatedly(100, (t, a) => { Interlocked.Increment(ref ticks); loop.CancelCallback(t); timed.Set(); });
            Assert.True(timed.WaitOne(WAIT));
            Thread.Sleep(300);
            Assert.Equal(1, ticks);
            ManualResetEvent past = new ManualResetEvent(false);
            loop.CallbackAt(DateTime.Now.AddSeconds(-1), (t, a) => past.Set());
            Assert.True(past.WaitOne(WAIT));

            Thread thread = new Thread(() => loop.Loop());
            thread.IsBackground = true;
            thread.Start();
            loop.Quit();
            Assert.True(thread.Join(WAIT));
        }

        /// <summary>
        /// A pool loop of the test's own, whose timer table it can count.
        /// </summary>
        class CountedPool : IxraVoLoopPoolImpl
        {
            public int Timers { get { lock (m_timers) return m_timers.Count; } }
        }

        static bool Until(Func<bool> done_)
        {
            DateTime end = DateTime.Now.AddMilliseconds(WAIT);
            while (!done_() && DateTime.Now < end)
                Thread.Sleep(10);
            return done_();
        }

        [Fact]
        public void PoolTimersLeaveTheTableOnceDone()
        {
            CountedPool pool = new CountedPool();
            // A timer renamed before it runs gets its new tag and still leaves the table.
            ManualResetEvent renamed = new ManualResetEvent(false);
            pool.SetCallbackTag(pool.CallbackAfterDelay(100, (t, a) => { if (a.ID.Equals("renamed")) renamed.Set(); }, "tag"), "renamed");
            Assert.True(renamed.WaitOne(WAIT));
            Assert.True(Until(() => pool.Timers == 0));

            // Timers due at once, added from several threads together, all run and leave it too.
            int ran = 0;
            Thread[] threads = new Thread[4];
            for (int i = 0; i < threads.Length; i++)
            {
                threads[i] = new Thread(() => { for (int j = 0; j < 5000; j++) pool.CallbackAfterDelay(0, (t, a) => Interlocked.Increment(ref ran)); });
                threads[i].IsBackground = true;
                threads[i].Start();
            }
            foreach (Thread thread in threads)
                Assert.True(thread.Join(WAIT));
            Assert.True(Until(() => ran == 20000 && pool.Timers == 0), ran + " ran, " + pool.Timers + " left");
        }
    }
}
