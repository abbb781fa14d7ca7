/*
 * Defines fixed-layout binary records exchanged with a recording device as byte arrays. Some
 * nested classes parse a received array in their constructor and read little-endian numbers
 * through Packet helpers at hard-coded offsets. Others build an outgoing payload with a static
 * combindContent, whose buffer length comes from getTotalSize. Text fields are fixed-size byte
 * arrays padded with NULs, which toString trims before printing. Every constructor expects the
 * input array to be at least as long as its own layout, because Array.Copy throws on a short
 * source.
 */
using System;
using System.Text;

public class UNIOCtrlDefs {

	public const string UID_TAG = "uid";
	public const string PWD_TAG = "password";
	/// <summary>
	/// Sets the length of AW_cdr_get_file_list.filelist, and so how many bytes after that record's
	/// 8-byte header are copied.
	/// </summary>
	public const int MAX_PACKET_FILE_LIST_LEN = 992;


	/// <summary>
	/// An 84-byte record: 64 UID bytes, then 16 IP bytes, then two 2-byte shorts (64 + 16 + 2 + 2 =
	/// 84).
	/// </summary>
	public class LanSearchInfo {
		//		size 84
		public byte[] UID = new byte[64];
		//String
		public byte[] IP = new byte[16];
		//String
		public short port;
		public short reserved2;

		/// <summary>
		/// The index selects one record from an array of consecutive 84-byte records. For example,
		/// index 2 puts UID at 168, IP at 232 and port at 248; Array.Copy throws if result ends
		/// before that record does.
		/// </summary>
		public LanSearchInfo(byte[] result,int index) {
			Array.Copy(result, index* getTotalSize(), UID, 0, UID.Length);
			Array.Copy(result, index* getTotalSize() + UID.Length, IP, 0, IP.Length);
			port = Packet.byteArrayToShort_Little(result, index* getTotalSize() + UID.Length + IP.Length);
		}
		public static int getTotalSize() {
			return 84;
		}
		public string toString() {
			// Both text fields are read as ASCII, and Trim removes the NUL padding at either end.
			String uid = Encoding.ASCII.GetString(UID).Trim('\0');
			String ip = Encoding.ASCII.GetString(IP).Trim('\0');
			return "LanSearchInfo [UID=" + uid + ", IP=" + ip + ", port=" + port + "]";
		}
	}

	public class AW_cdr_tf_capacity {
		public long total;			//bytes
		public long remain;			//bytes
		/// <summary>
		/// A 16-byte layout with remain at offset 0 and total at offset 8, the reverse of the order
		/// in which the fields are declared.
		/// </summary>
		public AW_cdr_tf_capacity(byte[] result) {
			remain = Packet.byteArrayToLong_Little(result,0);
			total = Packet.byteArrayToLong_Little(result,8);
		}
		public string toString() {
			return new StringBuilder().Append("AW_cdr_tf_capacity [remain=").Append(remain).Append(", total=").Append(total).Append("]").ToString();
		}
	}


	public class AW_cdr_set_cmd {
		public int value;
		public AW_cdr_set_cmd() {
		}
		public static int getTotalSize() {
			return 4;
		}
		/// <summary>
		/// Returns Packet's 4-byte encoding of value, the size that getTotalSize reports.
		/// </summary>
		public static byte[] combindContent(int value) {
			return Packet.intToByteArray_Little(value);
		}
	}

	public class AW_cdr_net_config {
		/** 视频录制质量 0:1080p_fps30;	1:720p_fps30;	2:720p_fps60;	3:VGA_fps30	*/
		public int record_quality;
		/** 视频录制分段时长（min）0:关闭;	1:1mins;	2:3mins;	3:5mins */
		public int record_duration;
		/**延时录影参数（on,20fps,1080p_30frame_length=100ms），0:1s;	1:5s;	2:10s;	3:30s	*/
		public int record_delayp;
		/** 慢动作*2参数（on,60fps,720p_60frame_length=16.67ms）0:on;	1:off	*/
		public int record_slowp;
		/** 录音 0:on;	1:off	*/
		public int record_sound;

