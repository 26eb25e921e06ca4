namespace Meve.Files {
	using System;
	using System.IO;
	using System.Text;

	/// <summary>
	/// File access that never leaves a half-written file: a write goes to a temporary file beside
	/// the target, which then replaces the target in one step. Reads hand over the whole text.
	/// </summary>
	public static class SafeFiles {

		private static readonly Encoding Utf8 = new UTF8Encoding(false);

		public static bool FileExists(string path) => File.Exists(path);

		public static void EnsureParentDirectoryExists(string path) {
			var directory = Path.GetDirectoryName(Path.GetFullPath(path));
			if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
		}

		public static void WriteToFile(string path, string contents) {
			EnsureParentDirectoryExists(path);
			var temporary = path + ".tmp";
			File.WriteAllText(temporary, contents, Utf8);
			File.Move(temporary, path, true);
		}

		public static void WriteToFile(string path, Action<TextWriter> write) {
			var writer = new StringWriter();
			write(writer);
			WriteToFile(path, writer.ToString());
		}

		/// <summary>Gives the file's whole text to the reader and returns what it returns.</summary>
		public static T ReadWith<T>(string path, Func<string, T> read) => read(File.ReadAllText(path, Utf8));

		public static void ReadWith(string path, Action<string> read) => read(File.ReadAllText(path, Utf8));

		/// <summary>Deletes the file if it is there.</summary>
		public static void Delete(string path) {
			if (File.Exists(path)) File.Delete(path);
		}
	}

}
