/*
 * Text helpers for hex output, comma-separated int lists, tolerant type conversion and number
 * formatting. The Convert methods report failure with false and a fallback result instead of
 * throwing, and SplitCommaSeperatedLongs relies on ConvertToInt to skip bad entries. AddCommas,
 * StripTZ and PadTZ work on the text of a number without parsing it.
 */
using System;
using System.Collections;
using System.Text;
using PrireFen.Tools.General;
using PrireFen.Tools.Log.Interfaces;

namespace PrireFen.Tools.Basic
{
	/// <summary>
	/// Summary description for StringHelper.
	/// </summary>
	public class StringHelper
	{
		/// <summary>
		/// Builds digits from least significant up; 255 gives F, then 15 gives F, returning FF. 0
		/// returns "0", and a negative input never enters the loop and returns an empty string.
		/// </summary>
		public static string GetHex(int numb)
		{
			string hex ="";
			int res = 0;
			int tmp; 
			for ( tmp = numb; tmp > -1; tmp/=16)
			{
				res = tmp % 16;
				switch (res)
				{
					case 10 :
						hex = "A" + hex;
						break;
					case 11 :
						hex = "B" + hex;
						break;
					case 12 :
						hex = "C" + hex;
						break;
					case 13 :
						hex = "D" + hex;
						break;
					case 14 :
						hex = "E" + hex;
						break;
					case 15 :
						hex = "F" + hex;
						break;
					default:
						hex = res.ToString() + hex;
						break;
				}
				if ( tmp < 16)
				{
					return hex;
				}
			}
			return hex;
		}