		/** 摄像头质量 0:1080p;	1:720p	*/
		public int photo_quality;
		/** 定时拍照周期档位  0:off;	1:3s;	2:5;	3:7;	4:10	*/
		public int photo_timetakephotos;
		/** 自动拍照周期档位 0:off;	1:7;	2:10;	3:15	*/
		public int photo_automatictakephotos;
		/** 动态拍照 0:off;	1:on	*/
		public int photo_motiontakephotos;

		/** 曝光值 0:high;	1:mid;	2:low	*/
		public int exposure;
		/** 白平衡 0:left;  1:no_set;  2:open door;  3:in car	*/
		public int white_balance;
		/** 图像角度 0:0°;	1:180°	*/
		public int image_rotation;
		/** 频率 0:50;	1:60;	2:off	*/
		public int led_freq;
		/** 录影中LED灯 0:on;	1:off	*/
		public int led_on_off;
		/** 屏显时间 0:always;	1:1min;	2:2mins;	3:3mins;	4:5mins	*/
		public int screen_sleep;
		/** 1/on; 0/off 开机录影 */
		public int record_switch;
		/** 1/on; 0/off 开机慢动作录影 */
		public int slow_record_switch;
		/** 0/中文简体; 1/繁体; 2/英文; 3/日文; 4/法语 */
		public int language;
		/** 1/on; 0/off 时间水印 */
		public int watermark;
		/** 产品机型/厂商类型 0/X1-4k; 3/X1-DV */
		public int dev_type;
		/** 固件版本 */
		public byte[] firmware_version = new byte[32];

		/// <summary>
		/// Each setting sits in a 4-byte slot, but only the first two bytes of each slot are read
		/// with the short helper. Because index += 4 advances before each read, the slots are read
		/// at 0, 4, 8 and on up to 76 for dev_type, the twentieth field; result must hold at least
		/// 112 bytes.
		/// </summary>
		public AW_cdr_net_config(byte[] result) {
			int index = 0;
			record_quality = Packet.byteArrayToShort_Little(result, index);
			record_duration = Packet.byteArrayToShort_Little(result, index += 4);
			record_delayp = Packet.byteArrayToShort_Little(result, index += 4);
			record_slowp = Packet.byteArrayToShort_Little(result, index += 4);
			record_sound = Packet.byteArrayToShort_Little(result, index += 4);

			photo_quality = Packet.byteArrayToShort_Little(result, index += 4);
			photo_timetakephotos = Packet.byteArrayToShort_Little(result, index += 4);
			photo_automatictakephotos = Packet.byteArrayToShort_Little(result, index += 4);
			photo_motiontakephotos = Packet.byteArrayToShort_Little(result, index += 4);

			exposure = Packet.byteArrayToShort_Little(result, index += 4);
			white_balance = Packet.byteArrayToShort_Little(result, index += 4);
			image_rotation = Packet.byteArrayToShort_Little(result, index += 4);
			led_freq = Packet.byteArrayToShort_Little(result, index += 4);
			led_on_off = Packet.byteArrayToShort_Little(result, index += 4);
			screen_sleep = Packet.byteArrayToShort_Little(result, index += 4);
			record_switch = Packet.byteArrayToShort_Little(result, index += 4);
			slow_record_switch = Packet.byteArrayToShort_Little(result, index += 4);
			language = Packet.byteArrayToShort_Little(result, index += 4);
			watermark = Packet.byteArrayToShort_Little(result, index += 4);
			dev_type = Packet.byteArrayToShort_Little(result, index += 4);
			// Index is still 76 after the last read, so the 32 firmware bytes are copied from
			// offset 80.
			Array.Copy(result, index + 4, firmware_version, 0, firmware_version.Length);
		}
		public string toString() {
			// The firmware text is decoded as UTF-8 and its NUL padding is trimmed.
			string tmp = System.Text.Encoding.UTF8.GetString (firmware_version).Trim('\0');

			return new StringBuilder().Append("AW_cdr_net_config [record_quality=").Append(record_quality)
				.Append(", record_duration=").Append(record_duration)
					.Append(", record_delayp=").Append(record_delayp)
					.Append(", record_slowp=").Append(record_slowp)
					.Append(", mute=").Append(record_sound)
					.Append(", photo_quality=").Append(photo_quality)
					.Append(", photo_timetakephotos=").Append(photo_timetakephotos)
					.Append(", photo_automatictakephotos=").Append(photo_automatictakephotos)
					.Append(", photo_motiontakephotos=").Append(photo_motiontakephotos)
					.Append(", exposure=").Append(exposure)
					.Append(", white_balance=").Append(white_balance)
					.Append(", image_rotation=").Append(image_rotation)
					.Append(", led_freq=").Append(led_freq)
					.Append(", led_on_off=").Append(led_on_off)
					.Append(", screen_sleep=").Append(screen_sleep)
					.Append(", record_switch=").Append(record_switch)
					.Append(", slow_record_switch=").Append(slow_record_switch)
					.Append(", language=").Append(language)
					.Append(", watermark=").Append(watermark)
					.Append(", dev_type=").Append(dev_type)
					.Append(", firmware_version=").Append(tmp).Append("]").ToString();
		}
	}
	public class AW_cdr_cmd_resp {
		public int value;
		public AW_cdr_cmd_resp(byte[] result) {
			// Only the first two bytes of the response are read.
			value = Packet.byteArrayToShort_Little(result, 0);
		}
		public string toString() {
			return new StringBuilder().Append("AW_cdr_set_cmd_resp [value=").Append(value).Append("]").ToString();
		}
	}

