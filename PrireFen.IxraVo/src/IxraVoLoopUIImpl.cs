/*
 * Runs a Windows Forms message loop on one thread and uses a form, either hidden or supplied by
 * the caller, as the target for moving work onto that thread. Posted callbacks are wrapped in
 * IIxraVoExecute objects and queued with BeginInvoke; InvokeUserCall runs them there and drops
 * their exceptions, while Invoke blocks until it has a result. Timers are System.Timers.Timer
 * instances whose SynchronizingObject is the form, so their callbacks also run on the loop thread.
 * Construct the loop on the thread that will call Loop, since the form's handle is created and
 * bound there; Quit posts ExitThread, and OnLoopExit handlers run once Loop returns.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace PrireFen.IxraVo
{
   //
   // Public Implementation Classes.
   //

   public class IxraVoLoopUIImpl : IxraVoLoopWithAffinityBase, IIxraVoLoopWithAffinity
   {

      //
      // Public Static Accessor and Mutator methods.
      //

      public static IxraVoLoopUIImpl GetLoopForCurrentThread()
      {
         // A loop of another type registered on this thread counts as none, because the as-cast
         // yields null.
         IxraVoLoopUIImpl loop = IxraVoLoopWithAffinityBase.GetLoop() as IxraVoLoopUIImpl;
         if(loop == null)
         {
            throw new IxraVoLoopNotFoundException("No UI loop is found in this thread");
         }
         return loop;
      }

      /// <summary>
      /// Performs the same lookup as GetLoopForCurrentThread, but answers false instead of
      /// throwing.
      /// </summary>
      public static bool LoopExistsForCurrentThread
      {
         get
         {
            IxraVoLoopUIImpl loop = IxraVoLoopWithAffinityBase.GetLoop() as IxraVoLoopUIImpl;
            return loop != null;
         }
      }

      //
      // Public instance constructors.
      //

      public IxraVoLoopUIImpl() : this(new Form())
      {
         // Only this constructor marks the window invisible, so Loop() without arguments runs the
         // message loop without showing the form it created.
         m_invisibleWindow = true;
      }

      public IxraVoLoopUIImpl(Form mainForm_)
      {
         m_mainForm = mainForm_;
         // Window handles are bound to the thread that creates them, so InvokeRequired and
         // BeginInvoke later target the constructing thread.
         IntPtr phWnd = m_mainForm . Handle; // So that the handle gets created.
         // The delegate is built once and reused for every post made by DoAsyncInvoke.
         m_invokeUserCallDelegate = new DoInvokeUserCall(InvokeUserCall);
      }

      //
      // Public instance methods.
      //

      public void Loop(bool showForm_)
      {
         try
         {
            // The finally block resets the flag even if Run throws, but an exception then skips
            // PostLoopNotify, so exit handlers run only after a normal return.
            m_running = true;
            if(showForm_)
            {
               Application.Run(m_mainForm);
            }
            else
            {
               // Run without a form returns only when ExitThread is called on this thread, as
               // DoQuit does.
               Application.Run();
            }
         }
         finally
         {
            m_running = false;
         }
         PostLoopNotify();
      }
      
      public void Loop(Form mainForm_, bool useFormToDispatch_)
      {
         if(useFormToDispatch_)
         {
            // When false, the form is shown, but callbacks and timers still go through the earlier
            // m_mainForm.
            m_mainForm = mainForm_;
         }
         try
         {
            m_running = true;
            Application.Run(mainForm_);
         }
         finally
         {
            m_running = false;
         }
         PostLoopNotify();
      }
      
      public void Loop(Form mainForm_)
      {
         Loop(mainForm_, true);
      }

      public void Loop()
      {
         // Shows the form only when it was supplied by the caller rather than created hidden.
         Loop(!m_invisibleWindow);
      }

      //
      // IIxraVoLoop Member Functions.
      //

      public void CompleteAsyncOperationSynchronously(IAsyncResult res_)
      {
         if(m_mainForm.InvokeRequired)
         {
            //
            // If we are invoke required that means a per thread
            // loop is running. That loop doesn't need to be serviced.
            // So all I really need to do is wait for another thread
            // in this AppDomain to call the handlers.
            //
            res_.AsyncWaitHandle.WaitOne();
         }
         else
         {
            //
            // If we aren't invokeRequired, that means the UI for whatever
            // module we work with can call these Async methods. We need
            // to service this more aggressively so that the IAsyncResult
            // can complete.
            //
            while(true)
            {
               // Pumping runs posted callbacks, including the one that completes res_; the 1 ms
               // sleep keeps the poll from spinning, and this overload has no time limit.
               Application.DoEvents();
               if(res_.IsCompleted)
               {
                  break;
               }
               else
               {
                  System.Threading.Thread.Sleep(1);
               }
            }
         }
      }

      public void CompleteAsyncOperationSynchronously(
         IAsyncResult res_,
         int timeoutMillis_)
      {
         if(m_mainForm.InvokeRequired)
         {
            //
            // If we are invoke required that means a per thread
            // loop is running. That loop doesn't need to be serviced.
            // So all I really need to do is wait for another thread
            // in this AppDomain to call the handlers.
            //
            if(!res_.AsyncWaitHandle.WaitOne(timeoutMillis_, true))
            {
               // Thrown when the wait handle is not signalled within timeoutMillis_.
               throw new IxraVoSyncTimeoutException();
            }
         }
         else
         {
            IxraVoSyncTimeoutHandler timeoutHandler = null;
            try
            {
               // Timeout.Infinite creates no handler, so the loop below polls without limit.
               if(timeoutMillis_ != Timeout.Infinite)
               {
                  timeoutHandler = new IxraVoSyncTimeoutHandler(this, timeoutMillis_);
               }
               //
               // If we aren't invokeRequired, that means the UI for whatever
               // module we work with can call these Async methods. We need
               // to service this more aggressively so that the IAsyncResult
               // can complete.
               //
               while(true)
               {
                  Application.DoEvents();
                  if(res_.IsCompleted)
                  {
                     break;
                  }
                  else
                  {
                     if(timeoutHandler != null)
                     {
                        // Checked only after a pass finds res_ still incomplete, so a result
                        // finished by the last DoEvents takes precedence over the timeout.
                        timeoutHandler.CheckTimeout();
                     }
                     System.Threading.Thread.Sleep(1);
                  }
               }
            }
            finally
            {
               if(timeoutHandler != null)
               {
                  // Runs on every exit path, including an exception thrown by CheckTimeout or by a
                  // callback run inside DoEvents.
                  timeoutHandler.Dispose();
               }
            }
         }
      }

      public void Quit()
      {
         // IsRunning reads false at once, before the loop ends; ExitThread is posted rather than
         // called so it runs on the loop's own thread whichever thread calls Quit.
         m_running = false;
         InvokeLater(new IxraVoVoidVoidDelegate(DoQuit));
      }

      public void DoQuit()
      {
         // Ends the message loop of the calling thread, which makes Application.Run inside Loop
         // return.
         Application.ExitThread();
      }

      public event IxraVoVoidObjectDelegate OnLoopExit
      {
         // Handlers combine into one multicast delegate, which PostLoopNotify calls with a null
         // argument.
         add { m_exitHandler += value; }
         remove { m_exitHandler -= value; }
      }

      public object CallbackAt(DateTime time_, IxraVoTimerDelegate cb_)
      {
         return CallbackAt(time_, cb_, null);
      }

      public object CallbackAt(
         DateTime time_, IxraVoTimerDelegate cb_, string tag_)
      {
         // The delay is taken from now, truncated to whole milliseconds; 2.5 s ahead gives 2500.
         // A time already passed gives 1 ms, since System.Timers.Timer rejects an interval of zero
         // or less.
         return new TimerEntry(
            m_mainForm,
            Math.Max(1L, (long) (time_ - DateTime.Now).TotalMilliseconds),
            false,
            cb_,
            tag_);
      }

      /// <summary>
      /// delay_ is used directly as the interval in milliseconds; System.Timers.Timer rejects zero
      /// or less with an ArgumentException.
      /// </summary>
      public object CallbackAfterDelay(long delay_, IxraVoTimerDelegate cb_)
      {
         return CallbackAfterDelay(delay_, cb_, null);
      }

      public object CallbackAfterDelay(
         long delay_, IxraVoTimerDelegate cb_, string tag_)
      {
         return new TimerEntry(m_mainForm, delay_, false, cb_, tag_);
      }

      public object CallbackRepeatedly(long delay_, IxraVoTimerDelegate cb_)
      {
         return CallbackRepeatedly(delay_, cb_, null);
      }

      public object CallbackRepeatedly(
         long delay_, IxraVoTimerDelegate cb_, string tag_)
      {
         // The timer fires every delay_ milliseconds until CancelCallback is called with the
         // returned object.
         return new TimerEntry(m_mainForm, delay_, true, cb_, tag_);
      }

      /// <summary>
      /// id_ must be an object returned by a Callback method, otherwise the cast throws
      /// InvalidCastException; the new tag applies to later firings only.
      /// </summary>
      public void SetCallbackTag(object id_, string tag_)
      {
         ((TimerEntry) id_).Tag = tag_;
      }

      public void CancelCallback(object id_)
      {
         ((TimerEntry) id_).Cancel();
      }

      public bool InvokeRequired
      {
         get
         {
            try
            {
               // An InvalidOperationException from the form is read as false.
               return m_mainForm . InvokeRequired;
            }
            catch(InvalidOperationException)
            {
               return false;
            }
         }
      }

      public object Invoke(Delegate func_, params object[] params_)
      {
         try
         {
            // Blocks until func_ has run on the form's thread; an InvalidOperationException,
            // including one thrown by func_ itself, yields null, and any other exception is
            // wrapped in IxraVoInvocationException.
            return m_mainForm . Invoke(func_, params_);
         }
         catch(InvalidOperationException)
         {
            return null;
         }
         catch(Exception ex)
         {
            throw new IxraVoInvocationException(ex);
         }
      }

      public void Invoke(IxraVoVoidVoidDelegate cb_)
      {
         Invoke(cb_, null);
      }

      public void InvokeWithState(IxraVoVoidObjectDelegate cb_, object state_)
      {
         // If state_ is itself an object[], C# passes it as the whole argument array rather than
         // as a single argument.
         Invoke(cb_, state_);
      }

      public bool IsRunning
      {
         get { return m_running; }
      }

      //
      // Protected instance member functions.
      //

      protected IAsyncResult DoBeginInvoke(Delegate func_, object[] params_)
      {
         try
         {
            return m_mainForm . BeginInvoke(func_, params_);
         }
         catch(InvalidOperationException)
         {
            // Returns null instead of an IAsyncResult when the form refuses the post.
            return null;
         }
      }

      protected void InvokeUserCall(IIxraVoExecute execute_)
      {
         try
         {
            // Runs on the form's thread, and any exception is dropped there so it never reaches
            // Application.Run.
            execute_ . Execute();
         }
         catch(Exception)
         {
            //
            // Throw that exception away.
            //
         }
      }

      protected void DoAsyncInvoke(IIxraVoExecute toInvoke_)
      {
         try
         {
            // Queues the call without waiting; if BeginInvoke throws InvalidOperationException,
            // the call is silently lost.
            m_mainForm . BeginInvoke(m_invokeUserCallDelegate, toInvoke_ );
         }
         catch(InvalidOperationException)
         {
        }
      }

      //
      // IIxraVoLoop Member Functions.
      //

      public void InvokeLater(Delegate cb_, params object[] params_)
      {
         DispatchCallback(cb_, params_);
      }

      public void InvokeLater(IxraVoVoidVoidDelegate cb_)
      {
         DispatchCallback(cb_);
      }

      public void InvokeLaterWithState(
         IxraVoVoidObjectDelegate cb_, object o_)
      {
         DispatchCallback(cb_, o_);
      }

      public void DispatchCallback(Delegate func_, params object[] params_)
      {
         // Each DispatchCallback overload wraps its delegate in an IIxraVoExecute object, so one
         // delegate type can post calls of any signature.
         DoAsyncInvoke(new IxraVoInvokeAny(func_, params_));
      }

      public void DispatchCallback(AsyncCallback cb_, IAsyncResult res_)
      {
         DoAsyncInvoke(new IxraVoInvokeAsync(cb_, res_));
      }

      public void DispatchCallback(IxraVoVoidVoidDelegate cb_)
      {
         DoAsyncInvoke(new IxraVoInvokeVoid(cb_));
      }

      public void DispatchCallbackWithState(IxraVoVoidObjectDelegate cb_, object state_)
      {
         DoAsyncInvoke(new IxraVoInvokeObject(cb_, state_));
      }

      //
      // Protected instance methods.
      //

      protected void PostLoopNotify()
      {
         // Copying to a local keeps a handler removed on another thread between the null test and
         // the call from causing a null invocation.
         IxraVoVoidObjectDelegate cb = m_exitHandler;
         if(cb != null)
         {
            cb(null);
         }
      }

      //
      // Protected static helper classes.
      //

      protected class TimerEntry
      {

         //
         // Public instance constructors.
         //
         
         public TimerEntry(
            ISynchronizeInvoke invoker_,
            long gap_,
            bool continuous_,
            IxraVoTimerDelegate cb_,
            string tag_)
         {
            // The interval is gap_ milliseconds, and the timer starts at once; AutoReset stays at
            // its default of true, so one-shot entries rely on Event calling Cancel.
            m_timer = new System.Timers.Timer(gap_);
            m_continuing = continuous_;
            m_cb = cb_;
            // The tag is wrapped once and the same event args are passed to every firing.
            m_tag = new IxraVoTimerEventArgs(new IxraVoID(tag_));
            m_timer . Elapsed += new System.Timers.ElapsedEventHandler(Event);
            // With a SynchronizingObject, Elapsed is marshalled through the form's BeginInvoke, so
            // Event runs on the loop thread.
            m_timer . SynchronizingObject = invoker_;
            m_timer . Start();
         }

         //
         // Public instance methods.
         //

         public void Cancel()
         {
            // Clearing m_running makes an Elapsed already queued before Stop see the entry as
            // canceled and skip the callback; calling Cancel again does no harm.
            m_continuing = false;
            m_running = false;
            m_timer . Stop();
            m_cb = null;
         }

         public string Tag
         {
            set { m_tag = new IxraVoTimerEventArgs(new IxraVoID(value)); }
         }

         public void Event(
            object o_,
            System.Timers.ElapsedEventArgs args_)
         {
            // For a one-shot entry still running, hasBeenCanceled is false; Cancel then stops it,
            // and the saved cb still fires once. A repeating entry skips Cancel and fires on every
            // tick, and a canceled entry only calls Cancel again.
            IxraVoTimerDelegate cb = m_cb;
            bool hasBeenCanceled = !m_running;
            if(!m_continuing)
            {
               Cancel();
            }
            if(!hasBeenCanceled)
            {
               if(cb != null)
               {
                  cb(this, m_tag);
               }
            }
            else
            {
               Cancel();
            }
         }

         //
         // Protected member data.
         //

         protected bool m_running = true;
         protected bool m_continuing;
         protected System.Timers.Timer m_timer;
         protected IxraVoTimerDelegate m_cb;
         protected IxraVoTimerEventArgs m_tag;

      }

      //
      // Protected delegates.
      //

      protected delegate void DoInvokeUserCall(IIxraVoExecute toRun_);

      //
      // Protected member data.
      //

      protected Form m_mainForm;
      /// <summary>
      /// True only while Loop is inside Application.Run and Quit has not been called.
      /// </summary>
      protected bool m_running;
      protected bool m_invisibleWindow = false;
      /// <summary>
      /// Created by the Form constructor and used by DoAsyncInvoke for every post.
      /// </summary>
      protected DoInvokeUserCall m_invokeUserCallDelegate = null;
      private IxraVoVoidObjectDelegate m_exitHandler;

   }

}
