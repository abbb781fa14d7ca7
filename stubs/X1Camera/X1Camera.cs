/*
 * X1Camera: stands in for the X1-DV camera, the Wi-Fi 360° camera the app drives. It is a stand-in, not the vendor's
 * hardware: its /system/build.prop names it as such, so the app's device check fails against it, as it should.
 *
 * Commands: UDP on 127.0.0.1:cmd-port, one datagram per message: int32 type (IOTYPE), int32 sid, int32 len
 * (little-endian), then len bytes laid out as UNIOCtrlDefs reads them. Connect carries UID[64] + password[64].
 * Files: HTTP on 127.0.0.1:http-port, GET/HEAD of the card's files by path (/mnt/extsd/...), with Range.
 * The card: DIR/mnt/extsd (missing: no card), videos in video/ (thumbnails in video/.thumb/NAME.bmp), photos in photo/,
 * the IQ parameters (the lens UV text) in DIR/mnt/extsd/iqparam.txt. Capacity in MB from the card folder's disk, or,
 * with --card-mb N, a card of N MB (bounded by the disk) less the size of the files on it. --kbps N sends the files at
 * N KB/s, as over the camera's Wi-Fi (default: as fast as loopback goes).
 *
 * Options (defaults): --card DIR (card) --cmd-port N (8600) --http-port N (8080) --uid UID (X1CAMERA0001)
 * --password PWD (connect password; default: its current Wi-Fi password, as the app sends) --ssid NAME (X360-CAMERA)
 * --wifi-password PWD (12345678) --card-mb N --kbps N.
 * Standard input: a line "offline" tells the connected apps the camera went off line (as does shutting down).
 * One line per command it handles on standard output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class X1Camera {
	private const string FIRMWARE = "X1Camera-1.0";
	private const int CONFIG_FIELDS = 20;
	/** set commands: their answer and the AW_cdr_net_config field (int index) they set */
	private static readonly Dictionary<IOTYPE, (IOTYPE resp, int field)> SETTINGS = new Dictionary<IOTYPE, (IOTYPE, int)> {
		{ IOTYPE.NAT_CMD_SET_RECORDER_QUALITY, (IOTYPE.NAT_CMD_SET_RECORDER_QUALITY_RESP, 0) },
		{ IOTYPE.NAT_CMD_SET_RECORDER_DURATION, (IOTYPE.NAT_CMD_SET_RECORDER_DURATION_RESP, 1) },
		{ IOTYPE.NAT_CMD_SET_RECORDER_DELAY_TIME, (IOTYPE.NAT_CMD_SET_RECORDER_DELAY_TIME_RESP, 2) },
		{ IOTYPE.NAT_CMD_SLOW_RECORD_VEDIO_SIZE, (IOTYPE.NAT_CMD_SLOW_RECORD_VEDIO_SIZE_RESP, 3) },
		{ IOTYPE.NAT_CMD_TIME_TAKE_PHOTO, (IOTYPE.NAT_CMD_TIME_TAKE_PHOTO_RESP, 6) },
		{ IOTYPE.NAT_CMD_AUTO_TIME_TAKE_PHOTO, (IOTYPE.NAT_CMD_AUTO_TIME_TAKE_PHOTO_RESP, 7) },
		{ IOTYPE.NAT_CMD_NOTION_TAKE_PHOTO, (IOTYPE.NAT_CMD_NOTION_TAKE_PHOTO_RESP, 8) },
		{ IOTYPE.NAT_CMD_SET_SLOW_GRAPHY, (IOTYPE.NAT_CMD_SET_SLOW_GRAPHY_RESP, 16) },
	};

	private readonly string card, uid, password, ssid;
	private string wifiPassword;
	private readonly int cmdPort, httpPort;
	private readonly long cardMb;
	/** bytes a second the files go out at; 0 unlimited */
	private static long rate;
	/** AW_cdr_net_config's int fields: 17 language (2 English), 19 dev_type (3 X1-DV) */
	private readonly int[] config = new int[CONFIG_FIELDS];
	private readonly Dictionary<int, IPEndPoint> clients = new Dictionary<int, IPEndPoint>();
	private readonly object gate = new object();
	private int nextSid = 1;
	private UdpClient udp;
	/** off line on SIGTERM and SIGINT */
	private PosixSignalRegistration[] shutdown;

	public static void Main(string[] args) {
		new X1Camera(args).run();
	}

	private X1Camera(string[] args) {
		Dictionary<string, string> options = new Dictionary<string, string>();
		for (int i = 0; i + 1 < args.Length; i += 2) {
			options[args[i]] = args[i + 1];
		}
		string option(string name, string value) => options.TryGetValue(name, out string v) ? v : value;
		card = Path.GetFullPath(option("--card", "card"));
		cmdPort = int.Parse(option("--cmd-port", "8600"));
		httpPort = int.Parse(option("--http-port", "8080"));
		uid = option("--uid", "X1CAMERA0001");
		password = option("--password", null);
		ssid = option("--ssid", "X360-CAMERA");
		wifiPassword = option("--wifi-password", "12345678");
		cardMb = long.Parse(option("--card-mb", "0"));
		rate = long.Parse(option("--kbps", "0")) * 1024;
		config[17] = 2;
		config[19] = 3;
	}

	private void run() {
		udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, cmdPort));
		HttpListener http = new HttpListener();
		http.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
		http.Start();
		shutdown = new[] { PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => goOffline()),
			PosixSignalRegistration.Create(PosixSignal.SIGINT, c => goOffline()) };
		new Thread(() => serveFiles(http)) { IsBackground = true }.Start();
		new Thread(watchCard) { IsBackground = true }.Start();
		new Thread(readConsole) { IsBackground = true }.Start();
		log("X1Camera " + uid + " on udp 127.0.0.1:" + cmdPort + ", http 127.0.0.1:" + httpPort + ", card " + card);
		IPEndPoint from = null;
		while (true) {
			byte[] d = udp.Receive(ref from);
			if (d.Length < 12) {
				continue;
			}
			IOTYPE type = (IOTYPE) Packet.byteArrayToInt_Little(d, 0);
			int sid = Packet.byteArrayToInt_Little(d, 4);
			byte[] data = d.Skip(12).Take(Math.Max(0, Packet.byteArrayToInt_Little(d, 8))).ToArray();
			try {
				lock (gate) {
					handle(type, sid, data, from);
				}
			} catch (Exception e) {
				log(type + " sid=" + sid + " bad message: " + e.Message);
			}
		}
	}

	private void handle(IOTYPE type, int sid, byte[] data, IPEndPoint from) {
		if (type == IOTYPE.AW_IOTYPE_USER_IPCAM_SEARCH_DEVICE) {
			send(from, type, 0, searchInfo());
			log(type + " -> " + uid + " 127.0.0.1:" + cmdPort);
			return;
		}
		if (type == IOTYPE.AW_IOTYPE_USER_IPCAM_CONNECT) {
			if (text(data, 0, 64) == uid && text(data, 64, 64) == (password ?? wifiPassword)) {
				clients[nextSid] = from;
				send(from, IOTYPE.AW_IOTYPE_USER_IPCAM_CONNECT_SUCESS, nextSid, null);
				log(type + " -> sid=" + nextSid++);
			} else {
				send(from, IOTYPE.AW_IOTYPE_USER_IPCAM_CONNECT_FAILED, 0, null);
				log(type + " uid=" + text(data, 0, 64) + " -> wrong uid or password");
			}
			return;
		}
		if (!clients.ContainsKey(sid)) {
			log(type + " sid=" + sid + " ignored: no such session");
			return;
		}
		string note = command(type, sid, data, from);
		log(type + " sid=" + sid + (note == null ? "" : " " + note));
	}

	/** a command of a connected app; returns what the log line adds */
	private string command(IOTYPE type, int sid, byte[] data, IPEndPoint from) {
		int result = hasCard() ? 0 : 1;
		switch (type) {
		case IOTYPE.AW_IOTYPE_USER_IPCAM_DISCONNECT:
			clients.Remove(sid);
			return null;
		case IOTYPE.AW_IOTYPE_USER_IPCAM_START:
		case IOTYPE.AW_IOTYPE_USER_IPCAM_STOP:
			send(from, type, sid, UNIOCtrlDefs.AW_cdr_set_cmd.combindContent(0));
			return null;
		case IOTYPE.NAT_CMD_GET_CONFIG:
			send(from, IOTYPE.NAT_CMD_GET_CONFIG_RESP, sid, netConfig());
			return string.Join(",", config) + " " + FIRMWARE;
		case IOTYPE.NAT_CMD_RECORD_ON_OFF:
			send(from, IOTYPE.NAT_CMD_RECORD_ON_OFF_RESP, sid, UNIOCtrlDefs.AW_cdr_set_cmd.combindContent(result));
			return "value=" + value(data) + " result=" + result;
		case IOTYPE.NAT_CMD_TAKE_PHOTO:
			send(from, IOTYPE.NAT_CMD_TAKE_PHOTO_RESP, sid, UNIOCtrlDefs.AW_cdr_set_cmd.combindContent(result));
			if (result == 0 && config[8] != 0) {
				int shots = config[8] == 1 ? 3 : config[8] == 2 ? 5 : 10;
				Task.Delay(shots * 400).ContinueWith(t => finishMotionPhoto(sid));
				return "result=0 motion series of " + shots;
			}
			return "result=" + result;
		case IOTYPE.NAT_CMD_CHECK_TF_CARD:
			long[] mb = capacity();
			send(from, IOTYPE.NAT_CMD_CHECK_TF_CARD_RESP, sid, build(w => { w.Write(mb[1]); w.Write(mb[0]); }));
			return "total=" + mb[0] + "MB remain=" + mb[1] + "MB";
		case IOTYPE.NAT_CMD_GET_FILE_LIST:
			List<byte[]> packets = fileList();
			for (int i = 0; i < packets.Count; i++) {
				int index = i;
				send(from, IOTYPE.NAT_CMD_GET_FILE_LIST_RESP, sid, build(w => {
					w.Write(packets.Count);
					w.Write(index);
					pad(w, packets[index], UNIOCtrlDefs.MAX_PACKET_FILE_LIST_LEN);
				}));
			}
			return packets.Count + " packets";
		case IOTYPE.NAT_CMD_GET_THUMBNAIL:
			string video = text(new UNIOCtrlDefs.AW_cdr_get_thumbnail(data).path, 0, 256);
			string thumb = Path.GetRelativePath(card, thumbOf(onCard(video)));
			int found = isOnCard(onCard(video)) && isOnCard(onCard(thumb)) ? 0 : 1;
			send(from, IOTYPE.NAT_CMD_GET_THUMBNAIL_RESP, sid, build(w => {
				pad(w, Encoding.UTF8.GetBytes(thumb), 256);
				w.Write(found);
			}));
			return video + " -> " + (found == 0 ? thumb : "file not exist");
		case IOTYPE.NAT_CMD_DELETE_FILE:
			string name = text(new UNIOCtrlDefs.AW_cdr_handle_file(data).fileName, 0, 256);
			string file = onCard(name);
			if (!isOnCard(file)) {
				return name + " not found";
			}
			File.Delete(file);
			if (File.Exists(thumbOf(file))) {
				File.Delete(thumbOf(file));
			}
			return name + " deleted";
		case IOTYPE.NAT_CMD_GET_IQPARAM:
			string iq = Path.Combine(extsd(), "iqparam.txt");
			bool has = File.Exists(iq);
			send(from, IOTYPE.NAT_CMD_GET_IQPARAM_RESP, sid, Encoding.UTF8.GetBytes(has ? File.ReadAllText(iq) : "Param is Null"));
			return has ? iq : "Param is Null";
		case IOTYPE.NAT_CMD_SET_WIFI_PWD:
			if (text(data, 0, 64) != ssid || text(data, 64, 64) != wifiPassword) {
				return "refused: wrong ssid or old password";
			}
			wifiPassword = text(data, 128, 64);
			return "ssid=" + ssid + " new password " + wifiPassword;
		case IOTYPE.NAT_CMD_TAKE_PIC_SOUND:
		case IOTYPE.NAT_CMD_START_NET_RECORD_PREVIEW:
		case IOTYPE.NAT_CMD_STOP_NET_RECORD_PREVIEW:
		case IOTYPE.NAT_CMD_NET_CONNECT_STATE:
			return "value=" + value(data);
		}
		if (!SETTINGS.TryGetValue(type, out (IOTYPE resp, int field) setting)) {
			return "unknown command";
		}
		if (type != IOTYPE.NAT_CMD_SET_SLOW_GRAPHY || result == 0) {
			config[setting.field] = value(data);
		}
		send(from, setting.resp, sid, UNIOCtrlDefs.AW_cdr_set_cmd.combindContent(type == IOTYPE.NAT_CMD_SET_SLOW_GRAPHY ? result : 0));
		return "value=" + value(data) + " config[" + setting.field + "]=" + config[setting.field];
	}

	private void finishMotionPhoto(int sid) {
		lock (gate) {
			if (clients.TryGetValue(sid, out IPEndPoint app)) {
				send(app, IOTYPE.NAT_CMD_MOTION_TAKE_PHOTO_FINISH, sid, null);
				log(IOTYPE.NAT_CMD_MOTION_TAKE_PHOTO_FINISH + " sid=" + sid);
			}
		}
	}

	/** tells every connected app, e.g. that the card went or came back */
	private void notifyAll(IOTYPE type) {
		foreach (KeyValuePair<int, IPEndPoint> app in clients) {
			send(app.Value, type, app.Key, null);
		}
		log(type + " to " + clients.Count + " apps");
	}

	private void goOffline() {
		lock (gate) {
			notifyAll(IOTYPE.AW_IOTYPE_USER_IPCAM_OFF_LINE);
			clients.Clear();
		}
	}

	private void watchCard() {
		bool had = hasCard();
		while (true) {
			Thread.Sleep(1000);
			if (hasCard() != had) {
				had = !had;
				lock (gate) {
					notifyAll(had ? IOTYPE.NAT_CMD_INSERT_TF_CARD : IOTYPE.NAT_CMD_REMOVE_TF_CARD);
				}
			}
		}
	}

	private void readConsole() {
		string line;
		while ((line = Console.ReadLine()) != null) {
			if (line.Trim() == "offline") {
				goOffline();
			}
		}
	}

	private void send(IPEndPoint to, IOTYPE type, int sid, byte[] data) {
		data = data ?? new byte[0];
		udp.Send(build(w => { w.Write((int) type); w.Write(sid); w.Write(data.Length); w.Write(data); }), to);
	}

	/************************* the card *************************/
	private string extsd() {
		return Path.Combine(card, "mnt", "extsd");
	}

	private bool hasCard() {
		return Directory.Exists(extsd());
	}

	/** a path on the card (as the app names it, /mnt/extsd/...) in the card folder */
	private string onCard(string path) {
		return Path.GetFullPath(Path.Combine(card, path.TrimStart('/')));
	}

	private bool isOnCard(string file) {
		return file.StartsWith(extsd() + "/") && File.Exists(file);
	}

	private static string thumbOf(string video) {
		return Path.Combine(Path.GetDirectoryName(video), ".thumb", Path.GetFileNameWithoutExtension(video) + ".bmp");
	}

	/** {total, remain} in MB; {0, 0} without card */
	private long[] capacity() {
		if (!hasCard()) {
			return new long[] { 0, 0 };
		}
		DriveInfo disk = new DriveInfo(extsd());
		long total = disk.TotalSize >> 20, remain = disk.AvailableFreeSpace >> 20;
		if (cardMb > 0) {
			long used = new DirectoryInfo(extsd()).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length) >> 20;
			return new long[] { Math.Min(cardMb, total), Math.Max(0, Math.Min(cardMb - used, remain)) };
		}
		return new long[] { total, remain };
	}

	/** "path:size;..." of the videos and photos, oldest first, in 992-byte pieces (whole UTF-8 characters) */
	private List<byte[]> fileList() {
		IEnumerable<FileInfo> files = new[] { "video", "photo" }.Select(d => Path.Combine(extsd(), d)).Where(Directory.Exists)
			.SelectMany(d => new DirectoryInfo(d).GetFiles()).OrderBy(f => f.LastWriteTimeUtc).ThenBy(f => f.Name);
		byte[] all = Encoding.UTF8.GetBytes(string.Join(";", files.Select(f => "/" + Path.GetRelativePath(card, f.FullName) + ":" + f.Length)));
		List<byte[]> packets = new List<byte[]>();
		int at = 0;
		do {
			int n = Math.Min(UNIOCtrlDefs.MAX_PACKET_FILE_LIST_LEN, all.Length - at);
			while (at + n < all.Length && (all[at + n] & 0xC0) == 0x80) {
				n--;
			}
			packets.Add(all.Skip(at).Take(n).ToArray());
			at += n;
		} while (at < all.Length);
		return packets;
	}

	/************************* answers (UNIOCtrlDefs' layouts, written) *************************/
	private byte[] searchInfo() {
		return build(w => {
			pad(w, Encoding.ASCII.GetBytes(uid), 64);
			pad(w, Encoding.ASCII.GetBytes("127.0.0.1"), 16);
			w.Write((short) cmdPort);
			w.Write((short) 0);
		});
	}

	private byte[] netConfig() {
		return build(w => {
			foreach (int field in config) {
				w.Write(field);
			}
			pad(w, Encoding.ASCII.GetBytes(FIRMWARE), 32);
		});
	}

	private static byte[] build(Action<BinaryWriter> write) {
		MemoryStream bytes = new MemoryStream();
		using (BinaryWriter w = new BinaryWriter(bytes)) {
			write(w);
		}
		return bytes.ToArray();
	}

	private static void pad(BinaryWriter w, byte[] bytes, int size) {
		w.Write(bytes, 0, Math.Min(bytes.Length, size));
		w.Write(new byte[Math.Max(0, size - bytes.Length)]);
	}

	private static string text(byte[] data, int index, int size) {
		return index >= data.Length ? "" : Encoding.UTF8.GetString(data, index, Math.Min(size, data.Length - index)).Split('\0')[0];
	}

	/** the int of an AW_cdr_set_cmd */
	private static int value(byte[] data) {
		return data.Length < 4 ? 0 : new UNIOCtrlDefs.AW_cdr_cmd_resp(data).value;
	}

	/************************* the card's files over HTTP *************************/
	private void serveFiles(HttpListener http) {
		while (true) {
			HttpListenerContext context = http.GetContext();
			ThreadPool.QueueUserWorkItem(c => answer(context));
		}
	}

	private void answer(HttpListenerContext context) {
		HttpListenerResponse response = context.Response;
		string path = Uri.UnescapeDataString(context.Request.RawUrl.Split('?')[0]);
		string file = onCard(path);
		try {
			if (path.TrimStart('/') == "system/build.prop") {
				byte[] prop = Encoding.ASCII.GetBytes("ro.product.model=X1Camera\nro.product.brand=stand-in\nro.build.display.id=" + FIRMWARE + "\n");
				response.OutputStream.Write(prop, 0, prop.Length);
			} else if (!isOnCard(file)) {
				response.StatusCode = 404;
			} else {
				sendFile(context, file);
			}
		} catch (Exception e) {
			log("GET " + path + ": " + e.Message);
		} finally {
			log("GET " + path + " " + response.StatusCode);
			response.Close();
		}
	}

	private static void sendFile(HttpListenerContext context, string file) {
		HttpListenerResponse response = context.Response;
		using (FileStream stream = File.OpenRead(file)) {
			long length = stream.Length, first = 0, last = length - 1;
			string range = context.Request.Headers["Range"];
			response.AddHeader("Accept-Ranges", "bytes");
			if (range != null && range.StartsWith("bytes=") && !range.Contains(',')) {
				string[] ends = range.Substring(6).Split('-');
				first = ends[0] == "" ? Math.Max(0, length - long.Parse(ends[1])) : long.Parse(ends[0]);
				last = ends[0] != "" && ends[1] != "" ? Math.Min(long.Parse(ends[1]), length - 1) : length - 1;
				if (first >= length) {
					response.StatusCode = 416;
					response.AddHeader("Content-Range", "bytes */" + length);
					return;
				}
				response.StatusCode = 206;
				response.AddHeader("Content-Range", "bytes " + first + "-" + last + "/" + length);
			}
			response.ContentLength64 = last - first + 1;
			if (context.Request.HttpMethod == "HEAD") {
				return;
			}
			stream.Seek(first, SeekOrigin.Begin);
			byte[] buffer = new byte[65536];
			for (long left = last - first + 1; left > 0; ) {
				int n = stream.Read(buffer, 0, (int) Math.Min(buffer.Length, left));
				response.OutputStream.Write(buffer, 0, n);
				left -= n;
				if (rate > 0) {
					Thread.Sleep((int) (n * 1000L / rate));
				}
			}
		}
	}

	private static void log(string line) {
		Console.WriteLine(line);
	}
}
