using System;
using System.Collections;

namespace PrireFen.IxraVo {
	/// <summary>
	/// INTERNAL USE ONLY !
	/// Container list for name Address
	/// </summary>
	public class IxraVoAddressList : ICloneable {
		#region Private Members

		/// <summary>
		/// These are the slot indexes of the primary and backup address.
		/// </summary>
		internal const int PrimaryAddressIndex = 0;
		internal const int SecondaryAddressIndex = 1;

		/// <summary>
		/// Auto-created array list for Addresses.
		/// </summary>
		protected ArrayList m_addresses;

		#endregion

		#region Construction and Initialisation

		public IxraVoAddressList() {
			// The initial capacity of 2 fits the primary and backup slots.
			m_addresses = new ArrayList(2);
		}

		#endregion

		#region implementation of the ICloneable interface

		/// <summary>
		/// Object clone method
		/// </summary>
		/// <returns>Cloned object</returns>
		public object Clone() {
			return new IxraVoAddressList(this);
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="src_">Source address</param>
		public IxraVoAddressList(IxraVoAddressList src_) {
			Copy(src_);
		}

		/// <summary>
		/// Copy method, internal use only
		/// </summary>
		/// <param name="src_">Source address list</param>
		protected void Copy(IxraVoAddressList src_) {
			// Create array list
			m_addresses = new ArrayList(src_.m_addresses.Count == 0 ? 2 : src_.m_addresses.Count);

			// Create address entries
			for (int i = 0; i < src_.m_addresses.Count; i++) {
				// Null slots are copied as null so that indexes match the source. Filled slots are
				// cloned, so the copy does not share Entry objects with the source.
				m_addresses.Add(src_.m_addresses[i] == null ? null : ((PrireFen.IxraVo.IxraVoAddressList.Entry)src_.m_addresses[i]).Clone());
			}
		}

		#endregion

		#region Public API for client

		/// <summary>
		/// assign operator
		/// </summary>
		/// <param name="src_">Source address list</param>
		public void Assign(IxraVoAddressList src_) {
			Copy(src_);
		}

		/// <summary>
		/// Get an EndPointEntryIterator, which is used to fetch all endpoints of all addresses
		/// </summary>
		/// <returns>IIxraVoEndPoint entry iterator</returns>
		public EndPointEntryIterator GetEndPointEntryIterator() {
			return new EndPointEntryIterator(this);
		}
		#endregion

		#region Accessors

		/// <summary>
		/// Retrieve the address list
		/// </summary>
		public ArrayList AddressList {
			get {
				// This returns the live list rather than a copy. Changes made through it affect
				// this object and any iterator over it.
				return m_addresses;
			}
		}

		/// <summary>
		/// Insert IIxraVoAddress by index
		/// </summary>
		/// <param name="index_">IpAddress index</param>
		/// <param name="address_">IIxraVoAddress be inserted</param>
		public void SetAddress(int index_, IIxraVoAddress address_) {
			// A null address stores a null slot. GetAddress returns null for it and the endpoint
			// iterator skips it.
			IxraVoAddressList.Entry addr_list_entry = address_ == null ? null : new IxraVoAddressList.Entry(address_, index_);
			// Setting past the end pads with nulls so the entry lands at its index. For example,
			// with Count 0 and index 2 the list becomes [null, null, entry].
			if (m_addresses.Count <= index_) {
				for (int i = m_addresses.Count; i < index_; i++) {
					m_addresses.Add(null);
				}
				m_addresses.Add(addr_list_entry);
			}
			else {
				m_addresses[index_] = addr_list_entry;
			}
		}

		/// <summary>
		/// Get IIxraVoAddress
		/// </summary>
		/// <param name="index_">IpAddress index</param>
		/// <returns>IIxraVoAddress</returns>
		public IIxraVoAddress GetAddress(int index_) {
			// An index at or beyond Count gives null instead of throwing.
			return m_addresses.Count > index_ && m_addresses[index_] != null ?  ((PrireFen.IxraVo.IxraVoAddressList.Entry)m_addresses[index_]).Address: null;
		}

		#endregion

		public void Clear(){
			m_addresses.Clear();
		}

		#region Private helper classes

		// Smallest unit - single address entry : private helper class
		protected class Entry : ICloneable {
			protected IIxraVoAddress m_address;
			protected int m_index;

			/// <summary>
			/// Construction
			/// </summary>
			/// <param name="address_">Address</param>
			/// <param name="index_">Address index</param>
			public Entry(IIxraVoAddress address_, int index_) {
				m_address = address_;
				m_index = index_;
			}

			/// <summary>
			/// Copy constructor
			/// </summary>
			/// <param name="src_">Source entry</param>
			public Entry(IxraVoAddressList.Entry src_) {
				m_address = (IIxraVoAddress)src_.m_address.Clone();
			}

