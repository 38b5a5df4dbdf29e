using System;
using System.Collections;

using PrireFen.Tools.Basic;

namespace PrireFen.Tools.Container {
	/// <summary>
	/// Gives each single or multi-part string key a unique int id. A single key and a list holding
	/// only that key are the same key. Ids are never handed out twice, not even after RemoveKey.
	/// </summary>
	public class KeyMap : IDisposable {
		/// <summary>
		/// A single key, or the parts of a multi-part key joined by a separator that config keys
		/// do not hold.
		/// </summary>
		public struct Key {
			private const string SEPARATOR = "\u001F";
			internal string Name;

			public Key(string inSingleKey) {
				Name = inSingleKey;
			}

			public Key(string[] inKeyList) {
				Name = string.Join(SEPARATOR, inKeyList);
			}
		}

		/// <summary>key name to its int id</summary>
		protected Hashtable _KeyMap = null;
		private int _NextKeyId = 0;

		public KeyMap(int EstSize) {
			_KeyMap = HashtableFactory.New(EstSize);
		}

		/// <summary>
		/// The key table's SyncRoot, the one Key2ValueMap locks, so a caller holding it makes
		/// several reads and writes one step.
		/// </summary>
		public object SyncRoot {
			get { return _KeyMap.SyncRoot; }
		}

		/// <summary>
		/// Returns the id of K. An absent key gets a new id when AddIfMissing is true, else -1.
		/// </summary>
		protected int CheckKey(ref Key K, bool AddIfMissing) {
			lock(_KeyMap.SyncRoot) {
				object id = _KeyMap[K.Name];
				if (id != null) {
					return (int)id;
				}
				if (!AddIfMissing) {
					return -1;
				}
				int result = _NextKeyId++;
				_KeyMap[K.Name] = result;
				return result;
			}
		}

		/// <summary>
		/// Removes K and returns the id it had, or -1 when it was not registered.
		/// </summary>
		protected int RemoveKey(ref Key K) {
			lock(_KeyMap.SyncRoot) {
				object id = _KeyMap[K.Name];
				if (id == null) {
					return -1;
				}
				_KeyMap.Remove(K.Name);
				return (int)id;
			}
		}

		public virtual void Clear() {
			if (_KeyMap!=null) {
				_KeyMap.Clear();
			}
		}

		public virtual void Dispose() {
			Clear();
			_KeyMap = null;
		}
	}
}
