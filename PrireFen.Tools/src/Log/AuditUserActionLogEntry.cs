/*
 * Builds audit log entries that record a function label and an action text, and provides static
 * helpers that turn field/value pairs into bracketed action text. The constructor pads the label,
 * stores the action and gives every instance the same static array of extra log files through
 * _AdditionalLogFiles. The AuditActionFVPairs overloads format "[field=value] " pairs and do not
 * touch any entry, so their result can be passed as the action argument or used on its own.
 * WriteToLogFile formats the timestamped line once, caches it in _LogTextValue and reuses it on
 * every later call. Severity is fixed at Critical, and Dispose drops the extra-file reference
 * before the base class disposes.
 */
using System.Text;

using PrireFen.Tools.Log.Interfaces;


namespace PrireFen.Tools.Log
{
	/// <summary>
	/// Log entry for AuditUserAction
	/// </summary>
	public class AuditUserActionLogEntry : BaseLogEntry 
	{
		/// <summary>
		/// function name
		/// </summary>
		private string mFunction = string.Empty;
					 
		/// <summary>
		/// action
		/// </summary>
		private string mAction = string.Empty; 

		/// <summary>
		/// additional log files every audit entry is written to
		/// </summary>
		private static string[] mTransactionLogFiles = new string[]{ConstFiles.TransactionLog};

		/// <summary>
		/// Constructor inherited from BaseLogEntry
		/// </summary>
		public AuditUserActionLogEntry (string inFunction, string inAction) : base (ConstFiles.SystemLog) 
		{
			// PadRight gives every label a width of at least 40 characters, which lines up the
			// action text in the written log. A 5-character label such as "Login" gains 35
			// trailing spaces. A 45-character label is kept whole and is not cut. The padded
			// value, not the raw argument, is what ShortDescription, Name, LongDescription and
			// WriteToLogFile all return or print. A null inFunction throws NullReferenceException
			// here, so no entry is produced.
			mFunction = inFunction.PadRight(40, ' ');
			// The action is stored exactly as given, without padding, trimming or a null check. It
			// may be the output of an AuditActionFVPairs overload or any other string. A null
			// action is tolerated later: string concatenation in LongDescription and
			// StringBuilder.Append in WriteToLogFile both treat it as empty.
			mAction = inAction;
			// Each instance gets a reference to the one static array, not a copy of it, so all
			// audit entries share a single list of extra targets. Replacing an element of that
			// array would change the list for every entry, existing ones included. Only Dispose
			// later clears this instance's reference, and it leaves the array itself alone.
			_AdditionalLogFiles = mTransactionLogFiles;
		}


		/// <summary>
		/// Converts one field or value into text for the pair formatters. A null reference becomes
		/// the literal "(null)", so an absent value stays visible as "[Id=(null)] " instead of an
		/// empty slot like "[Id=] ". Any other object goes through its own ToString: a boxed int 7
		/// gives "7" and a bool gives "True". A string whose content is literally "(null)" prints
		/// the same as a real null, so the two cannot be told apart in the log.
		/// </summary>
		private static string ValueToString(object ob)
		{
			// The reference is tested before ToString is called. This keeps a null field or value
			// from throwing NullReferenceException inside every one of the overloads below, all of
			// which route each argument through here.
			return (ob == null) ? "(null)" : ob.ToString();
		}

		#region AuditActionFVPairs

		/// <summary>
		/// Formats a single field/value pair as "[field=value] ". The result always ends in a
		/// space, so results from separate calls can be joined with plain concatenation. Example:
		/// ("Id", 7) yields "[Id=7] ", which is 7 characters. (null, null) yields "[(null)=(null)]
		/// ". Every overload in this region uses this layout and adds the same four punctuation
		/// characters per pair ("[", "=", "] "), keeping the arguments in their given order.
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1)
		{
			// Each call makes its own builder, so no state is shared between calls and concurrent
			// callers cannot mix their output.
			StringBuilder action = new StringBuilder();
			// Field and value text are appended as is, without escaping. A value containing ']' or
			// '=' therefore appears verbatim inside the brackets, and anything splitting the line
			// back into pairs must allow for that.
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			// The trailing space after the last bracket stays in the result. LongDescription and
			// WriteToLogFile both carry it through unchanged.
			return action.ToString();
		}

