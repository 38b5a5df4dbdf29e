/*
 * Path and file helpers built on a backslash separator. They join a directory and a file name,
 * test whether a name holds a separator, find or create a temporary directory, and read or write
 * whole text files, closing the streams in finally blocks.
 */
using System;
using System.IO;

namespace PrireFen.Tools.Helper {
	public class FileHelper {
		public static string PATH_SEPARATOR_CHAR = @"\";
		public static readonly char MULTI_PATH_SEPARATOR = ';';
		public static readonly string TEMP_ENV_DIR = "TEMP";
		public static readonly string MS_DIR = @"C:\";

		public static FileInfo GetFileInfo(string fileName_) {
			return new FileInfo(fileName_);
		}

		public static FileInfo GetFileInfo(string baseDir_, string fileName_) {
			return new FileInfo(GetFullFilePath(baseDir_, fileName_));
		}

		public static FileStream CreateFile(string baseDir_, string fileName_) {
			return System.IO.File.Create(GetFullFilePath(baseDir_, fileName_));
		}

		public static FileStream CreateFile(string baseDir_, string fileName_, int bufferSize_) {
			return System.IO.File.Create(GetFullFilePath(baseDir_, fileName_), bufferSize_);
		}

		public static string GetFullFilePath(string baseDir_, string fileName_) {
			string result;
			// Adds a separator only when baseDir_ lacks one: "dir" with "a.txt" gives "dir\a.txt",
			// and "dir\" gives the same.
			if (baseDir_.EndsWith(PATH_SEPARATOR_CHAR)) {
				result = baseDir_ + fileName_;
			} else {
				result = baseDir_ + PATH_SEPARATOR_CHAR + fileName_;
			}
			return result;
		}

		public static bool IsPathFreeFilename(string fileName_) {
			bool result;
			// Only the backslash is searched for, so a name holding only forward slashes counts as
			// path free.
			int pathSepIndex = fileName_.IndexOf(PATH_SEPARATOR_CHAR);
			if (pathSepIndex >= 0) {
				result = false;
			} else {
				result = true;
			}
			return result;
		}

		public static string GetAndCreateTempDirectory() {
			// A set TEMP variable is returned as it is, without checking or creating that
			// directory.
			string dir = System.Environment.GetEnvironmentVariable(TEMP_ENV_DIR);
			if (dir == null) {
				//TEMP_ENV_DIR not found in environment variable list; off Windows there is no C:\
				dir = Path.DirectorySeparatorChar == '\\' ? MS_DIR + TEMP_ENV_DIR : Path.GetTempPath();
				if (!Directory.Exists(dir)) {
					Directory.CreateDirectory(dir);
				}
			}
			return dir;
		}

		public void WriteTextFile(string fileName_, string fileContents_) {
			FileStream fs = null;
			StreamWriter sw = null;

			try {
				// FileMode.Create truncates an existing file, and FileShare.None keeps others from
				// opening it during the write.
				fs = System.IO.File.Open(fileName_, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
				sw = new StreamWriter(fs);
				sw.Write(fileContents_);
			} finally {
				// Closing the writer first flushes its buffered text into the stream before the
				// stream itself is closed.
				if (sw != null) { sw.Close(); }
				if (fs != null) { fs.Close(); }
			}
		}

		public string ReadTextFile(string fileName_) {
			StreamReader sr = null;
			FileStream fs = null;
			string result = null;
			try {
				fs = System.IO.File.Open(fileName_, FileMode.Open, FileAccess.Read);
				// StreamReader detects the encoding from a byte order mark and otherwise reads
				// UTF-8.
				sr = new StreamReader(fs);
				result = sr.ReadToEnd();
			} finally {
				if (sr != null) { sr.Close(); }
				if (fs != null) { fs.Close(); }
			}
			return result;
		}
	}
}
