using System.Collections.Generic;
using System.Threading;
using PrireFen.IxraVo;
using Xunit;

namespace IxraVo.Tests
{
    /// <summary>
    /// The retry controller of a connection's chain on its own, with no lower connector: a broken
    /// pipe from the transport is retried on the pool loop.
    /// </summary>
    public class ControllerTests
    {
        const int WAIT = 10000;

        class EndPoints : IIxraVoEndPointList
        {
            public void ResetEndPointList() { }
            public bool MoveToNextEndPoint(IxraVoCyclingStatusEnum status_) { return true; }
        }

        class Pipe : IIxraVoTransportErrorStatus
        {
            public event IxraVoConnectionLayerStateDelegate OnPipeBroken;
            public void Break()
            {
                OnPipeBroken(this, new IxraVoConnectionLayerEventArgs(IxraVoConnectionLayerStateEnum.DISCONNECTED, null, null));
            }
        }

        /// <summary>
        /// Connects a controller whose transport is pipe_, and logs the states it reports. With
        /// retryOff_ the transport is set while retry is off, and retry is turned on after.
        /// </summary>
        static IxraVoConnectionController Connect(Pipe pipe_, List<IxraVoConnectionLayerStateEnum> states_, AutoResetEvent established_, bool retryOff_)
        {
            IxraVoConnectionController ctrl = new IxraVoConnectionController();
            ctrl.NextEndPointList = new EndPoints();
            ctrl.OnState += (s, a) => { lock (states_) states_.Add(a.State); if (a.State == IxraVoConnectionLayerStateEnum.ESTABLISHED) established_.Set(); };
            if (retryOff_)
                ctrl.Retrying = IxraVoRetryEnum.DISABLED;
            ctrl.TransportErrorStatusSource = pipe_;
            ctrl.Retrying = IxraVoRetryEnum.ENABLED;
            ((IIxraVoConnector)ctrl).BeginConnect(null, null);
            Assert.True(established_.WaitOne(WAIT));
            return ctrl;
        }

        [Fact]
        public void AfterABrokenPipeTheRetryReconnectsAndStartsTheNextOutageAfresh()
        {
            Pipe pipe = new Pipe();
            List<IxraVoConnectionLayerStateEnum> states = new List<IxraVoConnectionLayerStateEnum>();
            AutoResetEvent established = new AutoResetEvent(false);
            IxraVoConnectionController ctrl = Connect(pipe, states, established, false);
            for (int i = 0; i < 2; i++)
            {
                pipe.Break();
                Assert.True(established.WaitOne(WAIT));
                Assert.Equal(IxraVoConnectionLayerStateEnum.ESTABLISHED, ctrl.State);
                Assert.Equal(0, ctrl.RetryCount);
            }
            ctrl.Disconnect();
        }

        [Fact]
        public void RetryTurnedOnAfterTheTransportIsSetRetriesABrokenPipeOnce()
        {
            Pipe pipe = new Pipe();
            List<IxraVoConnectionLayerStateEnum> states = new List<IxraVoConnectionLayerStateEnum>();
            AutoResetEvent established = new AutoResetEvent(false);
            IxraVoConnectionController ctrl = Connect(pipe, states, established, true);
            pipe.Break();
            lock (states)
                Assert.Single(states.FindAll(s => s == IxraVoConnectionLayerStateEnum.DISCONNECTED));
            Assert.True(established.WaitOne(WAIT));
            ctrl.Disconnect();
        }
    }
}