		/// <summary>
		/// Two pairs, in argument order, each converted through ValueToString. Example: ("Mode",
		/// "Edit", "Count", 3) gives "[Mode=Edit] [Count=3] ". The punctuation adds 8 characters to
		/// the text of the four arguments.
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1,
												object Field2, object Value2)
		{
			StringBuilder action = new StringBuilder();
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			// The second bracket follows straight after the first pair's trailing space, so
			// adjacent pairs are always separated by exactly one space.
			action.Append("[");
			action.Append(ValueToString(Field2));
			action.Append("=");
			action.Append(ValueToString(Value2));
			action.Append("] ");
			return action.ToString();
		}

		/// <summary>
		/// Three pairs. With ("A", 1, "B", null, "C", true) the result is "[A=1] [B=(null)]
		/// [C=True] ". The null value is shown by ValueToString, and a boxed bool's ToString gives
		/// "True" with a capital T.
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1,
												object Field2, object Value2,
												object Field3, object Value3)
		{
			StringBuilder action = new StringBuilder();
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field2));
			action.Append("=");
			action.Append(ValueToString(Value2));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field3));
			action.Append("=");
			action.Append(ValueToString(Value3));
			action.Append("] ");
			// The result holds three brackets and three trailing spaces, 12 punctuation characters
			// in total.
			return action.ToString();
		}

		/// <summary>
		/// Four pairs, with 4 × 4 = 16 characters of fixed punctuation. Every parameter is object
		/// and the arguments are read only by position, so a call that puts a value before its
		/// field still compiles and just prints the two the other way round, for example "[7=Id] ".
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1,
												object Field2, object Value2,
												object Field3, object Value3,
												object Field4, object Value4)
		{
			StringBuilder action = new StringBuilder();
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field2));
			action.Append("=");
			action.Append(ValueToString(Value2));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field3));
			action.Append("=");
			action.Append(ValueToString(Value3));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field4));
			action.Append("=");
			action.Append(ValueToString(Value4));
			action.Append("] ");
			// The four pairs come out in the same order as their arguments; nothing is sorted or
			// deduplicated.
			return action.ToString();
		}

		/// <summary>
		/// Five pairs, 20 punctuation characters. An enum argument prints its member name through
		/// ToString, so a value such as Mode.Edit appears as "Edit" and not as its numeric value.
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1,
												object Field2, object Value2,
												object Field3, object Value3,
												object Field4, object Value4,
												object Field5, object Value5)
		{
			StringBuilder action = new StringBuilder();
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field2));
			action.Append("=");
			action.Append(ValueToString(Value2));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field3));
			action.Append("=");
			action.Append(ValueToString(Value3));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field4));
			action.Append("=");
			action.Append(ValueToString(Value4));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field5));
			action.Append("=");
			action.Append(ValueToString(Value5));
			action.Append("] ");
			// The string is produced once, at the end; the builder does not outlive the call.
			return action.ToString();
		}

		/// <summary>
		/// Six pairs, 24 punctuation characters. Overload resolution picks this version only by the
		/// number of arguments: twelve object arguments, read alternately as field, value, field,
		/// value.
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1,
												object Field2, object Value2,
												object Field3, object Value3,
												object Field4, object Value4,
												object Field5, object Value5,
												object Field6, object Value6)
		{
			StringBuilder action = new StringBuilder();
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field2));
			action.Append("=");
			action.Append(ValueToString(Value2));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field3));
			action.Append("=");
			action.Append(ValueToString(Value3));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field4));
			action.Append("=");
			action.Append(ValueToString(Value4));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field5));
			action.Append("=");
			action.Append(ValueToString(Value5));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field6));
			action.Append("=");
			action.Append(ValueToString(Value6));
			action.Append("] ");
			// Output for six pairs such as ("F1", "V1" … "F6", "V6") is 6 × 8 = 48 characters,
			// because "[F1=V1] " is 8 characters long.
			return action.ToString();
		}

		/// <summary>
		/// Seven pairs, 28 punctuation characters. A double or decimal value is formatted by its
		/// own ToString, which follows the current culture. The value 1.5 can therefore appear as
		/// "1,5" on a machine whose decimal separator is a comma.
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1,
												object Field2, object Value2,
												object Field3, object Value3,
												object Field4, object Value4,
												object Field5, object Value5,
												object Field6, object Value6,
												object Field7, object Value7)
		{
			StringBuilder action = new StringBuilder();
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field2));
			action.Append("=");
			action.Append(ValueToString(Value2));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field3));
			action.Append("=");
			action.Append(ValueToString(Value3));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field4));
			action.Append("=");
			action.Append(ValueToString(Value4));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field5));
			action.Append("=");
			action.Append(ValueToString(Value5));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field6));
			action.Append("=");
			action.Append(ValueToString(Value6));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field7));
			action.Append("=");
			action.Append(ValueToString(Value7));
			action.Append("] ");
			// The returned text has no leading space and exactly one trailing space.
			return action.ToString();
		}

		/// <summary>
		/// Eight pairs, 32 punctuation characters. A value that is itself an array prints the type
		/// name given by the default ToString. An int[] shows as "System.Int32[]", not its
		/// elements, so callers who need the contents must convert them to text first.
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1,
												object Field2, object Value2,
												object Field3, object Value3,
												object Field4, object Value4,
												object Field5, object Value5,
												object Field6, object Value6,
												object Field7, object Value7,
												object Field8, object Value8)
		{
			StringBuilder action = new StringBuilder();
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field2));
			action.Append("=");
			action.Append(ValueToString(Value2));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field3));
			action.Append("=");
			action.Append(ValueToString(Value3));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field4));
			action.Append("=");
			action.Append(ValueToString(Value4));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field5));
			action.Append("=");
			action.Append(ValueToString(Value5));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field6));
			action.Append("=");
			action.Append(ValueToString(Value6));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field7));
			action.Append("=");
			action.Append(ValueToString(Value7));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field8));
			action.Append("=");
			action.Append(ValueToString(Value8));
			action.Append("] ");
			// Like every overload here, the eight pairs are returned as a new string and nothing
			// is written to any log.
			return action.ToString();
		}

		/// <summary>
		/// Nine pairs, 36 punctuation characters. A value-type argument is boxed when it is passed
		/// as object. ValueToString then sees a non-null box, so a zero int prints as "0" and never
		/// as "(null)".
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1,
												object Field2, object Value2,
												object Field3, object Value3,
												object Field4, object Value4,
												object Field5, object Value5,
												object Field6, object Value6,
												object Field7, object Value7,
												object Field8, object Value8,
												object Field9, object Value9)
		{
			StringBuilder action = new StringBuilder();
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field2));
			action.Append("=");
			action.Append(ValueToString(Value2));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field3));
			action.Append("=");
			action.Append(ValueToString(Value3));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field4));
			action.Append("=");
			action.Append(ValueToString(Value4));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field5));
			action.Append("=");
			action.Append(ValueToString(Value5));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field6));
			action.Append("=");
			action.Append(ValueToString(Value6));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field7));
			action.Append("=");
			action.Append(ValueToString(Value7));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field8));
			action.Append("=");
			action.Append(ValueToString(Value8));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field9));
			action.Append("=");
			action.Append(ValueToString(Value9));
			action.Append("] ");
			// Nine brackets, in argument order, each followed by one space.
			return action.ToString();
		}

		/// <summary>
		/// Ten pairs, 40 punctuation characters. With two-character fields and values such as
		/// "F1"/"V1", each pair is 8 characters long, so the whole result is 80 characters,
		/// including the final trailing space.
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1,
												object Field2, object Value2,
												object Field3, object Value3,
												object Field4, object Value4,
												object Field5, object Value5,
												object Field6, object Value6,
												object Field7, object Value7,
												object Field8, object Value8,
												object Field9, object Value9,
												object Field10, object Value10)
		{
			StringBuilder action = new StringBuilder();
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field2));
			action.Append("=");
			action.Append(ValueToString(Value2));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field3));
			action.Append("=");
			action.Append(ValueToString(Value3));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field4));
			action.Append("=");
			action.Append(ValueToString(Value4));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field5));
			action.Append("=");
			action.Append(ValueToString(Value5));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field6));
			action.Append("=");
			action.Append(ValueToString(Value6));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field7));
			action.Append("=");
			action.Append(ValueToString(Value7));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field8));
			action.Append("=");
			action.Append(ValueToString(Value8));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field9));
			action.Append("=");
			action.Append(ValueToString(Value9));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field10));
			action.Append("=");
			action.Append(ValueToString(Value10));
			action.Append("] ");
			// The tenth bracket ends the string; its trailing space is kept, as in the shorter
			// overloads.
			return action.ToString();
		}

		/// <summary>
		/// Eleven pairs, 44 punctuation characters. A nullable int that holds no value is boxed to
		/// a null reference when it is passed as object, so it prints as "(null)" and not as an
		/// empty string.
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1,
												object Field2, object Value2,
												object Field3, object Value3,
												object Field4, object Value4,
												object Field5, object Value5,
												object Field6, object Value6,
												object Field7, object Value7,
												object Field8, object Value8,
												object Field9, object Value9,
												object Field10, object Value10,
												object Field11, object Value11)
		{
			StringBuilder action = new StringBuilder();
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field2));
			action.Append("=");
			action.Append(ValueToString(Value2));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field3));
			action.Append("=");
			action.Append(ValueToString(Value3));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field4));
			action.Append("=");
			action.Append(ValueToString(Value4));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field5));
			action.Append("=");
			action.Append(ValueToString(Value5));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field6));
			action.Append("=");
			action.Append(ValueToString(Value6));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field7));
			action.Append("=");
			action.Append(ValueToString(Value7));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field8));
			action.Append("=");
			action.Append(ValueToString(Value8));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field9));
			action.Append("=");
			action.Append(ValueToString(Value9));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field10));
			action.Append("=");
			action.Append(ValueToString(Value10));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field11));
			action.Append("=");
			action.Append(ValueToString(Value11));
			action.Append("] ");
			// Eleven pairs are returned in argument order without any separator beyond the space
			// inside each "] ".
			return action.ToString();
		}

		/// <summary>
		/// Twelve pairs, 48 punctuation characters. An empty but non-null string value gives an
		/// empty slot such as "[Note=] ". A null value gives "[Note=(null)] " instead, so the two
		/// cases stay distinguishable in the log.
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1,
												object Field2, object Value2,
												object Field3, object Value3,
												object Field4, object Value4,
												object Field5, object Value5,
												object Field6, object Value6,
												object Field7, object Value7,
												object Field8, object Value8,
												object Field9, object Value9,
												object Field10, object Value10,
												object Field11, object Value11,
												object Field12, object Value12)
		{
			StringBuilder action = new StringBuilder();
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field2));
			action.Append("=");
			action.Append(ValueToString(Value2));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field3));
			action.Append("=");
			action.Append(ValueToString(Value3));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field4));
			action.Append("=");
			action.Append(ValueToString(Value4));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field5));
			action.Append("=");
			action.Append(ValueToString(Value5));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field6));
			action.Append("=");
			action.Append(ValueToString(Value6));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field7));
			action.Append("=");
			action.Append(ValueToString(Value7));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field8));
			action.Append("=");
			action.Append(ValueToString(Value8));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field9));
			action.Append("=");
			action.Append(ValueToString(Value9));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field10));
			action.Append("=");
			action.Append(ValueToString(Value10));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field11));
			action.Append("=");
			action.Append(ValueToString(Value11));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field12));
			action.Append("=");
			action.Append(ValueToString(Value12));
			action.Append("] ");
			// Twelve brackets make up the result; no length limit or truncation is applied.
			return action.ToString();
		}

		/// <summary>
		/// Thirteen pairs, 52 punctuation characters. Values that contain line breaks are copied as
		/// is, so the action text, and with it the text WriteToLogFile passes on, then contains
		/// those line breaks.
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1,
												object Field2, object Value2,
												object Field3, object Value3,
												object Field4, object Value4,
												object Field5, object Value5,
												object Field6, object Value6,
												object Field7, object Value7,
												object Field8, object Value8,
												object Field9, object Value9,
												object Field10, object Value10,
												object Field11, object Value11,
												object Field12, object Value12,
												object Field13, object Value13)
		{
			StringBuilder action = new StringBuilder();
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field2));
			action.Append("=");
			action.Append(ValueToString(Value2));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field3));
			action.Append("=");
			action.Append(ValueToString(Value3));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field4));
			action.Append("=");
			action.Append(ValueToString(Value4));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field5));
			action.Append("=");
			action.Append(ValueToString(Value5));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field6));
			action.Append("=");
			action.Append(ValueToString(Value6));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field7));
			action.Append("=");
			action.Append(ValueToString(Value7));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field8));
			action.Append("=");
			action.Append(ValueToString(Value8));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field9));
			action.Append("=");
			action.Append(ValueToString(Value9));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field10));
			action.Append("=");
			action.Append(ValueToString(Value10));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field11));
			action.Append("=");
			action.Append(ValueToString(Value11));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field12));
			action.Append("=");
			action.Append(ValueToString(Value12));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field13));
			action.Append("=");
			action.Append(ValueToString(Value13));
			action.Append("] ");
			// The result holds thirteen brackets and thirteen trailing spaces.
			return action.ToString();
		}

		/// <summary>
		/// Fourteen pairs, 56 punctuation characters. The builder starts at its default capacity
		/// and grows as text is appended. Large values produce correspondingly long action text,
		/// because nothing here shortens them.
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1,
												object Field2, object Value2,
												object Field3, object Value3,
												object Field4, object Value4,
												object Field5, object Value5,
												object Field6, object Value6,
												object Field7, object Value7,
												object Field8, object Value8,
												object Field9, object Value9,
												object Field10, object Value10,
												object Field11, object Value11,
												object Field12, object Value12,
												object Field13, object Value13,
												object Field14, object Value14)
		{
			StringBuilder action = new StringBuilder();
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field2));
			action.Append("=");
			action.Append(ValueToString(Value2));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field3));
			action.Append("=");
			action.Append(ValueToString(Value3));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field4));
			action.Append("=");
			action.Append(ValueToString(Value4));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field5));
			action.Append("=");
			action.Append(ValueToString(Value5));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field6));
			action.Append("=");
			action.Append(ValueToString(Value6));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field7));
			action.Append("=");
			action.Append(ValueToString(Value7));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field8));
			action.Append("=");
			action.Append(ValueToString(Value8));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field9));
			action.Append("=");
			action.Append(ValueToString(Value9));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field10));
			action.Append("=");
			action.Append(ValueToString(Value10));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field11));
			action.Append("=");
			action.Append(ValueToString(Value11));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field12));
			action.Append("=");
			action.Append(ValueToString(Value12));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field13));
			action.Append("=");
			action.Append(ValueToString(Value13));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field14));
			action.Append("=");
			action.Append(ValueToString(Value14));
			action.Append("] ");
			// Fourteen brackets in argument order are returned.
			return action.ToString();
		}

		/// <summary>
		/// Fifteen pairs, 60 punctuation characters. Duplicate field names are not detected:
		/// passing "Id" twice yields two separate "[Id=...] " brackets, in the order they were
		/// given.
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1,
												object Field2, object Value2,
												object Field3, object Value3,
												object Field4, object Value4,
												object Field5, object Value5,
												object Field6, object Value6,
												object Field7, object Value7,
												object Field8, object Value8,
												object Field9, object Value9,
												object Field10, object Value10,
												object Field11, object Value11,
												object Field12, object Value12,
												object Field13, object Value13,
												object Field14, object Value14,
												object Field15, object Value15)
		{
			StringBuilder action = new StringBuilder();
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field2));
			action.Append("=");
			action.Append(ValueToString(Value2));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field3));
			action.Append("=");
			action.Append(ValueToString(Value3));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field4));
			action.Append("=");
			action.Append(ValueToString(Value4));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field5));
			action.Append("=");
			action.Append(ValueToString(Value5));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field6));
			action.Append("=");
			action.Append(ValueToString(Value6));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field7));
			action.Append("=");
			action.Append(ValueToString(Value7));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field8));
			action.Append("=");
			action.Append(ValueToString(Value8));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field9));
			action.Append("=");
			action.Append(ValueToString(Value9));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field10));
			action.Append("=");
			action.Append(ValueToString(Value10));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field11));
			action.Append("=");
			action.Append(ValueToString(Value11));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field12));
			action.Append("=");
			action.Append(ValueToString(Value12));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field13));
			action.Append("=");
			action.Append(ValueToString(Value13));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field14));
			action.Append("=");
			action.Append(ValueToString(Value14));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field15));
			action.Append("=");
			action.Append(ValueToString(Value15));
			action.Append("] ");
			// The fifteen pairs are returned as one string, ready to be passed as the
			// constructor's action argument.
			return action.ToString();
		}

		/// <summary>
		/// Sixteen pairs, 64 punctuation characters. Fields are objects too, so a non-string field
		/// such as an enum member or a number is printed through ToString in the same way as a
		/// value.
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1,
												object Field2, object Value2,
												object Field3, object Value3,
												object Field4, object Value4,
												object Field5, object Value5,
												object Field6, object Value6,
												object Field7, object Value7,
												object Field8, object Value8,
												object Field9, object Value9,
												object Field10, object Value10,
												object Field11, object Value11,
												object Field12, object Value12,
												object Field13, object Value13,
												object Field14, object Value14,
												object Field15, object Value15,
												object Field16, object Value16)
		{
			StringBuilder action = new StringBuilder();
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field2));
			action.Append("=");
			action.Append(ValueToString(Value2));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field3));
			action.Append("=");
			action.Append(ValueToString(Value3));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field4));
			action.Append("=");
			action.Append(ValueToString(Value4));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field5));
			action.Append("=");
			action.Append(ValueToString(Value5));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field6));
			action.Append("=");
			action.Append(ValueToString(Value6));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field7));
			action.Append("=");
			action.Append(ValueToString(Value7));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field8));
			action.Append("=");
			action.Append(ValueToString(Value8));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field9));
			action.Append("=");
			action.Append(ValueToString(Value9));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field10));
			action.Append("=");
			action.Append(ValueToString(Value10));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field11));
			action.Append("=");
			action.Append(ValueToString(Value11));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field12));
			action.Append("=");
			action.Append(ValueToString(Value12));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field13));
			action.Append("=");
			action.Append(ValueToString(Value13));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field14));
			action.Append("=");
			action.Append(ValueToString(Value14));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field15));
			action.Append("=");
			action.Append(ValueToString(Value15));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field16));
			action.Append("=");
			action.Append(ValueToString(Value16));
			action.Append("] ");
			// The string returned holds sixteen brackets, in argument order.
			return action.ToString();
		}

		/// <summary>
		/// Seventeen pairs, 68 punctuation characters. The arguments are converted one after
		/// another in argument order. If some argument's ToString throws, that exception leaves
		/// this method and no partial text is returned.
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1,
												object Field2, object Value2,
												object Field3, object Value3,
												object Field4, object Value4,
												object Field5, object Value5,
												object Field6, object Value6,
												object Field7, object Value7,
												object Field8, object Value8,
												object Field9, object Value9,
												object Field10, object Value10,
												object Field11, object Value11,
												object Field12, object Value12,
												object Field13, object Value13,
												object Field14, object Value14,
												object Field15, object Value15,
												object Field16, object Value16,
												object Field17, object Value17)
		{
			StringBuilder action = new StringBuilder();
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field2));
			action.Append("=");
			action.Append(ValueToString(Value2));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field3));
			action.Append("=");
			action.Append(ValueToString(Value3));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field4));
			action.Append("=");
			action.Append(ValueToString(Value4));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field5));
			action.Append("=");
			action.Append(ValueToString(Value5));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field6));
			action.Append("=");
			action.Append(ValueToString(Value6));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field7));
			action.Append("=");
			action.Append(ValueToString(Value7));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field8));
			action.Append("=");
			action.Append(ValueToString(Value8));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field9));
			action.Append("=");
			action.Append(ValueToString(Value9));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field10));
			action.Append("=");
			action.Append(ValueToString(Value10));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field11));
			action.Append("=");
			action.Append(ValueToString(Value11));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field12));
			action.Append("=");
			action.Append(ValueToString(Value12));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field13));
			action.Append("=");
			action.Append(ValueToString(Value13));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field14));
			action.Append("=");
			action.Append(ValueToString(Value14));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field15));
			action.Append("=");
			action.Append(ValueToString(Value15));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field16));
			action.Append("=");
			action.Append(ValueToString(Value16));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field17));
			action.Append("=");
			action.Append(ValueToString(Value17));
			action.Append("] ");
			// Seventeen brackets, each followed by one space, make up the result.
			return action.ToString();
		}

		/// <summary>
		/// Eighteen pairs, 72 punctuation characters, taken from 36 object arguments that alternate
		/// field and value. The text each argument contributes depends only on ValueToString.
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1,
												object Field2, object Value2,
												object Field3, object Value3,
												object Field4, object Value4,
												object Field5, object Value5,
												object Field6, object Value6,
												object Field7, object Value7,
												object Field8, object Value8,
												object Field9, object Value9,
												object Field10, object Value10,
												object Field11, object Value11,
												object Field12, object Value12,
												object Field13, object Value13,
												object Field14, object Value14,
												object Field15, object Value15,
												object Field16, object Value16,
												object Field17, object Value17,
												object Field18, object Value18)
		{
			StringBuilder action = new StringBuilder();
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field2));
			action.Append("=");
			action.Append(ValueToString(Value2));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field3));
			action.Append("=");
			action.Append(ValueToString(Value3));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field4));
			action.Append("=");
			action.Append(ValueToString(Value4));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field5));
			action.Append("=");
			action.Append(ValueToString(Value5));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field6));
			action.Append("=");
			action.Append(ValueToString(Value6));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field7));
			action.Append("=");
			action.Append(ValueToString(Value7));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field8));
			action.Append("=");
			action.Append(ValueToString(Value8));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field9));
			action.Append("=");
			action.Append(ValueToString(Value9));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field10));
			action.Append("=");
			action.Append(ValueToString(Value10));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field11));
			action.Append("=");
			action.Append(ValueToString(Value11));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field12));
			action.Append("=");
			action.Append(ValueToString(Value12));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field13));
			action.Append("=");
			action.Append(ValueToString(Value13));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field14));
			action.Append("=");
			action.Append(ValueToString(Value14));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field15));
			action.Append("=");
			action.Append(ValueToString(Value15));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field16));
			action.Append("=");
			action.Append(ValueToString(Value16));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field17));
			action.Append("=");
			action.Append(ValueToString(Value17));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field18));
			action.Append("=");
			action.Append(ValueToString(Value18));
			action.Append("] ");
			// The eighteen pairs come back in the order they were passed.
			return action.ToString();
		}

		/// <summary>
		/// Nineteen pairs, 76 punctuation characters, taken from 38 object arguments. The layout is
		/// the same as for the smaller overloads, so the pairs can be joined or compared with
		/// theirs.
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1,
												object Field2, object Value2,
												object Field3, object Value3,
												object Field4, object Value4,
												object Field5, object Value5,
												object Field6, object Value6,
												object Field7, object Value7,
												object Field8, object Value8,
												object Field9, object Value9,
												object Field10, object Value10,
												object Field11, object Value11,
												object Field12, object Value12,
												object Field13, object Value13,
												object Field14, object Value14,
												object Field15, object Value15,
												object Field16, object Value16,
												object Field17, object Value17,
												object Field18, object Value18,
												object Field19, object Value19)
		{
			StringBuilder action = new StringBuilder();
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field2));
			action.Append("=");
			action.Append(ValueToString(Value2));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field3));
			action.Append("=");
			action.Append(ValueToString(Value3));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field4));
			action.Append("=");
			action.Append(ValueToString(Value4));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field5));
			action.Append("=");
			action.Append(ValueToString(Value5));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field6));
			action.Append("=");
			action.Append(ValueToString(Value6));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field7));
			action.Append("=");
			action.Append(ValueToString(Value7));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field8));
			action.Append("=");
			action.Append(ValueToString(Value8));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field9));
			action.Append("=");
			action.Append(ValueToString(Value9));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field10));
			action.Append("=");
			action.Append(ValueToString(Value10));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field11));
			action.Append("=");
			action.Append(ValueToString(Value11));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field12));
			action.Append("=");
			action.Append(ValueToString(Value12));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field13));
			action.Append("=");
			action.Append(ValueToString(Value13));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field14));
			action.Append("=");
			action.Append(ValueToString(Value14));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field15));
			action.Append("=");
			action.Append(ValueToString(Value15));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field16));
			action.Append("=");
			action.Append(ValueToString(Value16));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field17));
			action.Append("=");
			action.Append(ValueToString(Value17));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field18));
			action.Append("=");
			action.Append(ValueToString(Value18));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field19));
			action.Append("=");
			action.Append(ValueToString(Value19));
			action.Append("] ");
			// Nineteen brackets are returned, with the last one's trailing space kept.
			return action.ToString();
		}

		/// <summary>
		/// Twenty pairs, 80 punctuation characters, taken from 40 object arguments in field, value
		/// order. With "F1"/"V1"-style two-character texts on the first nine pairs and
		/// three-character texts such as "F10"/"V10" on the rest, the result is 9 × 8 + 11 × 10 =
		/// 182 characters.
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1,
												object Field2, object Value2,
												object Field3, object Value3,
												object Field4, object Value4,
												object Field5, object Value5,
												object Field6, object Value6,
												object Field7, object Value7,
												object Field8, object Value8,
												object Field9, object Value9,
												object Field10, object Value10,
												object Field11, object Value11,
												object Field12, object Value12,
												object Field13, object Value13,
												object Field14, object Value14,
												object Field15, object Value15,
												object Field16, object Value16,
												object Field17, object Value17,
												object Field18, object Value18,
												object Field19, object Value19,
												object Field20, object Value20)
		{
			StringBuilder action = new StringBuilder();
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field2));
			action.Append("=");
			action.Append(ValueToString(Value2));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field3));
			action.Append("=");
			action.Append(ValueToString(Value3));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field4));
			action.Append("=");
			action.Append(ValueToString(Value4));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field5));
			action.Append("=");
			action.Append(ValueToString(Value5));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field6));
			action.Append("=");
			action.Append(ValueToString(Value6));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field7));
			action.Append("=");
			action.Append(ValueToString(Value7));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field8));
			action.Append("=");
			action.Append(ValueToString(Value8));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field9));
			action.Append("=");
			action.Append(ValueToString(Value9));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field10));
			action.Append("=");
			action.Append(ValueToString(Value10));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field11));
			action.Append("=");
			action.Append(ValueToString(Value11));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field12));
			action.Append("=");
			action.Append(ValueToString(Value12));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field13));
			action.Append("=");
			action.Append(ValueToString(Value13));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field14));
			action.Append("=");
			action.Append(ValueToString(Value14));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field15));
			action.Append("=");
			action.Append(ValueToString(Value15));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field16));
			action.Append("=");
			action.Append(ValueToString(Value16));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field17));
			action.Append("=");
			action.Append(ValueToString(Value17));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field18));
			action.Append("=");
			action.Append(ValueToString(Value18));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field19));
			action.Append("=");
			action.Append(ValueToString(Value19));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field20));
			action.Append("=");
			action.Append(ValueToString(Value20));
			action.Append("] ");
			// Twenty brackets are returned in argument order.
			return action.ToString();
		}

		/// <summary>
		/// Twenty-two pairs, 88 punctuation characters, taken from 44 object arguments. Each
		/// argument passes through ValueToString exactly once.
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1,
												object Field2, object Value2,
												object Field3, object Value3,
												object Field4, object Value4,
												object Field5, object Value5,
												object Field6, object Value6,
												object Field7, object Value7,
												object Field8, object Value8,
												object Field9, object Value9,
												object Field10, object Value10,
												object Field11, object Value11,
												object Field12, object Value12,
												object Field13, object Value13,
												object Field14, object Value14,
												object Field15, object Value15,
												object Field16, object Value16,
												object Field17, object Value17,
												object Field18, object Value18,
												object Field19, object Value19,
												object Field20, object Value20,
												object Field21, object Value21,
												object Field22, object Value22)
		{
			StringBuilder action = new StringBuilder();
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field2));
			action.Append("=");
			action.Append(ValueToString(Value2));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field3));
			action.Append("=");
			action.Append(ValueToString(Value3));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field4));
			action.Append("=");
			action.Append(ValueToString(Value4));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field5));
			action.Append("=");
			action.Append(ValueToString(Value5));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field6));
			action.Append("=");
			action.Append(ValueToString(Value6));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field7));
			action.Append("=");
			action.Append(ValueToString(Value7));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field8));
			action.Append("=");
			action.Append(ValueToString(Value8));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field9));
			action.Append("=");
			action.Append(ValueToString(Value9));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field10));
			action.Append("=");
			action.Append(ValueToString(Value10));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field11));
			action.Append("=");
			action.Append(ValueToString(Value11));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field12));
			action.Append("=");
			action.Append(ValueToString(Value12));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field13));
			action.Append("=");
			action.Append(ValueToString(Value13));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field14));
			action.Append("=");
			action.Append(ValueToString(Value14));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field15));
			action.Append("=");
			action.Append(ValueToString(Value15));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field16));
			action.Append("=");
			action.Append(ValueToString(Value16));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field17));
			action.Append("=");
			action.Append(ValueToString(Value17));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field18));
			action.Append("=");
			action.Append(ValueToString(Value18));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field19));
			action.Append("=");
			action.Append(ValueToString(Value19));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field20));
			action.Append("=");
			action.Append(ValueToString(Value20));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field21));
			action.Append("=");
			action.Append(ValueToString(Value21));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field22));
			action.Append("=");
			action.Append(ValueToString(Value22));
			action.Append("] ");
			// The twenty-two pairs come back with a trailing space after the last bracket.
			return action.ToString();
		}

		/// <summary>
		/// Twenty-three pairs, 92 punctuation characters, taken from 46 object arguments in
		/// alternating field, value order.
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1,
												object Field2, object Value2,
												object Field3, object Value3,
												object Field4, object Value4,
												object Field5, object Value5,
												object Field6, object Value6,
												object Field7, object Value7,
												object Field8, object Value8,
												object Field9, object Value9,
												object Field10, object Value10,
												object Field11, object Value11,
												object Field12, object Value12,
												object Field13, object Value13,
												object Field14, object Value14,
												object Field15, object Value15,
												object Field16, object Value16,
												object Field17, object Value17,
												object Field18, object Value18,
												object Field19, object Value19,
												object Field20, object Value20,
												object Field21, object Value21,
												object Field22, object Value22,
												object Field23, object Value23)
		{
			StringBuilder action = new StringBuilder();
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field2));
			action.Append("=");
			action.Append(ValueToString(Value2));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field3));
			action.Append("=");
			action.Append(ValueToString(Value3));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field4));
			action.Append("=");
			action.Append(ValueToString(Value4));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field5));
			action.Append("=");
			action.Append(ValueToString(Value5));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field6));
			action.Append("=");
			action.Append(ValueToString(Value6));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field7));
			action.Append("=");
			action.Append(ValueToString(Value7));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field8));
			action.Append("=");
			action.Append(ValueToString(Value8));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field9));
			action.Append("=");
			action.Append(ValueToString(Value9));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field10));
			action.Append("=");
			action.Append(ValueToString(Value10));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field11));
			action.Append("=");
			action.Append(ValueToString(Value11));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field12));
			action.Append("=");
			action.Append(ValueToString(Value12));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field13));
			action.Append("=");
			action.Append(ValueToString(Value13));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field14));
			action.Append("=");
			action.Append(ValueToString(Value14));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field15));
			action.Append("=");
			action.Append(ValueToString(Value15));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field16));
			action.Append("=");
			action.Append(ValueToString(Value16));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field17));
			action.Append("=");
			action.Append(ValueToString(Value17));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field18));
			action.Append("=");
			action.Append(ValueToString(Value18));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field19));
			action.Append("=");
			action.Append(ValueToString(Value19));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field20));
			action.Append("=");
			action.Append(ValueToString(Value20));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field21));
			action.Append("=");
			action.Append(ValueToString(Value21));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field22));
			action.Append("=");
			action.Append(ValueToString(Value22));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field23));
			action.Append("=");
			action.Append(ValueToString(Value23));
			action.Append("] ");
			// Twenty-three brackets make up the returned text.
			return action.ToString();
		}

		/// <summary>
		/// Twenty-four pairs, the largest overload in this region, with 96 punctuation characters
		/// taken from 48 object arguments. As in every overload, nulls print as "(null)" and the
		/// output keeps argument order.
		/// </summary>
		public static string AuditActionFVPairs(object Field1, object Value1,
												object Field2, object Value2,
												object Field3, object Value3,
												object Field4, object Value4,
												object Field5, object Value5,
												object Field6, object Value6,
												object Field7, object Value7,
												object Field8, object Value8,
												object Field9, object Value9,
												object Field10, object Value10,
												object Field11, object Value11,
												object Field12, object Value12,
												object Field13, object Value13,
												object Field14, object Value14,
												object Field15, object Value15,
												object Field16, object Value16,
												object Field17, object Value17,
												object Field18, object Value18,
												object Field19, object Value19,
												object Field20, object Value20,
												object Field21, object Value21,
												object Field22, object Value22,
												object Field23, object Value23,
												object Field24, object Value24)
		{
			StringBuilder action = new StringBuilder();
			action.Append("[");
			action.Append(ValueToString(Field1));
			action.Append("=");
			action.Append(ValueToString(Value1));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field2));
			action.Append("=");
			action.Append(ValueToString(Value2));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field3));
			action.Append("=");
			action.Append(ValueToString(Value3));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field4));
			action.Append("=");
			action.Append(ValueToString(Value4));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field5));
			action.Append("=");
			action.Append(ValueToString(Value5));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field6));
			action.Append("=");
			action.Append(ValueToString(Value6));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field7));
			action.Append("=");
			action.Append(ValueToString(Value7));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field8));
			action.Append("=");
			action.Append(ValueToString(Value8));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field9));
			action.Append("=");
			action.Append(ValueToString(Value9));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field10));
			action.Append("=");
			action.Append(ValueToString(Value10));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field11));
			action.Append("=");
			action.Append(ValueToString(Value11));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field12));
			action.Append("=");
			action.Append(ValueToString(Value12));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field13));
			action.Append("=");
			action.Append(ValueToString(Value13));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field14));
			action.Append("=");
			action.Append(ValueToString(Value14));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field15));
			action.Append("=");
			action.Append(ValueToString(Value15));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field16));
			action.Append("=");
			action.Append(ValueToString(Value16));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field17));
			action.Append("=");
			action.Append(ValueToString(Value17));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field18));
			action.Append("=");
			action.Append(ValueToString(Value18));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field19));
			action.Append("=");
			action.Append(ValueToString(Value19));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field20));
			action.Append("=");
			action.Append(ValueToString(Value20));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field21));
			action.Append("=");
			action.Append(ValueToString(Value21));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field22));
			action.Append("=");
			action.Append(ValueToString(Value22));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field23));
			action.Append("=");
			action.Append(ValueToString(Value23));
			action.Append("] ");
			action.Append("[");
			action.Append(ValueToString(Field24));
			action.Append("=");
			action.Append(ValueToString(Value24));
			action.Append("] ");
			// The twenty-four pairs are returned as a new string; nothing in this class is
			// changed.
			return action.ToString();
		}

		#endregion

		/// <summary>
		/// entry's strictly synopsis info w/o any timestamps etc.
		/// </summary>
		public override string ShortDescription 
		{
			// Returns the padded label itself, trailing spaces included, so a 5-character function
			// gives a 40-character synopsis. No part of the action is included here.
			get
			{ 
				return mFunction;
			}
		}
		
		/// <summary>
		/// entry's severity
		/// </summary>
		public override LogEntrySeverity Severity 
		{
			get 
			{
				// Every audit entry reports Critical, whatever its function or action. No
				// constructor argument or field changes this value.
				return LogEntrySeverity.Critical;
			}
		}
		
		/// <summary>
		/// log long description
		/// </summary>
		public override string LongDescription 
		{
			get
			{ 
				// Joins label and action with a colon. Because the label was padded first, "Login"
				// with the action "[Id=7] " becomes "Login", then 35 spaces, then ":[Id=7] ". A
				// null action leaves nothing after the colon.
				return mFunction + ":" + mAction;
			}
		}
		
		/// <summary>
		/// log entry name for context
		/// </summary>
		public override string Name 
		{
			get
			{ 
				// Returns the same padded value as ShortDescription. Any comparison against Name
				// must include the trailing spaces: the raw "Login" is not equal to the
				// 40-character Name built from it.
				return mFunction;
			}
		}


		/// <summary>
		/// Writes this entry's line to the one file the caller names. The line is built on the
		/// first call and cached, so later calls for other files reuse the same text and the same
		/// timestamp, and every target receives an identical line.
		/// </summary>
		public override void WriteToLogFile(string LogFile)
		{
		   // Formatting runs only while the cache equals string.Empty. Once set, the text is never
		   // rebuilt; this holds because mFunction and mAction are assigned only in the
		   // constructor and cannot change afterwards.
		   if (_LogTextValue == string.Empty)
			{
				StringBuilder line = new StringBuilder();
				// Only the time of day is written, on a 24-hour clock with milliseconds after a
				// colon, for example "14:03:07:042 ", which is 13 characters including the
				// trailing space. The time comes from _EntryDateTime, not from the clock at the
				// moment of writing.
				line.Append(_EntryDateTime.ToString("HH:mm:ss:fff "));
				// The padded label goes inside brackets, which puts the closing ']' in a fixed
				// column for labels of up to 40 characters. The 13-character time is followed by
				// '[' at position 14, the label in positions 15–54, ']' at 55 and a space at 56.
				// The action text starts at position 57; a longer label pushes it right.
				line.Append("[" + mFunction + "]" + " ");
				// The action is appended unchanged, including any trailing space left by
				// AuditActionFVPairs. A null action appends nothing.
				line.Append(mAction); 
				// The text is cached here, so a second call, for example for one of the extra log
				// files, skips the formatting above.
				_LogTextValue = line.ToString();
			}			 
			// Each call appends the cached line to the file it names. Writing to several files
			// means several calls with the same text.
			LogFileHelper.WriteLinePlain (LogFile, _LogTextValue, true);			
		}
  
		/// <summary>
		/// dispose
		/// </summary>
		public override void Dispose()
		{
			// Only this instance's reference is cleared. The shared static array stays intact for
			// other entries that still point to it.
			_AdditionalLogFiles = null;
			// Base disposal runs last, after this class has released its own reference to the
			// extra-file list.
			base.Dispose();
		}  
					
	}// end of AuditUserActionLogEntry


}
