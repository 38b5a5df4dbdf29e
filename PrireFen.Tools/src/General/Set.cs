/*
 * A set of objects backed by a Hashtable, which stores each member as both key and value, so
 * membership is a hash lookup and duplicates are refused. Synchronized builds a second Set over a
 * synchronized wrapper of the same table. For such a set, Add, Equals, GetHashCode, ToString and
 * CopyTo hold the table's SyncRoot around their helpers, while Remove, Clear and Contains go
 * straight to the table. Enumeration walks the table's keys.
 */
using System;
using System.Collections;
using System.Text;

namespace PrireFen.Tools.General {
	public class Set : ICollection {
		protected Hashtable m_table;

		/* Ctor */
		public Set() {
			m_table = new Hashtable();
		}

		/// <summary>
		/// The new set shares tbl_'s contents, so changes through either set are seen by both.
		/// </summary>
		protected Set(Hashtable tbl_) {
			m_table = Hashtable.Synchronized(tbl_);
		}

		/* ICollection implementation */
		public bool Add(object obj_) {
			bool result = false;
			// Holding the lock makes the membership check and the insert one step, so two threads
			// cannot both find the member missing.
			if (IsSynchronized) {
				lock(this.SyncRoot) {
					result = ThrUnsafeAdd(obj_);
				}
			} else {
				result = ThrUnsafeAdd(obj_);
			}
			return result;
		}

		protected bool ThrUnsafeAdd(object obj_) {
			bool result = false;
			// Returns true only for a new member; the check keeps Hashtable.Add from throwing on a
			// duplicate key.
			if (!m_table.ContainsKey(obj_)) {
				result = true;
				m_table.Add(obj_, obj_);
			}
			return result;
		}

		public void Remove(object obj_) {
			m_table.Remove(obj_);
		}

		public void Clear() {
			m_table.Clear();
		}

		public bool Contains(object obj_) {
			return m_table.ContainsKey(obj_);
		}

		public override string ToString() {
			string result;
			if (IsSynchronized) {
				lock(this.SyncRoot) {
					result = ThrUnsafeToString();
				}
			} else {
				result = ThrUnsafeToString();
			}
			return result;
		}

		public override bool Equals(object obj_) {
			bool result = false;
			if (IsSynchronized) {
				lock(this.SyncRoot) {
					result = ThrUnsafeEquals(obj_);
				}
			} else {
				result = ThrUnsafeEquals(obj_);
			}
			return result;
		}

		public override int GetHashCode() {
			int result = 0;
			if (IsSynchronized) {
				lock(this.SyncRoot) {
					result = ThrUnsafeGetHashCode();
				}
			} else {
				result = ThrUnsafeGetHashCode();
			}
			return result;
		}

		/// <summary>
		/// XOR of member hash codes does not depend on order, so sets that are equal under Equals
		/// hash alike. Members hashing to 5 and 3 give 6 in either order.
		/// </summary>
		protected int ThrUnsafeGetHashCode() {
			int hashCode = 0;
			foreach(object member in this) {
				hashCode ^= member.GetHashCode();
			}
			return hashCode;
		}

		/// <summary>
		/// Equal counts plus every member of the other set being here means the same members, since
		/// neither set holds duplicates.
		/// </summary>
		protected bool ThrUnsafeEquals(object obj_) {
			bool result = false;
			Set other = obj_ as Set;
			if (other != null && other.Count == Count) {
				bool equals = true;
				foreach(object member in other) {
					equals = equals && Contains(member);
					if (!equals) {
						break;
					}
				}
				result = equals;
			}
			return result;
		}

		/// <summary>
		/// Each member is followed by a colon, so members a and b give "a:b:" in table order; an
		/// empty set gives an empty string.
		/// </summary>
		protected string ThrUnsafeToString() {
			StringBuilder sb = new StringBuilder();
			foreach(object member in this) {
				sb.Append(member.ToString());
				sb.Append(":");
			}
			return sb.ToString();
		}

		public IEnumerator GetEnumerator() {
			return new SetEnumerator(m_table);
		}

		public int Count {
			get { return m_table.Count; }
		}

		public bool IsSynchronized {
			get { return m_table.IsSynchronized; }
		}
		
		public object SyncRoot {
			get { return m_table.SyncRoot; }
		}

		public void CopyTo(Array array_, int index_) {
			if (IsSynchronized) {
				lock(this.SyncRoot) {
					ThrUnsafeCopyTo(array_, index_);
				}
			} else {
				ThrUnsafeCopyTo(array_, index_);
			}
		}

		/// <summary>
		/// index_ must lie inside the array even for an empty set, and the space left must hold
		/// Count members. With Count 3 and length 5, index 2 fits and index 3 throws.
		/// </summary>
		protected void ThrUnsafeCopyTo(Array array_, int index_) {
			if (array_ == null) {
				throw new ArgumentNullException("array_");
			}
			if (index_ < 0) {
				throw new ArgumentOutOfRangeException("index_", index_, "index_ must be greater than zero");
			}
			if (array_.Rank > 1) {
				throw new ArgumentException("Multi-dimensional array", "array_");
			}
			if (index_ >= array_.Length) {
				throw new ArgumentException("Invalid index_ value: " + index_, "index_");
			}
			if (Count > (array_.Length - index_)) {
				throw new ArgumentException("No space in array", "array_");
			}

			int i = index_;
			foreach(object o in m_table.Values) {
				array_.SetValue(o, i++);
			}
		}

		public static Set Synchronized(Set set_) {
			return new Set(set_.m_table);
		}
		/* End of ICollection implementation */

		private class SetEnumerator : IEnumerator {
			Hashtable m_set;
			IEnumerator m_ht_enumerator;
			object m_current = null;

			public SetEnumerator(Hashtable set_) {
				m_set = set_;
				// The key enumerator is taken once here, so Reset restarts that same walk.
				m_ht_enumerator = m_set.Keys.GetEnumerator();
			}

			public void Reset() {
				m_current = null;
				m_ht_enumerator.Reset();
			}

			public bool MoveNext() {
				bool result = m_ht_enumerator.MoveNext();
				if (result) {
					m_current = m_ht_enumerator.Current;
				} else {
					m_current = null;
				}
				return result;
			}

			public object Current {
				get {
					// Null marks the position before the first key or after the last; Hashtable
					// keys cannot be null, so a real member is never taken for it.
					if (m_current == null)	{
						throw new InvalidOperationException("Current is out of position");
					}
					return m_current;
				}
			}
		}
	}
}
