/**
 * Events the camera link posts to the views itself, as IOCtrlReturnMsg types outside IOTYPE's range.
 */
public static class Events {
	/** a search got no answer in time */
	public const int VIDEO_SEARCH_DEVICE = 0x1001;
	/** a search found a camera */
	public const int VIDEO_SEACH_SUCCESS = 0x1002;
}
