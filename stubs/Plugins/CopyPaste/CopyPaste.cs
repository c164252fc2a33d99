// Stand-in for the clipboard plug-in: the copied text is kept in this process.
public static class CopyPaste
{
	public static string ClipboardText { get; private set; }

	public static void CopyToClipboard(string text) { ClipboardText = text; }
}
