/*
 * Layer that selects addresses in a chain of end-point lists. It holds an address list with
 * primary and secondary entries and steps through its end points with an iterator. It combines
 * that stepping with the next end-point list, and each end point it selects is handed to the
 * end-point setup layer. ConfigureLayer may replace the list from the config and always resets the
 * chain, so the next-list and setup layers must be set before configuring or stepping.
 */
using PrireFen.Tools.Xml;

namespace PrireFen.IxraVo
{
    /// <summary>
    ///  AddressSelector
    /// </summary>
    [XmlConfigurator(typeof(IxraVoAddressListConfigurator))]
    public class IxraVoAddressSelector : IxraVoAbstractLayer,
        IIxraVoAddressList,
        IIxraVoEndPointList
    {
        /// <summary>IxraVoEndPointSetup</summary>
        protected IIxraVoEndPointSetup m_endPointSetup;
        /// <summary>IxraVoEndPointList</summary>
        protected IIxraVoEndPointList m_nextEndPointList;

        // IIxraVoAddressList implementation
        protected IxraVoAddressList m_addrList;
        /// <summary>
        /// Bound to m_addrList and fetched again whenever that list is created, replaced or
        /// reassigned.
        /// </summary>
        protected IxraVoAddressList.EndPointEntryIterator m_endPointItr;
        /// <summary>
        /// Holds the end point most recently passed to the setup layer.
        /// </summary>
        protected IIxraVoEndPoint m_endPoint;

        /// <summary>
        /// Default constructor
        /// </summary>
        public IxraVoAddressSelector() :
               this(null, null)
        {
        }

        public IxraVoAddressSelector(IIxraVoAddress primary_):
               this(primary_, null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public IxraVoAddressSelector(IIxraVoAddress primary_, IIxraVoAddress secondary_)
        {
            m_addrList = new IxraVoAddressList();
            Primary = primary_;
            Secondary = secondary_;
            m_endPointItr = m_addrList.GetEndPointEntryIterator();
        }

        /// <summary>
        /// Constructor. It re-uses an addressList.
        /// </summary>
        public IxraVoAddressSelector(IxraVoAddressList addrList_)
        {
            // The caller's list is kept by reference, not copied.
            m_addrList = addrList_;
            m_endPointItr = m_addrList.GetEndPointEntryIterator();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public IxraVoAddressSelector(IxraVoAddressSelector src_)
        {
            // A copy starts without linked layers, which must be set again, and with its own clone
            // of the address list.
            m_endPointSetup   =  null;
            m_nextEndPointList =  null;

            m_addrList = (IxraVoAddressList) src_.m_addrList.Clone();
            m_endPointItr = m_addrList.GetEndPointEntryIterator();
        }

        protected override IxraVoAbstractLayer CloneAbstractLayer()
        {
            return new IxraVoAddressSelector(this);
        }

        protected override void AssignLayer(IIxraVoLayer src_)
        {
            IxraVoAddressSelector src;

            src = (IxraVoAddressSelector) src_;

            // Copies the source addresses into this selector's list; the linked layers are left
            // unchanged.
            m_addrList.Assign(src.m_addrList);

            m_endPointItr = m_addrList.GetEndPointEntryIterator();
        }

        protected override void ConfigureLayer(IxraVoLayerConfig config_)
        {
            // Without an address list in the config, the current list and its addresses are kept.
            if (config_.AddressList != null)
            {
                m_addrList = config_.AddressList;
                m_endPointItr = m_addrList.GetEndPointEntryIterator();
            }

            // Every configure restarts both this iterator and the next list, so the next list must
            // already be set.
            ResetEndPointList();
        }

        [IxraVoLayerDependency]
        public IIxraVoEndPointSetup EndPointSetup
        {
            set
            {
                m_endPointSetup = value;
            }
        }

        [IxraVoLayerDependency]
        public IIxraVoEndPointList NextEndPointList
        {
            set
            {
                m_nextEndPointList = value;
            }
        }

        public IIxraVoAddress Primary
        {
            get
            {
                return m_addrList.GetAddress(IxraVoAddressList.PrimaryAddressIndex);
            }

            set
            {
                m_addrList.SetAddress(IxraVoAddressList.PrimaryAddressIndex, value);
            }
        }

        public IIxraVoAddress Secondary
        {
            get
            {
                return m_addrList.GetAddress(IxraVoAddressList.SecondaryAddressIndex);
            }

            set
            {
                m_addrList.SetAddress(IxraVoAddressList.SecondaryAddressIndex, value);
            }
        }

        public void SetAddress(int index_, IIxraVoAddress address_)
        {
            m_addrList.SetAddress(index_, address_);
        }

        public IIxraVoAddress GetAddress(int index_)
        {
            return m_addrList.GetAddress(index_);
        }

        public void Clear()
        {
            m_addrList.Clear();
        }

        ////////////////////////////////////////////

        // IxraVoEndPointList Implementation
        public void ResetEndPointList()
        {
            // This iterator is reset before the next list, so the whole chain starts again from
            // its first entries.
            m_endPointItr.Reset();

            m_nextEndPointList.ResetEndPointList();
        }

        // This class is a IxraVoEndPointList, so it must tell the EndPointSetup
        // whether it has moved on successfully or not.
        public bool MoveToNextEndPoint(IxraVoCyclingStatusEnum status_)
        {
            // While the next list can move, this selector also advances and wraps around to its
            // first end point. Once the next list cannot move, the selector advances without
            // wrapping and returns false when its own end points run out. Example with end points
            // A and B and a next list that moves three times: A, B, then the iterator is reset and
            // A is taken again. After that the next list fails, so B is taken and the following
            // call returns false.
            bool               ret_;

            //Existing endPointList has EndPoint
            if (m_nextEndPointList.MoveToNextEndPoint(IxraVoCyclingStatusEnum.CALLER_CAN_CYCLE))
            {
                // Move to the next EndPoint of the current entries
                if ((m_endPoint = m_endPointItr.GetNextEndPoint()) == null)
                {
                    // The last EndPoint was passed: go back to the first entry
                    m_endPointItr.Reset();
                }

                // Take the first EndPoint after a reset
                if (m_endPoint == null)
                {
                    // After a reset, this call takes the first end point of the first entry.
                    m_endPoint = m_endPointItr.GetNextEndPoint();
                }

                // The setup layer is updated on every successful move, even when the wrap-around
                // picks an end point it has already had.
                m_endPointSetup.EndPoint = m_endPoint;

                ret_ = true;
            }
            else if ((m_endPoint = m_endPointItr.GetNextEndPoint()) != null)
            {
                m_endPointSetup.EndPoint = m_endPoint;
                ret_ = true;
            }
            else
            {
                ret_ = false;
            }

            return ret_;

        }
    }
}
