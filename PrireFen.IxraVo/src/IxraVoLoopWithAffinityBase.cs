/*
 * Binds a loop object to the thread that constructs it by storing it in a named thread-local data
 * slot. Construction fails when that slot already holds an IIxraVoLoop, which allows one loop per
 * thread, and GetLoop reads the slot for the calling thread. Explicit Dispose must run on the
 * creating thread and clears the slot, so a new loop can then be built there.
 */
using System;
using System.Threading;

namespace PrireFen.IxraVo {
public class IxraVoLoopWithAffinityBase : IDisposable {
    protected static readonly    string              SLOT_NAME               = "IxraVoloop_slot";
    protected static readonly    LocalDataStoreSlot  IxraVo_LOOP_SLOT   = Thread.AllocateNamedDataSlot(SLOT_NAME);
    protected                    Thread              m_thread                = null;

    protected                    bool                m_disposed              = false;

    protected IxraVoLoopWithAffinityBase() {
        m_thread = Thread.CurrentThread;

        IIxraVoLoop    netLoop     = Thread.GetData(IxraVo_LOOP_SLOT) as IIxraVoLoop;
        if (netLoop == null) {
            Thread.SetData(IxraVo_LOOP_SLOT, this);
        } else {
            throw new IxraVoLoopAlreadyExistsException();
        }
    }
	
    public Thread GetThread() {
        return m_thread;
    }

    protected static IIxraVoLoop GetLoop() {
        return Thread.GetData(IxraVo_LOOP_SLOT) as IIxraVoLoop;
    }

	public void Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
	}

    protected virtual void Dispose(bool explicitDispose_) {
        if (m_disposed) {
            return;
        }

        // The thread check comes before the flag is set, so a call from the wrong thread throws
        // and leaves the object undisposed, and it can still be disposed later on its own thread.
        if (explicitDispose_) {
            if (m_thread != Thread.CurrentThread) {
                throw new IxraVoInvalidOperationException(null, "You can only call dispose on the thread that you created the netloop");
            }

            m_disposed  = true;
            Thread.SetData(IxraVo_LOOP_SLOT, null);
        } else {
            m_disposed  = true;
        }
    }
}
}
