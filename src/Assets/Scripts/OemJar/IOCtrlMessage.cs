/**
 * A command for the camera: one datagram of int32 type, int32 sid, int32 len (little-endian), then len bytes of data.
 */
public class IOCtrlMessage {
	private int sid;
	private IOTYPE type;
	private byte[] data;
	private int len;

	public IOCtrlMessage(int sid, IOTYPE type, byte[] data, int len) {
		this.sid = sid;
		this.type = type;
		this.data = data;
		this.len = len;
	}
	public int getSid() {
		return sid;
	}
	public IOTYPE getIOCtrlType() {
		return type;
	}
	public byte[] getData() {
		return data;
	}
	public int getLen() {
		return len;
	}
}
