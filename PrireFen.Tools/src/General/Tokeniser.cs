/*
 * Splits a string once, at construction, on any of the given delimiter characters and enumerates
 * the pieces in order. Empty pieces are kept: "a,,b" split on commas gives "a", "" and "b".
 */
using System;
using System.Collections;

namespace PrireFen.Tools.General {
	public class Tokeniser : IEnumerable {

		public Tokeniser(string source, char[] delimiters) {
			elements = source.Split(delimiters);
		}

		public IEnumerator GetEnumerator() {
			return new TokeniserEnumerator(this);
		}

		private class TokeniserEnumerator : IEnumerator {
			private int nIndex = -1;
			private Tokeniser parent;
			public TokeniserEnumerator(Tokeniser parent)
				{
					this.parent = parent;
				}

			public bool MoveNext() {
				bool result;
				// Advancing only while below the last index leaves nIndex on the last element once
				// MoveNext returns false.
				if (nIndex < parent.elements.Length-1) {
					nIndex++;
					result = true;
				} else {
					result = false;
				}

				return result;
			}

			public void Reset() {
				nIndex = -1;
			}

			public object Current {
				get {
					return parent.elements[nIndex];
				}
			}
		}	// End of nested class TokeniserEnumerator

		private string[] elements;  
	} // End of class Tokeniser
}
