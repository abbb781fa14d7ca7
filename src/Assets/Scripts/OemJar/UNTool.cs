/*
 * Sends the app's requests to the camera and keeps the native stream state and the search timeout.
 * UNService.Update passes each received message to onReceive before any view sees it. onReceive
 * clears a pending search and posts VIDEO_SEACH_SUCCESS, and turns a START answer into STARTED.
 * Update posts VIDEO_SEARCH_DEVICE once the search deadline passes without an answer. Posted
 * messages reach the views on the next frame.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

/**
 * Sends the app's requests to the camera (through UNService's socket) and keeps the search and the live stream state.
 */
public class UNTool : MonoBehaviour {
	/** posted locally when the service has ended */
	public const int RESP_DEINIT_SUCCESS = 0x1000;
	/** seconds a search waits for the camera's answer */
	private const float SEARCH_TIMEOUT = 3f;
	private static UNTool instance;
	/// <summary>
	/// A value of -1 means no search is waiting.
	/// </summary>
	private float searchDeadline = -1;

	public static UNTool getInstance() {
		if (instance == null) {
			instance = GameObject.Find("UNTool").GetComponent<UNTool>();
		}
		return instance;
	}

	void Update() {
		// For example, a search sent at Time.time 10 sets a deadline of 13. The first frame after
		// 13 posts once and clears the deadline, so there is no repeat until the next search.
		if (searchDeadline >= 0 && Time.time > searchDeadline) {
			searchDeadline = -1;
			UNService.getInstance().post(Events.VIDEO_SEARCH_DEVICE);
		}
	}

	public void sendIOCtrlMsg(IOCtrlMessage msg) {
		UNService.getInstance().send(msg);
	}

	public void sendSearchDevice() {
		searchDeadline = Time.time + SEARCH_TIMEOUT;
		sendIOCtrlMsg(new IOCtrlMessage(0, IOTYPE.AW_IOTYPE_USER_IPCAM_SEARCH_DEVICE, null, 0));
	}

	/** UID[64] + password[64] */
	public void sendConnectDevice(string uid, string password) {
		// The buffer starts zeroed, so short values are zero-padded and a null uid or password
		// leaves its 64 bytes all zero. Longer values are cut at 64 bytes.
		byte[] data = new byte[128];
		byte[] uidBytes = Encoding.UTF8.GetBytes(uid ?? string.Empty);
		byte[] pwdBytes = Encoding.UTF8.GetBytes(password ?? string.Empty);
		Array.Copy(uidBytes, 0, data, 0, Math.Min(uidBytes.Length, 64));
		Array.Copy(pwdBytes, 0, data, 64, Math.Min(pwdBytes.Length, 64));
		sendIOCtrlMsg(new IOCtrlMessage(0, IOTYPE.AW_IOTYPE_USER_IPCAM_CONNECT, data, data.Length));
	}

	public void sendStartVideoStream(int sid) {
		// The state is set before sending so that the camera's START answer finds STARTING in
		// onReceive.
		setVideoStreamState(PreviewView.VideoStreamState.VSS_STARTING);
		sendIOCtrlMsg(new IOCtrlMessage(sid, IOTYPE.AW_IOTYPE_USER_IPCAM_START, null, 0));
	}

	public void sendStopVideoStream(int sid) {
		sendIOCtrlMsg(new IOCtrlMessage(sid, IOTYPE.AW_IOTYPE_USER_IPCAM_STOP, null, 0));
		setVideoStreamState(PreviewView.VideoStreamState.VSS_STOP);
	}

	/** a message from the camera, before the views have it */
	public void onReceive(IOCtrlReturnMsg msg) {
		if (msg.getIOCTRLType() == IOTYPE.AW_IOTYPE_USER_IPCAM_SEARCH_DEVICE) {
			searchDeadline = -1;
			UNService.getInstance().post(Events.VIDEO_SEACH_SUCCESS);
		} else if (msg.getIOCTRLType() == IOTYPE.AW_IOTYPE_USER_IPCAM_START
			&& Marshal.ReadInt32(UNJni.UnityGetVideoStreamState()) == (int) PreviewView.VideoStreamState.VSS_STARTING) {
			setVideoStreamState(PreviewView.VideoStreamState.VSS_STARTED);
		}
	}

	private void setVideoStreamState(PreviewView.VideoStreamState state) {
		// Writes an int32 into the native library's own state word, where both sides read it.
		Marshal.WriteInt32(UNJni.UnityGetVideoStreamState(), (int) state);
	}
}
