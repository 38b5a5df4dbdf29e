using System;
using System.Threading;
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

            Thread thread = new Thread(() => loop.Loop());
            thread.IsBackground = true;
            thread.Start();
            loop.Quit();
            Assert.True(thread.Join(WAIT));
        }
    }
}
