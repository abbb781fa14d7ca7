using UnityEngine;

/**
 * Sends the app's requests to the camera.
 */
public class UNTool : MonoBehaviour {
	/** posted locally when the service has ended */
	public const int RESP_DEINIT_SUCCESS = 0x1000;

	public static UNTool getInstance() {
		throw new System.NotImplementedException("issue 5");
	}
	public void sendIOCtrlMsg(IOCtrlMessage msg) {
		throw new System.NotImplementedException("issue 5");
	}
	public void sendSearchDevice() {
		throw new System.NotImplementedException("issue 5");
	}
	public void sendConnectDevice(string uid, string password) {
		throw new System.NotImplementedException("issue 5");
	}
	public void sendStartVideoStream(int sid) {
		throw new System.NotImplementedException("issue 5");
	}
	public void sendStopVideoStream(int sid) {
		throw new System.NotImplementedException("issue 5");
	}
}
