/**
 * Hears what a download (UNDLRunnable) reports: one of UNDLTool's TAG_DOWNLOAD_* values.
 */
public interface UNDLRunnableListener {
	/// <summary>
	/// runnable is the download that reported, so one listener can follow several.
	/// </summary>
	void downloadRtn(int tag, UNDLRunnable runnable);
}