			/// <summary>
			/// Object clone method
			/// </summary>
			/// <returns>Cloned object</returns>
			public object Clone() {
				return new IxraVoAddressList.Entry(this);
			}

			/// <summary>
			/// The address of this entry
			/// </summary>
			public IIxraVoAddress Address {
				get {
					return m_address;
				}
			}

			public override int GetHashCode() {
				return m_address.GetHashCode() + m_index;
			}

			/// <summary>
			/// Get address list entry iterator
			/// </summary>
			/// <returns>the address list entry iterator</returns>
			public EntryIterator GetAddressListEntryIterator() {
				return new EntryIterator(this);
			}
		}

		// single address list iterator: private helper class
		protected class EntryIterator {
			protected IxraVoAddressList.Entry m_addrListEntry;
			protected int m_entryIndex;

			/// <summary>
			/// Construction
			/// </summary>
			/// <param name="addrListEntry_">Address list</param>
			public EntryIterator(IxraVoAddressList.Entry addrListEntry_) {
				m_addrListEntry = addrListEntry_;
			}

			/// <summary>
			/// reset the index by 0
			/// </summary>
			public void ResetHostEntryIndex() {
				m_entryIndex = 0;
			}

			/// <summary>
			/// Get next endpoint
			/// </summary>
			/// <returns>IIxraVoEndPoint or null</returns>
			public IIxraVoEndPoint GetNextEndPoint() {
				// The post-increment means the first call asks for endpoint 0, and the index keeps
				// growing even after GetEndPoint has returned null.
				return m_addrListEntry.Address.GetEndPoint(m_entryIndex++);
			}
		}
		// Collection of addresses: iterator
		public class EndPointEntryIterator {
			protected IxraVoAddressList m_addrList;
			protected int m_currentIndex;
			private Hashtable m_entryIterators = new Hashtable();//address list entry iterator dictionary

			/// <summary>
			/// Construction
			/// INTERNAL USE ONLY !!!
			/// </summary>
			/// <param name="addrList_">IxraVoAddressList</param>
			protected internal EndPointEntryIterator(IxraVoAddressList addrList_) {
				// The list is held by reference, so SetAddress or Clear calls made during
				// iteration are seen by this iterator.
				m_addrList = addrList_;
			}

			/// <summary>
			/// Current address index
			/// </summary>
			public int CurrentAddressIndex {
				get {
					return m_currentIndex;
				}
			}

			/// <summary>
			/// Reset indexes by the order of namme or Ip (zero)
			/// </summary>
			public void Reset() {
				m_currentIndex = 0;
				foreach (EntryIterator host_entry in this.m_entryIterators.Values)
					host_entry.ResetHostEntryIndex();
			}

			/// <summary>
			/// Get then address list entry iterator of the current address
			/// </summary>
			/// <returns>the address list entry iterator of the current address</returns>
			private EntryIterator GetEntryIteratorOfCurrentAddress() {
				EntryIterator host_entry_iterator;
				// Null slots are skipped, and m_currentIndex moves to the first filled slot at or
				// after it. If no filled slot remains, the method returns null.
				for (int i = m_currentIndex; i < m_addrList.AddressList.Count; i++) {
					Entry entry = m_addrList.AddressList[i] as Entry;
					if (entry != null) {
						m_currentIndex = i;
						// Iterators are cached per Entry object, so each address resumes from its
						// last endpoint on later calls, and Reset rewinds these cached iterators
						// instead of dropping them.
						host_entry_iterator = this.m_entryIterators[entry] as EntryIterator;
						if (host_entry_iterator == null) {
							host_entry_iterator = entry.GetAddressListEntryIterator();
							this.m_entryIterators[entry] = host_entry_iterator;
						}
						return host_entry_iterator;
					}
				}
				host_entry_iterator = null;
				return host_entry_iterator;
			}

			/// <summary>
			/// Get the next IIxraVoEndPoint
			/// </summary>
			/// <returns>IIxraVoEndPoint or null</returns>
			public IIxraVoEndPoint GetNextEndPoint() {
				EntryIterator host_entry_iterator = null;
				IIxraVoEndPoint endpoint = null;

				// Get endpoint for the current address index
				if ((host_entry_iterator = this.GetEntryIteratorOfCurrentAddress()) != null) {
					endpoint = host_entry_iterator.GetNextEndPoint();
				}

				// If NULL try the next addresses
				if (endpoint == null && this.m_currentIndex < this.m_addrList.AddressList.Count - 1) {
					//then seek next endpoint from the next addresses
					this.m_currentIndex++;
					// get the next address iterator
					if ((host_entry_iterator = this.GetEntryIteratorOfCurrentAddress()) != null) {
						//get the NEXT endpoint from the next addresses.
						endpoint = host_entry_iterator.GetNextEndPoint();
					}
				}
				// Null means neither the current address nor the one after it yielded an endpoint
				// on this call.
				return endpoint;
			}
		}
		#endregion
	}
}
