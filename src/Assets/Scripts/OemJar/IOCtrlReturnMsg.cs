/**
 * A message from the camera (or posted by the camera link itself), handed to the views.
 */
public class IOCtrlReturnMsg {
	private IOTYPE type;
	private int sid;
	private byte[] data;
	private int len;

	public IOCtrlReturnMsg(IOTYPE type, int sid, byte[] data, int len) {
		this.type = type;
		this.sid = sid;
		this.data = data;
		this.len = len;
	}
	public IOTYPE getIOCTRLType() {
		return type;
	}
	public int getSid() {
		return sid;
	}
	public byte[] getData() {
		return data;
	}
	public int getLen() {
		return len;
	}
	public override string ToString() {
		return "IOCtrlReturnMsg [type=" + type + ", sid=" + sid + ", len=" + len + "]";
	}
}