	/// <summary>
	/// Nine 4-byte ints in struct tm order, 36 bytes in all.
	/// </summary>
	public class AW_cdr_set_time {
		public int tm_sec;
		public int tm_min;
		public int tm_hour;
		public int tm_mday;
		public int tm_mon;
		public int tm_year;
		public int tm_wday;
		public int tm_yday;
		public int tm_isdst;
		public AW_cdr_set_time() {
		}
		public static int getTotalSize() {
			return 4 * 9;
		}
		/// <summary>
		/// The six given values go into the slots at offsets 0 to 20 in seconds-first order, and
		/// wday, yday and isdst are written as 0. Values are copied without adjustment, so any
		/// offset the device expects for year or month has to be applied by the caller.
		/// </summary>
		public static byte[] combindContent(int year, int month, int day, int hour,
		                                    int min, int sec) {
			byte[] data = new byte[getTotalSize()];

			//tm_sec
			Array.Copy(Packet.intToByteArray_Little(sec), 0, data, 0, 4);
			//tm_min
			Array.Copy(Packet.intToByteArray_Little(min), 0, data, 4, 4);
			//tm_hour
			Array.Copy(Packet.intToByteArray_Little(hour), 0, data, 8, 4);
			//tm_mday
			Array.Copy(Packet.intToByteArray_Little(day), 0, data, 12, 4);
			//tm_mon
			Array.Copy(Packet.intToByteArray_Little(month), 0, data, 16, 4);
			//tm_year   year - 1900
			Array.Copy(Packet.intToByteArray_Little(year), 0, data, 20, 4);
			//tm_wday
			Array.Copy(Packet.intToByteArray_Little(0), 0, data, 24, 4);
			//tm_yday
			Array.Copy(Packet.intToByteArray_Little(0), 0, data, 28, 4);
			//tm_isdst
			Array.Copy(Packet.intToByteArray_Little(0), 0, data, 32, 4);
			return data;
		}
	}

