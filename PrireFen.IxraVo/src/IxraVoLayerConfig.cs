/*
 * Per-connection settings kept in a string-keyed Hashtable. The indexer reads and writes any key,
 * while typed properties wrap fixed keys and cast the stored value on read, returning null for a
 * missing key. The exceptions are ID, which falls back to a default, and AddressList, which
 * returns a clone. Clone copies the table shallowly, so the copy has its own table but shares the
 * stored values.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
	
namespace PrireFen.IxraVo{
  /// <summary>
  /// This Configuration class is used for all connections, 
  /// to pass generic info about the connection to each
  /// layer as it is built
  /// </summary>
     
  public class          IxraVoLayerConfig : ICloneable {
      
      protected Hashtable m_configs = new Hashtable();
    
      #region Construction

      public              IxraVoLayerConfig() {
        
      }

      #endregion

      #region ICloneable

      public object Clone()
      {

        IxraVoLayerConfig config =
            new IxraVoLayerConfig();

        // Hashtable.Clone is shallow: adding or removing keys in one config does not affect the
        // other, but both refer to the same value objects.
        config.m_configs = (Hashtable)m_configs.Clone();

        return config;

      }
      #endregion ICloneable

      #region Properties

      #region Operator[]

      /// <summary>
      /// A missing key reads as null, and assigning null stores a null value under that key.
      /// </summary>
      public object        this[string key_] {
      
        get {
        
          return m_configs[key_];

        }

        set {
        
          m_configs[key_] = value;
        
        }

      }

      #endregion

      #region Standard Configs

      /// <summary>
      /// The typed properties and the indexer share one table, so this value is also reachable
      /// through the indexer under the same key string.
      /// </summary>
      public object        CallAs {
      
        get {
        
          return m_configs["MSDotNet.IxraVo.CallAs"];

        }

        set {
        
          m_configs["MSDotNet.IxraVo.CallAs"] 
            = value;

        }

      }

      public object        UserContext {
      
        get {
        
          return m_configs["MSDotNet.IxraVo.UserContext"];

        }

        set {
        
          m_configs["MSDotNet.IxraVo.UserContext"] 
            = value;

        }

      }

      public IxraVoID   ID {

        get {

          // Throws InvalidCastException if the indexer stored a non-IxraVoID object under this
          // key.
          IxraVoID id 
            = (IxraVoID)m_configs["MSDotNet.IxraVo.ID"];
          
          // The (object) cast compares by reference and bypasses any == overload on IxraVoID.
          // While unset, every read builds a new default ID that is not stored back, so two reads
          // give different instances.
          return ((object)id == null) 
            ? new IxraVoID("IxraVo_conn_id") : id;

        }

        set {

          // Because null is rejected here, the default ID can return only if null is stored under
          // this key through the indexer.
          if((object)value == null)
            throw new InvalidOperationException("ID cannot be null");
          
          m_configs["MSDotNet.IxraVo.ID"] 
            = value;

        }

      }

      public IIxraVoLayer HeadOfChain {

        get {

          return (IIxraVoLayer)m_configs["MSDotNet.IxraVo.HeadOfChain"];

        }

        set {
        
          m_configs["MSDotNet.IxraVo.HeadOfChain"] = value;
        
        }

      }

      public IIxraVoIOPipe IOPipe {

        get {

          return (IIxraVoIOPipe)m_configs["MSDotNet.IxraVo.IOPipe"];

        }

        set {
        
          m_configs["MSDotNet.IxraVo.IOPipe"] = value;
        
        }

      }

      public IxraVoAddressList    AddressList { 

        get {
        
          IxraVoAddressList addressList 
            = (IxraVoAddressList)m_configs["MSDotNet.IxraVo.AddressList"];

          // Each read returns a new clone made by IxraVoAddressList.Clone, while the setter stores
          // the caller's object as given.
          if(addressList != null) {
          
            addressList = (IxraVoAddressList)addressList.Clone();
          
          }

          return addressList;

        }

        set {

          m_configs["MSDotNet.IxraVo.AddressList"] = value;
        
        }

      }

      public string        SourceName {
      
        get {
        
          // Unlike the other standard settings, this key has no "MSDotNet.IxraVo." prefix.
          return (string)m_configs["SourceName"];

        }

        set {
        
          m_configs["SourceName"] = value;
        
        }

      }
      #endregion

      /// <summary>
      /// Gives derived classes and the assembly the live table itself, so changes made through it
      /// show in this config at once.
      /// </summary>
      protected internal Hashtable    UnderlyingTable {
      
        get {
        
          return m_configs;
        
        }
      
      }



      #endregion Properties
    }
}
