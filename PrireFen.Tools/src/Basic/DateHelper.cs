/*
 * Converts a day, month and year to and from a serial day number counted from 1 Jan 1900 as 1.
 * Serial 0 means no date and 60 means 29/02/1900, so real dates skip 60 and both methods
 * special-case these two values.
 */
using System;

namespace PrireFen.Tools.Basic
{
	/// <summary>
	/// Summary description for DateHelper.
	/// </summary>
	public class DateHelper
	{
		private DateHelper()
		{
		}
		public static int GetIntDate(DateTime CalcDate)
		{
			return DMYToExcelSerialDate(CalcDate.Day,CalcDate.Month,CalcDate.Year);
		}
		public static int Int(double Value)
		{
			return (int)Value;
		}
		public static int Int(int Value)
		{
			return Value;
		}

		public static int DMYToExcelSerialDate(int nDay, int nMonth, int nYear)
		{
			// Cater for Null/0 dates!!
			if ( nDay == 0 && nMonth == 0 && nYear == 0 )
			{
				return 0;
			}
			// Cater for 29/02/1900
			if ( nDay == 29 && nMonth == 2 && nYear == 1900 )
			{
				return 60;
			}
			// Do the rest normally
			long nDate = Int(1461 * (nYear + 4800 + Int((nMonth - 14) / 12 )) / 4) + Int(367 * (nMonth - 2 - 12 * ((nMonth - 14) / 12)) / 12) - Int(3 * Int((nYear + 4900 + Int((nMonth - 14) / 12)) / 100) / 4) + nDay - 2415019 - 32075;
			// Dates up to 28/02/1900 move down one to keep 60 free: 01/01/1900 gives 2, then 1,
			// and 01/03/1900 stays 61.
			if ( nDate <= 60 )
			{
				nDate--;
			}
			return (int)nDate;
		}

		public static void ExcelSerialDateToDMY(int nSerialDate, ref int nDay, ref int nMonth, ref int nYear)
		{
			if ( nSerialDate == 0 )
			{
				nDay = 0;
				nMonth = 0;
				nYear = 0;
			}
			else if ( nSerialDate == 60 )
			{
				nDay = 29;
				nMonth = 2;
				nYear = 1900;
			}
			else
			{
				// Undoes that shift: serial 59 becomes 60 and decodes as 28/02/1900.
				if ( nSerialDate < 60 )
				{
					nSerialDate++;
				}
				// Inverse Julian day arithmetic on the serial plus 2415019, relying on truncating
				// int division.
				int A = nSerialDate + 68569 + 2415019;
				int B = Int((4 * A)/146097);
				A = A - Int((146097 * B + 3) / 4 );
				int C = Int(4000 * (A + 1) / 1461001 );
				A = A - Int(1461 * C / 4) + 31;
				int D = Int((80 * A) / 2447);
				nDay = A - Int((2447 * D) / 80);
				A = Int(D / 11);
				nMonth = D + 2 - 12 * A;
				nYear = 100 * (B - 49) + C + A;
			}
		}
	}
}
