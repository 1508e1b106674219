/*
 * Collects text lines in one shared static list and writes them all at once, to a given path or a
 * fixed default. Separately writes a string under Resources.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class FileWriter {
	static string fileLoc = "/Users/devuser/Projects/GridGame/log_unity.txt";
	static List<string> lines = new List<string>();
	static char separator = Path.DirectorySeparatorChar;

	public static void ClearLines() {
		lines.Clear();
	}

	public static void WriteLn(string ln) {
		lines.Add(ln);
	}

	public static void WriteFile(string file = "") {
		// An empty argument (the default) selects the fixed path. The list is not cleared after
		// writing.
		file = file == string.Empty ? fileLoc : file;
    File.WriteAllLines(file, lines.ToArray());
	}

	public static void WriteString(string contents, string filePath) {
		File.WriteAllText(Application.dataPath + separator + "Resources" + separator + filePath, contents);
	}
}
