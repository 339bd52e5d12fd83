// Stand-in for BBGamelib (not the real engine): FileUtils, plain text files read and written with System.IO.
using System.IO;

namespace BBGamelib {
public static class FileUtils {
	public static string ReadTextFileFromResources(string path) {
		return ReadTextFileFromExternal(UnityEngine.Resources.PathOf(path));
	}

	public static string ReadTextFileFromExternal(string fullPath) {
		if (!File.Exists(fullPath))
			return null;
		return File.ReadAllText(fullPath);
	}

	public static void WriteToFile(string fullPath, string text) {
		string dir = Path.GetDirectoryName(fullPath);
		if (!string.IsNullOrEmpty(dir))
			Directory.CreateDirectory(dir);
		File.WriteAllText(fullPath, text);
	}

	public static void DeleteFile(string fullPath) {
		if (File.Exists(fullPath))
			File.Delete(fullPath);
	}
}

}
