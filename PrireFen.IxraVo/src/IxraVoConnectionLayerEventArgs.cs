	
/*
 * Event data for a connection-layer state change. It carries the new state, the IxraVoID passed to
 * the base event args and the head layer of the chain, all fixed at construction and exposed
 * read-only.
 */
namespace PrireFen.IxraVo{
  public class			IxraVoConnectionLayerEventArgs
    : IxraVoEventArgs {
		
      #region Member Variable


      protected   IxraVoConnectionLayerStateEnum    m_state;
      protected   IIxraVoLayer                      m_headOfChain;

      #endregion

      #region Construction

      public              IxraVoConnectionLayerEventArgs(
                                  IxraVoConnectionLayerStateEnum state_,
                                  IxraVoID id_, 
                                  IIxraVoLayer headOfChain_) : base(id_) {

        m_state = state_;
        m_headOfChain = headOfChain_;

      }

      #endregion
    
      #region Properties
    
      public              IxraVoConnectionLayerStateEnum    State {

        get {

          return m_state;


        }

      }
    
      public              IIxraVoLayer    HeadOfChain {
      
        get {

          return m_headOfChain;


        }

      }
      #endregion Properties
	}
}
