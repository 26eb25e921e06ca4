namespace Meve.Files {
	using System;
	using System.IO;
	using System.Text;

	/// <summary>
	/// File reads and writes that never leave a half-written file behind: a write goes to a
	/// temporary file beside the target, which then replaces the target in one rename; the file
	/// written over is kept beside it as "path.bak".
	/// </summary>
	public static class SafeFiles {

		private static readonly Encoding s_encoding = new UTF8Encoding(false);

		public static bool FileExists(string path) => File.Exists(path);

		public static void EnsureParentDirectoryExists(string path) {
			var parent = Path.GetDirectoryName(Path.GetFullPath(path));
			if (!string.IsNullOrEmpty(parent)) Directory.CreateDirectory(parent);
		}

		public static void WriteToFile(string path, string contents) {
			EnsureParentDirectoryExists(path);
			// Each write has its own temporary name, so writes from several threads never share
			// one half-written file.
			var temporary = $"{path}.{Guid.NewGuid():N}.tmp";
			try {
				File.WriteAllText(temporary, contents, s_encoding);
				if (File.Exists(path))
					File.Replace(temporary, path, path + ".bak");
				else
					File.Move(temporary, path);
			} finally {
				if (File.Exists(temporary)) File.Delete(temporary);
			}
		}

		public static void WriteToFile(string path, Action<TextWriter> write) {
			using var writer = new StringWriter();
			write(writer);
			WriteToFile(path, writer.ToString());
		}

		public static void ReadWith(string path, Action<TextReader> read) {
			using var reader = new StringReader(ReadText(path));
			read(reader);
		}

		public static T ReadWith<T>(string path, Func<TextReader, T> read) {
			using var reader = new StringReader(ReadText(path));
			return read(reader);
		}

		public static void ReadWith(string path, Action<string> read) => read(ReadText(path));

		public static T ReadWith<T>(string path, Func<string, T> read) => read(ReadText(path));

		public static void Delete(string path) {
			if (File.Exists(path)) File.Delete(path);
		}

		private static string ReadText(string path) => File.ReadAllText(path, s_encoding);
	}

}
