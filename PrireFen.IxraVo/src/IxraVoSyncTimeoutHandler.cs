using System;

namespace PrireFen.IxraVo
{
   /// <summary>
   /// Bounds a synchronous wait that pumps the UI loop. A one-shot timer on the loop marks the
   /// wait as timed out; CheckTimeout then throws IxraVoSyncTimeoutException. Dispose cancels
   /// the timer.
   /// </summary>
   public class IxraVoSyncTimeoutHandler : IDisposable
   {
      public IxraVoSyncTimeoutHandler(IxraVoLoopUIImpl loop_, int timeoutMillis_)
      {
         m_loop = loop_;
         m_timer = m_loop . CallbackAfterDelay(
            timeoutMillis_, new IxraVoTimerDelegate(OnTimeout), "IxraVoSyncTimeoutHandler");
      }

      public void CheckTimeout()
      {
         if(m_timedOut)
         {
            throw new IxraVoSyncTimeoutException();
         }
      }

      public void Dispose()
      {
         m_loop . CancelCallback(m_timer);
      }

      protected void OnTimeout(object timer_, IxraVoTimerEventArgs args_)
      {
         m_timedOut = true;
      }

      protected IxraVoLoopUIImpl m_loop;
      protected object m_timer;
      protected volatile bool m_timedOut = false;
   }
}
