/*
 * Stores a value per single or multi-part string key by pairing the base class's key-to-id table
 * with a table from id to value. Adds and removes hold the key table's SyncRoot across both
 * tables, so an id and its value change together. Reads look up the id first and then the value.
 */
using System;
using System.Collections;

using PrireFen.Tools.Helper;
using PrireFen.Tools.Basic;
using PrireFen.Tools.Container;

namespace PrireFen.Tools.General {
	public class Key2ValueMap : KeyMap, IDisposable {
		protected Hashtable _KeyId2ValueMap = null;

		public Key2ValueMap(int EstSize) : base(EstSize) {
			_KeyId2ValueMap	= HashtableFactory.New(EstSize);
		}

		/// <summary>
		/// An existing key keeps its id and has its value replaced; a new key gets the next id from
		/// the base class.
		/// </summary>
		protected virtual int AddValue(ref KeyMap.Key K, object Value) {
			int result;
			lock(_KeyMap.SyncRoot) {
				// CheckKey takes the same lock again, which Monitor allows because it is reentrant
				// on one thread.
				result = base.CheckKey(ref K, true);
				_KeyId2ValueMap[result]= Value;
				return result;
			}
		}

		protected virtual int RemoveValue(ref KeyMap.Key K) {
			int result;
			lock(_KeyMap.SyncRoot) {
				result = base.RemoveKey(ref K);
				// -1 means the key was never registered, so there is no value to drop.
				if (result!=-1) {
					_KeyId2ValueMap.Remove(result);
				}
				return result;
			}
		}

		public virtual int AddValue(string inSingleKey, object Value) {
			KeyMap.Key k			= new KeyMap.Key(inSingleKey);
			return AddValue(ref k, Value);
		}

		public virtual int AddValue(string[] inKeyList, object Value) {
			KeyMap.Key k			= new KeyMap.Key(inKeyList);
			return AddValue(ref k, Value);
		}

		public virtual int RemoveValue(string inSingleKey) {
			KeyMap.Key k		= new Key(inSingleKey);
			return RemoveValue (ref k);
		}

		public virtual int RemoveValue(string[] inKeyList) {
			KeyMap.Key k		= new Key(inKeyList);
			return RemoveValue (ref k);
		}

		public virtual object GetValue(ref KeyMap.Key K) {
			// Looking up without adding keeps reads from registering unknown keys. Null comes back
			// both for an unknown key and for a stored null value.
			int keyId				= CheckKey(ref K, false);
			if (keyId == -1 ) {
				return null;
			} else {
				if (_KeyId2ValueMap.ContainsKey(keyId)) {
					return _KeyId2ValueMap[keyId];
				} else {
					return null;
				}
			}
		}

		public virtual object GetValue(string inSingleKey) {
			KeyMap.Key k			= new KeyMap.Key(inSingleKey);
			return GetValue(ref k);
		}

		public virtual object GetValue(string[] inKeyList) {
			KeyMap.Key	k		= new KeyMap.Key(inKeyList);
			return GetValue(ref k);
		}

		/// <summary>
		/// The base Clear leaves the id counter alone, so keys added after clearing still get ids
		/// never used before.
		/// </summary>
		public override void Clear() {
			if (_KeyId2ValueMap!=null) {
				_KeyId2ValueMap.Clear();
			}
			base.Clear();
		}
	
		/// <summary>
		/// base.Dispose calls Clear again through this override, which the null check on
		/// _KeyId2ValueMap allows.
		/// </summary>
		public override void Dispose() {
			Clear();
			_KeyId2ValueMap = null;
			base.Dispose();
		}
	}
}
