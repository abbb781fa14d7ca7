/*
 * Bridges the app to platform services. On iOS and desktop it calls entry points of the native
 * "ipcamera" library, and on Android it makes Java calls through AndroidJavaObject. Awake stores
 * the Android activity in a static field, and the Android branch of getCurrentSSID uses that
 * field, so this component must have awoken first. The disk-space helpers use native calls on
 * iPhone and StatFs on the external storage path on Android. On any other platform they return
 * long.MaxValue.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;

public class PiMessage : MonoBehaviour
{
	public const string dllName = "ipcamera";
	/// <summary>
	/// Set only in Awake on Android; on other platforms it stays null.
	/// </summary>
	public static AndroidJavaObject mCurrentActivity;

	/// <summary>
	/// Returns a pointer to an ANSI string; getCurrentSSID turns it into a managed string.
	/// </summary>
	[DllImport(dllName, EntryPoint = "GetWindowsSSID")]
	static extern IntPtr GetWindowsSSID();

	[DllImport(dllName, EntryPoint = "SaveTextureToAlbum")]
	public static extern void SaveTextureToAlbum (string path, bool isOnekey);

	[DllImport(dllName, EntryPoint = "JumpToFacebookApp")]
	public static extern void JumpToFacebookApp ();
		
	[DllImport(dllName, EntryPoint = "JumpToYoutubeApp")]
	public static extern void JumpToYoutubeApp ();

	/// <summary>
	/// Returns a raw pointer that the caller must marshal into a string.
	/// </summary>
	[DllImport(dllName, EntryPoint = "CurIOSLang")]
	public static extern IntPtr CurIOSLang();

	[DllImport(dllName, EntryPoint = "TotalDiskSpace")]
	public static extern long TotalDiskSpace();

	[DllImport(dllName, EntryPoint = "FreeDiskSpace")]
	public static extern long FreeDiskSpace();

	void Awake()
	{
		if (Application.platform == RuntimePlatform.Android) 
		{
			using (AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				mCurrentActivity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
			}
		}
	}
	
	public static string getCurrentSSID()
	{
		string ssid = string.Empty;
		// Windows, iPhone and macOS share the native call; any platform not listed here or below
		// returns an empty string.
		if (Application.platform == RuntimePlatform.WindowsEditor ||
			Application.platform == RuntimePlatform.WindowsPlayer ||
			Application.platform == RuntimePlatform.IPhonePlayer ||
			Application.platform == RuntimePlatform.OSXPlayer ||
			Application.platform == RuntimePlatform.OSXEditor)
		{
			ssid = Marshal.PtrToStringAnsi(GetWindowsSSID());
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			// Needs mCurrentActivity from Awake.
			AndroidJavaObject wifiManager = mCurrentActivity.Call<AndroidJavaObject>("getSystemService", "wifi");
			AndroidJavaObject connectionInfo = wifiManager.Call<AndroidJavaObject>("getConnectionInfo");
			// With no connection info the result stays empty.
			if (connectionInfo != null)
			{
				ssid = connectionInfo.Call<string>("getSSID");
				if (ssid == null)
				{
					ssid = string.Empty;
				}
				else
				{
					// Android wraps the SSID in double quotes, so "\"HomeNet\"" becomes "HomeNet".
					ssid = ssid.Trim('"');
				}
			}
		}
		return ssid;
	}

	public static int GetAndroidAPILevel()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass versionClass = new AndroidJavaClass("android.os.Build$VERSION"))
			{
				return versionClass.GetStatic<int>("SDK_INT");
			}
		}
		// Off Android a fixed 16 is returned.
		return 16;
	}

	public static long GetTotalDiskSpace()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			return TotalDiskSpace();
		}
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass environmentClass = new AndroidJavaClass("android.os.Environment"))
			{
				string path = environmentClass.CallStatic<AndroidJavaObject>("getExternalStorageDirectory").Call<string>("getPath");
				AndroidJavaObject statFs = new AndroidJavaObject("android.os.StatFs", path);
				// From API 18 the long getters are used; older levels use the int getters.
				if (GetAndroidAPILevel() >= 18)
				{
					long blockSizeLong = statFs.Call<long>("getBlockSizeLong");
					long blockCountLong = statFs.Call<long>("getBlockCountLong");
					return blockSizeLong * blockCountLong;
				}
				int blockSize = statFs.Call<int>("getBlockSize");
				int blockCount = statFs.Call<int>("getBlockCount");
				// Casting before multiplying avoids int overflow: 4096 bytes times 1,000,000
				// blocks is 4,096,000,000, above int's 2,147,483,647.
				return (long)blockSize * blockCount;
			}
		}
		// On any other platform the largest long is returned instead of a measured size.
		return long.MaxValue;
	}

	/// <summary>
	/// Same platform split and API-level split as GetTotalDiskSpace, but multiplies by the
	/// available blocks instead of the total block count.
	/// </summary>
	public static long GetFreeDiskSpace()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			return FreeDiskSpace();
		}
		if (Application.platform == RuntimePlatform.Android)
		{
			using (AndroidJavaClass environmentClass = new AndroidJavaClass("android.os.Environment"))
			{
				string path = environmentClass.CallStatic<AndroidJavaObject>("getExternalStorageDirectory").Call<string>("getPath");
				AndroidJavaObject statFs = new AndroidJavaObject("android.os.StatFs", path);
				if (GetAndroidAPILevel() >= 18)
				{
					long blockSizeLong = statFs.Call<long>("getBlockSizeLong");
					long availableBlocksLong = statFs.Call<long>("getAvailableBlocksLong");
					return blockSizeLong * availableBlocksLong;
				}
				int blockSize = statFs.Call<int>("getBlockSize");
				int availableBlocks = statFs.Call<int>("getAvailableBlocks");
				// The long cast again keeps the product from overflowing int.
				return (long)blockSize * availableBlocks;
			}
		}
		// The largest long is also returned here for any platform not handled above.
		return long.MaxValue;
	}
}
