/**
 * Hears how UNDLTool's downloads go.
 */
public interface UNDLToolCallbackListener {
	void downloadStartRtn(string fileName);
	void downloadCancelRtn(string fileName);
	void downloadallSuccess(string fileName);
	void downloadSuccessRtn(string fileName);
	void downloadFailRtn(string fileName, string error);
	void downloadProgressRtn(string fileName, float progress);
	void downloadExceptionRtn(string fileName);
}
