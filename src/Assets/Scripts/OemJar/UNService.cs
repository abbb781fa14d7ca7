using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

/**
 * The session with the camera: owns the UDP socket to Setting.DEVICE_IP:DEVICE_CMD_PORT and hands every message that
 * came (and every one the camera link posts itself) to the views.
 */
public class UNService : MonoBehaviour {
	private static UNService instance;
	private UdpClient client;
	private Queue<IOCtrlReturnMsg> posted = new Queue<IOCtrlReturnMsg>();

	public static UNService getInstance() {
		if (instance == null) {
			instance = GameObject.Find("UNService").GetComponent<UNService>();
		}
		return instance;
	}

	/** hands on what had come when the frame began; what comes while it is handled waits for the next frame */
	void Update() {
		Queue<IOCtrlReturnMsg> came = posted;
		posted = new Queue<IOCtrlReturnMsg>();
		List<byte[]> datagrams = new List<byte[]>();
		while (client != null && client.Available > 0) {
			IPEndPoint from = null;
			datagrams.Add(client.Receive(ref from));
		}
		while (came.Count > 0) {
			handOn(came.Dequeue());
		}
		foreach (byte[] datagram in datagrams) {
			if (datagram.Length < 12) {
				continue;
			}
			int len = Math.Min(Packet.byteArrayToInt_Little(datagram, 8), datagram.Length - 12);
			byte[] data = new byte[len];
			Array.Copy(datagram, 12, data, 0, len);
			IOCtrlReturnMsg msg = new IOCtrlReturnMsg((IOTYPE) Packet.byteArrayToInt_Little(datagram, 0),
				Packet.byteArrayToInt_Little(datagram, 4), data, len);
			UNTool.getInstance().onReceive(msg);
			handOn(msg);
		}
	}

	/**
	 * The connect view hears every message (the IQ parameters come after it has closed); the main view while it is open
	 * and the app is online: its preview answers Events.VIDEO_SEARCH_DEVICE by reopening the connect view, which would
	 * restart the connect view's own count of searches and never show its error panel, and offline would take the user
	 * away from the phone's gallery at each search the connect view still makes.
	 */
	private void handOn(IOCtrlReturnMsg msg) {
		UIController.GetInstance().mWifiConnectView.handleUNToolCallback(msg);
		if (UIController.GetInstance().mMainView.gameObject.activeInHierarchy && !CCGlobal.isOffLineMode) {
			UIController.GetInstance().mMainView.handleUNToolCallback(msg);
		}
	}

	/** hands a message of the camera link itself to the views at the next frame */
	public void post(int type) {
		posted.Enqueue(new IOCtrlReturnMsg((IOTYPE) type, 0, new byte[0], 0));
	}

	/** one datagram: int32 type, int32 sid, int32 len (little-endian), then len bytes */
	public void send(IOCtrlMessage msg) {
		int len = msg.getData() == null ? 0 : msg.getLen();
		byte[] datagram = new byte[12 + len];
		Array.Copy(Packet.intToByteArray_Little((int) msg.getIOCtrlType()), 0, datagram, 0, 4);
		Array.Copy(Packet.intToByteArray_Little(msg.getSid()), 0, datagram, 4, 4);
		Array.Copy(Packet.intToByteArray_Little(len), 0, datagram, 8, 4);
		if (len > 0) {
			Array.Copy(msg.getData(), 0, datagram, 12, len);
		}
		if (client == null) {
			client = new UdpClient(AddressFamily.InterNetwork);
		}
		try {
			client.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Parse(Setting.DEVICE_IP), Setting.DEVICE_CMD_PORT));
		} catch (SocketException e) {
			Debug.LogError("send " + msg.getIOCtrlType() + " failed: " + e.Message);
		}
	}

	public void disConnectDevice(int sid) {
		send(new IOCtrlMessage(sid, IOTYPE.AW_IOTYPE_USER_IPCAM_DISCONNECT, null, 0));
	}

	public void deInitService() {
		if (client != null) {
			client.Close();
			client = null;
		}
		posted.Clear();
		post(UNTool.RESP_DEINIT_SUCCESS);
	}
}