		/// <summary>
		/// Joins the contents of the array into a comma separated string
		/// </summary>
		/// <param name="Longs"></param>
		/// <returns>String</returns>
		public static string JoinCommaSeperatedLongs(int[] Longs)
		{
			StringBuilder sb = new StringBuilder();
			// A null array gives an empty string; {1,2,3} gives "1,2,3".
			if ( Longs != null )
			{
				// Put in the following format: "123456,567890,765432,678654"
				bool appendComma = false;
				foreach( int numb in Longs)
				{
					if ( appendComma )
					{
						sb.Append(",");
					}
					sb.Append(numb.ToString());
					appendComma = true;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Splits the CSV value into the array avoiding duplication and invalid values
		/// </summary>
		/// <param name="CommaSeperatedLongs"></param>
		/// <returns></returns>
		public static int[] SplitCommaSeperatedLongs(string CommaSeperatedLongs)
		{
			// Throws if the string itself is null.
			string[] aStr = CommaSeperatedLongs.Split(new char[]{','});
			if ( aStr == null )
			{
				return new int[0];
			}
			else if (aStr.Length == 0)
			{
				return new int[0];
			}
			else
			{
				ArrayList arrl = new ArrayList();
				string tempStr;
				int tempInt;
				// Smart enough to not double up on bookID's or add empty or invalid values
				foreach(string strValue in aStr)
				{
					tempStr = strValue.Trim();
					// Keeps the first occurrence in input order, so " 5, x,5,,7" yields {5,7};
					// ArrayList.Contains compares the boxed ints by value.
					if ( tempStr != string.Empty && ConvertToInt(tempStr, out tempInt) && ! arrl.Contains(tempInt) )
					{
						arrl.Add(tempInt);
					}	
				}

				if ( arrl.Count == 0 )
				{
					return new int[0];
				}

				// Build the array
				int[] RetArr = new int[arrl.Count];
				int i = 0;
				foreach(int Value in arrl)
				{
					RetArr[i] = Value;
					i++;
				}
				return RetArr;
			}
		}
		
		public static bool ConvertToDateTime(object Value, out DateTime Result)
		{
			try
			{
				if ( Value is DateTime )
				{
					Result = (DateTime)Value;
					return true;
				}
				// A null Value throws here and is caught, as in the other Convert methods; parsing
				// follows the current culture. On failure Result is today's date.
				Result = DateTime.Parse(Value.ToString());
				return true;
			}
			catch
			{
				Result = DateTime.Now.Date;
				return false;
			}
		}


		public static bool ConvertToDouble(object Value, out double Result)
		{
			try
			{
				if ( Value is double )
				{
					Result = (double)Value;
					return true;
				}
				Result = double.Parse(Value.ToString());
				return true;
			}
			catch
			{
				Result = 0;
				return false;
			}
		}

		public static bool ConvertToInt(object Value, out int Result)
		{
			try
			{
				if ( Value is int )
				{
					Result = (int)Value;
					return true;
				}
				// Text such as "12.0" fails int.Parse, so Result is 0 and false is returned.
				Result = int.Parse(Value.ToString());
				return true;
			}
			catch
			{
				Result = 0;
				return false;
			}
		}

		public static bool ConvertToBool(object Value, out bool Result)
		{
			try
			{
				if ( Value is bool )
				{
					Result = (bool)Value;
					return true;
				}
				Result = bool.Parse(Value.ToString());
				return true;
			}
			catch
			{
				Result = false;
				return false;
			}
		}

		/// <summary>
		/// Takes a severity by its exact name, e.g. "Warning"; an unknown name leaves Result as it
		/// was and returns false.
		/// </summary>
		public static bool ConvertToLogEntrySeverity(string Value, ref LogEntrySeverity Result)
		{
			try
			{
				Result = (LogEntrySeverity)EnumConverter.Convert(typeof(LogEntrySeverity), Value);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Groups the digits before the point in threes: "1234567.89" gives remainder 1, so "1"
		/// then ",234", ",567" and ".89"; "-1234" gives "-1,234". Values with fewer than four
		/// characters before the point come back unchanged.
		/// </summary>
		public static string AddCommas(string Value)
		{
			int Len = Value.Length;
			if ( Len == 0 ) return Value;
			int PointIndex = Value.IndexOf('.');
			if (PointIndex < 0)
				PointIndex = Len;

			if ( PointIndex < 4 ) return Value;

			int Remaining;
			Math.DivRem(PointIndex,3,out Remaining);
			string Result=string.Empty;
			Result += Value.Substring(0,Remaining);
			for ( int i = Remaining; i < PointIndex; i+=3)
			{
				// A leading group that is only the minus sign takes no comma after it.
				if ( i > 0 && Result != "-" ) Result += ",";
				Result += Value.Substring(i,3);
			}
			Result += Value.Substring(PointIndex);
			return Result;
		}

		public static string StripTZ(string Value)
		{
			if ( Value.Length == 0 ) return Value;
			// Leaves text unchanged when there is no point or it is the first character, so ".50"
			// is untouched.
			if( Value.IndexOf('.') < 1 ) return Value;
			// Trailing spaces, zeros and then points go: "12.500 " becomes "12.5" and "3.000"
			// becomes "3".
			return Value.TrimEnd(' ').TrimEnd('0').TrimEnd('.');
		}

		/// <summary>
		/// Pads with zeros up to DP decimal places but never removes any: "12.5" with DP 3 gives
		/// "12.500", and "12" with DP 2 first becomes "12.0" and then "12.00".
		/// </summary>
		public static string PadTZ(string Value, int DP)
		{
			if ( DP < 0 ) return Value;
			int Len = Value.Length;
			if ( Len == 0 ) return Value;
			int PointIndex = Value.IndexOf('.');
			if (PointIndex == -1)
			{
				if ( DP == 0 ) return Value;
				Value += ".0";
				PointIndex = Len;
				Len += 2;
			}
			// Len - (PointIndex + 1) is the count of digits already after the point.
			int Fill = DP - ( Len - ( PointIndex + 1 ));
			if ( Fill <= 0 ) return Value;
			switch (Fill)
			{
				case 1 :
					Value += "0";
					break;
				case 2 :
					Value += "00";
					break;
				case 3 :
					Value += "000";
					break;
				case 4 :
					Value += "0000";
					break;
				case 5 :
					Value += "00000";
					break;
				case 6 :
					Value += "000000";
					break;
				case 7 :
					Value += "0000000";
					break;
				default:
					for( int i = 0; i < Fill; i++ )
						Value += "0";
					break;
			}
			return Value;
		}

	}
}