	/**
 	* 根据文件类型传入不同参数 
 	* av_cdr: filetype：0 所有文件 ; 1视频文件  ;2图片    
 	* av_hls_mp4: indesc 为相对v_mp4_1目录路径 
 	*/
	public class AW_cdr_get_file_list {
		/// <summary>
		/// The count and the start index each take a 4-byte slot, but only their first two bytes
		/// are read; the name bytes follow from offset 8.
		/// </summary>
		public int totalCnt;	//File Total Numbers	快速回放最多1000个文件
		public int currentIndex;		//当前结构体所含文件起始下标
		public byte[] filelist = new byte[MAX_PACKET_FILE_LIST_LEN];		//文件列表字符串，每个文件名以\0结尾，可共（992/20）=49个

		public AW_cdr_get_file_list(byte[] result) {
			totalCnt = Packet.byteArrayToShort_Little(result, 0);
			currentIndex = Packet.byteArrayToShort_Little(result, 4);
			Array.Copy(result, 8, filelist, 0, filelist.Length);
		}
		public string toString() {
			// Trim strips only leading and trailing NULs, so the terminators between file names
			// stay inside the printed string.
			String tmp = Encoding.UTF8.GetString (filelist).Trim('\0');
			return new StringBuilder("AW_cdr_get_file_list [totalCnt=").Append(totalCnt)
				.Append(", currentIndex=").Append(currentIndex)
					.Append(", filelist=").Append(tmp).Append("]").ToString();
		}
	}

	public class AW_cdr_get_thumbnail {
		
		/** result,0 other error; 1 file not exist; 2 file is not jpg */
		public int result;
		/** 路径,相对v_cdr目录 */
		public byte[] path = new byte[256];

		/// <summary>
		/// The incoming layout is 256 path bytes followed by an int result at offset 256, 260 bytes
		/// in all.
		/// </summary>
		public AW_cdr_get_thumbnail(byte[] resultArr) {
			Array.Copy(resultArr, 0, path, 0, 256);
			result = Packet.byteArrayToInt_Little(resultArr, 256);
		}
		public static int getTotalSize() {
			return 256+4;
		}
		/// <summary>
		/// The path is copied to offset 0 of a zeroed 260-byte buffer, so shorter paths are
		/// NUL-padded and the result slot stays zero. A path longer than 260 bytes makes Array.Copy
		/// throw.
		/// </summary>
		public static byte[] combindContent(byte[] path) {
			byte[] data = new byte[getTotalSize()];

			Array.Copy(path, 0, data, 0, path.Length);
			return data;
		}
	}

	public class AW_cdr_file_trans {

		public byte[] url = new byte[512];

		public AW_cdr_file_trans(byte[] result) {
			// The url is read from offset 308 for 512 bytes, so result must be at least 820 bytes
			// long.
			Array.Copy(result, 308, url, 0, url.Length);
		}
	}
	public class AW_cdr_handle_file {

		/** 源文件路径 */
		public byte[] fileName = new byte[256];

		public AW_cdr_handle_file(byte[] result) {
			Array.Copy(result, 0, fileName, 0, 256);
		}
		public static int getTotalSize() {
			return 256;
		}
		/// <summary>
		/// Copies filename into a zeroed 256-byte buffer; a longer name makes Array.Copy throw.
		/// </summary>
		public static byte[] combindContent(byte[] filename) {
			byte[] data = new byte[getTotalSize()];

			Array.Copy(filename, 0, data, 0, filename.Length);
			return data;
		}
	}

	public class AW_cdr_wifi_setting {

		public AW_cdr_wifi_setting(){

		}
		public static int getTotalSize() {
			return 64*3;
		}
		/// <summary>
		/// Three 64-byte slots at 0, 64 and 128. An ssid or oldPwd longer than 64 bytes spills into
		/// the next slot, where the following copy overwrites it, and a newPwd longer than 64 bytes
		/// throws.
		/// </summary>
		public static byte[] combindContent(byte[] ssid,byte[] oldPwd,byte[] newPwd) {
			byte[] data = new byte[getTotalSize()];
			Array.Copy(ssid, 0, data, 0, ssid.Length);
			Array.Copy(oldPwd, 0, data, 64, oldPwd.Length);
			Array.Copy(newPwd, 0, data, 128, newPwd.Length);
			return data;
		}
	}

}
