// Stand-in for UniPasteBoard (clipboard plug-in): logs the text it is asked to copy.
using System;

public static class UniPasteBoard {
	public static void SetClipBoardString(string text) {
		Console.WriteLine("[UniPasteBoard] copied " + text);
	}
}
