/**
 * A camera: its Wi-Fi, identity and session, the card's capacity and the configuration it reported.
 */
public class X1Device {
	/// <summary>
	/// The camera's Wi-Fi network name. The password below also serves as the connect password
	/// through getPassword.
	/// </summary>
	private string ssid;
	private string ssidpwd;
	private string uid;
	private string ip;
	/// <summary>
	/// Set to -1 until setSid stores a session. Commands such as SettingView's are sent with this
	/// value as their sid.
	/// </summary>
	private int sid = -1;
	private int state;
	private int dev_type;
	/// <summary>
	/// Starts as an empty string, so the getter gives "" rather than null until a version is set.
	/// </summary>
	private string firmware_version = string.Empty;
	/// <summary>
	/// The card's total and remaining capacity, kept as long.
	/// </summary>
	private long total;
	private long remain;

	/// <summary>
	/// The camera's settings as raw ints, in the camera's own codes. For example,
	/// SettingView.handleDialogCallback stores a new recording quality here before it sends the
	/// value to the camera.
	/// </summary>
	private int record_switch;
	private int record_quality;
	private int record_duration;
	private int record_delay_tm;
	private int record_sound;
	private int slowgraphy;
	private int slow_record_video_size;
	private int take_photo;
	private int photo_quality;
	private int capture_time;
	private int capture_auto;
	private int capture_notion;
	private int exposure;
	private int white_balance;
	private int image_rotation;
	private int led_freq;
	private int led_on_off;
	private int screen_sleep;
	private int language;
	private int watermark;

	/// <summary>
	/// Only the Wi-Fi details and uid are set here. The sid stays -1 and all other numbers stay 0
	/// until their setters run.
	/// </summary>
	public X1Device(string ssid, string ssidpwd, string uid) {
		this.ssid = ssid;
		this.ssidpwd = ssidpwd;
		this.uid = uid;
	}

	public string getSsid() { return ssid; }
	public string getSsidpwd() { return ssidpwd; }
	public void setSsidpwd(string v) { ssidpwd = v; }
	/** the camera takes its Wi-Fi password to connect */
	public string getPassword() { return ssidpwd; }
	public string getUid() { return uid; }
	public void setUid(string v) { uid = v; }
	public void setIp(string v) { ip = v; }
	public int getSid() { return sid; }
	public void setSid(int v) { sid = v; }
	public void setState(int v) { state = v; }
	public void setDev_type(int v) { dev_type = v; }
	public string getFirmware_version() { return firmware_version; }
	public void setFirmware_version(string v) { firmware_version = v; }
	public long getTotal() { return total; }
	public void setTotal(long v) { total = v; }
	public long getRemain() { return remain; }
	public void setRemain(long v) { remain = v; }

	public int getRecord_switch() { return record_switch; }
	public void setRecord_switch(int v) { record_switch = v; }
	public int getRecord_quality() { return record_quality; }
	public void setRecord_quality(int v) { record_quality = v; }
	public int getRecord_duration() { return record_duration; }
	public void setRecord_duration(int v) { record_duration = v; }
	public int getRecord_delay_tm() { return record_delay_tm; }
	public void setRecord_delay_tm(int v) { record_delay_tm = v; }
	public void setRecord_sound(int v) { record_sound = v; }
	public int getSlowgraphy() { return slowgraphy; }
	public void setSlowgraphy(int v) { slowgraphy = v; }
	public int getSlow_record_video_size() { return slow_record_video_size; }
	public void setSlow_record_video_size(int v) { slow_record_video_size = v; }
	public int getTake_photo() { return take_photo; }
	public void setTake_photo(int v) { take_photo = v; }
	public int getPhoto_quality() { return photo_quality; }
	public void setPhoto_quality(int v) { photo_quality = v; }
	public int getCapture_time() { return capture_time; }
	public void setCapture_time(int v) { capture_time = v; }
	public int getCapture_auto() { return capture_auto; }
	public void setCapture_auto(int v) { capture_auto = v; }
	public int getCapture_notion() { return capture_notion; }
	public void setCapture_notion(int v) { capture_notion = v; }
	public void setExposure(int v) { exposure = v; }
	public void setWhite_balance(int v) { white_balance = v; }
	public void setImage_rotation(int v) { image_rotation = v; }
	public void setLed_freq(int v) { led_freq = v; }
	public void setLed_on_off(int v) { led_on_off = v; }
	public void setScreen_sleep(int v) { screen_sleep = v; }
	public void setLanguage(int v) { language = v; }
	public void setWatermark(int v) { watermark = v; }

	/// <summary>
	/// Shows identity and session only, leaving out the password and every setting.
	/// </summary>
	public override string ToString() {
		return "X1Device [ssid=" + ssid + ", uid=" + uid + ", ip=" + ip + ", sid=" + sid + ", state=" + state
			+ ", firmware_version=" + firmware_version + "]";
	}
}
