using System;
using System.Globalization;
using PrireFen.Tools.Exceptions;


namespace PrireFen.Tools.Iso 
{
    /// <summary>This is a simple class for converting dates to and from string 
    /// representations.  It supports a relatively conservative subset of reading 
    /// date/time strings -- the form dates/times are normally sent to a time server.
    /// For example Parse("John Smith died in France on June 15 1955 1:15 AM")
    /// will not work.</summary>
    /// <remarks>
    /// The subset that this class supports is basically ISO 8601 support
    /// with a few difference.  The convention differences are:
    /// <UL>
    /// <LI>This class allows you to set the characters used for
    /// separators.  This allows the code to be modified for other
    /// potentially more efficient separators.</LI>
    /// <LI>The Hour-only syntax of Thh is not supported</LI>
    /// </UL></remarks>
    public class ISODateTimeFormatter {
        /// <summary>
        /// The separators are static and shared by every caller in the process, so changing one
        /// changes all later parsing and formatting.
        /// </summary>
        public static char DateSeperator {
            get {return s_dateSeperator;}
            set {s_dateSeperator = value;}
        }

        public static char TimeSeperator {
            get {return s_timeSeperator;}
            set {s_timeSeperator = value;}
        }
      
        public static char DateTimeSeperator {
            get {return s_dateTimeSeperator;}
            set {s_dateTimeSeperator = value;}
        }

        /// <summary>
        /// Swaps the configured separators for the ones DateTime.Parse expects, then parses with
        /// en-GB, so a slash date is read day first.
        /// </summary>
        public static DateTime FromString(string dtString_, bool asUTC_) {
            VerifySeperators();
            
            string newString = dtString_;

            // If .NET is not using the ISO 8601 seperator,   replace them before parsing.
            // Only the text before the first time separator is the date, so the sign of a
            // "-05:00" offset is kept.
            if (s_dateSeperator != MICROSOFT_DATE_SEPERATOR) {
                int timeStart = dtString_.IndexOf(s_timeSeperator);
                if (timeStart < 0) timeStart = dtString_.Length;
                newString = dtString_.Substring(0, timeStart).Replace(s_dateSeperator, MICROSOFT_DATE_SEPERATOR)
                    + dtString_.Substring(timeStart);
            }
            
            // Replacing ':' with ':' does nothing.
            if (s_timeSeperator != MICROSOFT_DATE_TIME_SEPERATOR){
                newString = newString.Replace(s_timeSeperator, MICROSOFT_TIME_SEPERATOR);
            }
                
            if (s_dateTimeSeperator != MICROSOFT_DATE_TIME_SEPERATOR) {
                newString = newString.Replace(s_dateTimeSeperator,
                    MICROSOFT_DATE_TIME_SEPERATOR);
            }

            // With NoCurrentDateDefault, a time-only string gets the date 0001-01-01 instead of
            // today.
            DateTime dt = 
                DateTime.Parse(newString, new CultureInfo("en-GB"),
                        DateTimeStyles.NoCurrentDateDefault);
                
            // Let's check to see if the timeSeperator is in the original
            // string.  If the timeSeperator is not there it means that
            // the time zone is not there.     We should therefore not do
            // conversion as the string is in UTC.
            bool dateOnly = (-1 == dtString_.IndexOf(s_timeSeperator));
                
            if (asUTC_ && !dateOnly) {
                return dt.ToUniversalTime();
            }
            else {
                return dt;
            }
        }        

        public static string ToString(DateTime dt_, bool convertToUTC_) {
            VerifySeperators();

            // "u" prints the sortable form "yyyy-MM-dd HH:mm:ssZ" with a literal Z and does not
            // convert, which is why the UTC value is taken first.
            DateTime tempDate = dt_.ToUniversalTime();
            string newString = "Z";
            string rawString = tempDate.ToString("u");
                
            if (!convertToUTC_) {                   
                // Need to add in the time zone.   First the raw string,  set in the UTC
                // zone
                newString = (dt_ - tempDate).Duration().ToString();
                    
                if (dt_ > tempDate) {
                    newString = newString.Insert(0, "+"); 
                }
                else {
                    newString = newString.Insert(0, "-");
                }

                // Next we remove trailing UTC char from the raw string
                rawString = dt_.ToString("u");
                // Drops the trailing 'Z' that "u" always adds, since an explicit offset follows.
                rawString = rawString.Remove(rawString.Length -1, 1);

                // Strip out seconds field of the time zone
                newString = newString.Remove(newString.Length -4, 3);
                rawString += newString;
            }
                
            // Replace the '-' with user configured string
            if (s_dateSeperator != DEFAULT_DATE_SEPERATOR) {
                // The "u" format uses '-' for dates; only the date, before the space, is changed,
                // so the sign of the offset stays.
                int dateEnd = rawString.IndexOf(' ');
                rawString = rawString.Substring(0, dateEnd).Replace(DEFAULT_DATE_SEPERATOR, s_dateSeperator)
                    + rawString.Substring(dateEnd);
            }
            
            // Replace the ':' used for separating the time units with user configured string
            if (s_timeSeperator != MICROSOFT_DATE_TIME_SEPERATOR){
                rawString = rawString.Replace(':', s_timeSeperator);
            }
                
            if (s_dateTimeSeperator != MICROSOFT_DATE_TIME_SEPERATOR) {
                // Turns the space that "u" puts between date and time into the configured
                // separator, 'T' by default.
                rawString = rawString.Replace(' ', s_dateTimeSeperator);
            }
                
            return rawString;
        }

        /// <summary>
        /// Any two equal separators would make parsing ambiguous, so every call checks all three
        /// pairs first.
        /// </summary>
        private static void VerifySeperators() {
            if (s_dateSeperator == s_timeSeperator) {
                throw new IllegalStateException("The date seperator and time seperator are the same");
            }
            if (s_timeSeperator == s_dateTimeSeperator) {
                throw new IllegalStateException("The datetime seperator and time seperator are the same");
            }
            if (s_dateTimeSeperator == s_dateSeperator) {
                throw new IllegalStateException("The date seperator and datetime seperator are the same");
            }
        }

        private static char s_dateSeperator = '-';

        private static char s_timeSeperator = ':';

        private static char s_dateTimeSeperator = 'T';

        /// <summary>Constant used to represent the date seperator used by 
        /// the ISO 8601 standard, namely '-'.</summary>
        public const char DEFAULT_DATE_SEPERATOR = '-';

        /// <summary>Constant used to represent the time seperator used by 
        /// the ISO 8601 standard, namely ':'.</summary>
        public const char DEFAULT_TIME_SEPERATOR = ':';

        /// <summary>Constant used to represent the datetime seperator used by 
        /// the ISO 8601 standard, namely 'T'.</summary>
        public const char DEFAULT_DATE_TIME_SEPERATOR = 'T';
        
        /// <summary>Constant used to represent the date seperator used by Microsoft,
        /// namely '/'.</summary>
        public const char MICROSOFT_DATE_SEPERATOR = '/';
        
        /// <summary>Constant used to represent the time seperator used by 
        /// Microsoft, namely ':'.</summary>
        public const char MICROSOFT_TIME_SEPERATOR = ':';
        
        /// <summary>Constant used to represent the datetime seperator used by 
        /// Microsoft, namely ' '.</summary>
        public const char MICROSOFT_DATE_TIME_SEPERATOR = ' ';

    }
}
