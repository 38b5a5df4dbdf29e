/*
 * Small Hashtable helpers: a lookup with a fallback value, and a map from an expected item count
 * to a starting capacity.
 */
using System.Collections;

namespace PrireFen.Tools.Basic
{
	/// <summary>
	/// Summary description for HashtableHelper.
	/// </summary>
	public class HashtableHelper
	{
		public static object GetValue(Hashtable ht, object FieldName, object DefValue)
		{
			if ( ! ht.ContainsKey(FieldName) )
				return DefValue;
			object Value = ht[FieldName];
			// A missing key and a key stored with a null value both give DefValue.
			return ( Value == null ) ? DefValue : Value;
		}

		/// <summary>
		/// Every returned size is prime; 150 items, for example, gives 353, and 50 or fewer gives
		/// 101.
		/// </summary>
		public static int EstimatedBucketCount(int EstDataCount)
		{
			if ( EstDataCount > 5000 ) return 8009;
			if ( EstDataCount > 3000 ) return 7001;
			if ( EstDataCount > 2000 ) return 5003;
			if ( EstDataCount > 1000 ) return 3001;
			if ( EstDataCount >  500 ) return 2003;
			if ( EstDataCount >  200 ) return  701;
			if ( EstDataCount >  100 ) return  353;
			if ( EstDataCount >   50 ) return  199;
			return 101;
		}
	}
}
