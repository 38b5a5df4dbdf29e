/*
 * Reads a line from standard input without showing it. It clears line input and echo in the
 * console mode, reads one character at a time, writes the mask character for each, and restores
 * the saved mode before returning.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace PrireFen.Tools.General {
	public class ConsoleTools {
		[DllImport("KERNEL32.DLL")] 
		internal static extern int GetStdHandle(int nStdHandle); 
		[DllImport("KERNEL32.DLL")] 
		internal static extern int GetConsoleMode(int hConsoleHandle, ref int lpConsoleCursorInfo) ; 
		[DllImport("KERNEL32.DLL")] 
		internal static extern int SetConsoleMode(int hConsoleHandle,int lpConsoleCursorInfo) ; 
		private static int STD_INPUT_HANDLE = -10; 
		private static int ENABLE_LINE_INPUT = 0x0004 ; 
		private static int ENABLE_ECHO_INPUT = 0x0002 ; 

		public static string ReadLineNoEcho(char mask_) 
		{ 
			int mode = 0 ; 
			GetConsoleMode(GetStdHandle(STD_INPUT_HANDLE),ref mode) ; 
			int oldMode = mode ; 
			// With line input cleared, Console.Read returns each key as it is typed instead of
			// waiting for Enter; with echo cleared, the console stops printing the key.
			mode &= ~ ENABLE_LINE_INPUT ; 
			mode &= ~ ENABLE_ECHO_INPUT ; 
			SetConsoleMode(GetStdHandle(STD_INPUT_HANDLE),mode) ; 

			int codePoint = 0; 
			StringBuilder sb = new StringBuilder() ; 
			while(true) 
				{ 
					codePoint = Console.Read() ;
					// Enter or the end of the input stops reading; neither is added to the result.
					if(codePoint == '\r' || codePoint == -1) {
						// Echo is off, so the line break is written here to move past the masked
						// text.
						Console.WriteLine('\r') ; 
						break ; 
					}
					sb.Append((char)(codePoint)) ; 
					//Write the mask character in place of the entered character 
					Console.Write(mask_) ; 
				} //while

			SetConsoleMode(GetStdHandle(STD_INPUT_HANDLE),oldMode) ; 
			return sb.ToString(); 
		} 
	}
}
