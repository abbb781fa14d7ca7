/*
 * Declares the P/Invoke entry points of the native library "ipcamera". The IntPtr results point
 * into native memory that callers read and write with Marshal, as UNTool does with the stream
 * state.
 */
using System;
using System.Runtime.InteropServices;

/**
 * The native camera SDK (libipcamera): net client, live stream state, player frames and the MP4 recorder.
 */
public static class UNJni {
	[DllImport("ipcamera")] public static extern void UnityInitNetClient();
	[DllImport("ipcamera")] public static extern IntPtr UnityGetVideoStreamState();
	[DllImport("ipcamera")] public static extern IntPtr UnityGetUnityFrameInfo();
	[DllImport("ipcamera")] public static extern void UnitySetCurrentRecordFrameNumber(int frameNumber);
	/// <summary>
	/// The path is marshalled as a null-terminated ANSI string.
	/// </summary>
	[DllImport("ipcamera")] public static extern int StartRecord([MarshalAs(UnmanagedType.LPStr)] string path, int width, int height, float frameRate, int bitRate);
	[DllImport("ipcamera")] public static extern void RecordFrame(IntPtr data);
	[DllImport("ipcamera")] public static extern void StopRecord();
	[DllImport("ipcamera")] public static extern int UnityGetCurrentFrameNumber();
}
