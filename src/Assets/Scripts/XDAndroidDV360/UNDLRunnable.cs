/*
 * Downloads one file through an Android Java downloader and reports its status to a
 * UNDLRunnableListener. UNDLFile carries the name, URL, target directory, expected size and
 * progress. The run coroutine checks the file, starts the Java download into a temporary file,
 * then polls a message code every half second. Java callbacks arrive through the
 * AndroidDownloadListener proxy and write progress and a final status into that code; the
 * completion callback also clears the client, which ends the poll. The temporary file is then
 * renamed or deleted, and the final code goes to the listener.
 */
using System;
using System.IO;
using System.Net;
using System.ComponentModel;
using UnityEngine;
using System.Collections;

public class UNDLFile {
	
	private string name;
	private string url;
	private string path;

	/// <summary>
	/// A fraction from 0 to 1, written by the progress callbacks.
	/// </summary>
	private float progress;
	/// <summary>
	/// The divisor for Java progress; the three-argument constructor leaves it at 0.
	/// </summary>
	private long file_size;
	public UNDLFile(string name, string url, string path){
		this.name = name;
		this.url = url;
		this.path = path;
		this.file_size = 0;
	}
	public UNDLFile(string name, string url, string path, long file_size){
		this.name = name;
		this.url = url;
		this.path = path;
		this.file_size = file_size;
	}
	public string getName(){
		return name;
	}
	public void setName(string name){
		this.name = name;
	}
	public string getUrl(){
		return url;
	}
	public void setUrl(string url){
		this.url = url;
	}
	public string getPath(){
		return path;
	}
	public void setPath(string path){
		this.path = path;
	}
	public float getProgress(){
		return progress;
	}
	public void setProgress(float progress){
		this.progress = progress;
	}
	public long getFile_size(){
		return file_size;
	}
	public void setFile_size(long file_size){
		this.file_size = file_size;
	}
}
public class UNDLRunnable  {

	private UNDLFile dlFile;

	private float dlProgress;

	public string dlError = string.Empty;

	private UNDLRunnableListener runnableListener;

	private static WebClient mClient;

	/// <summary>
	/// Static, so every instance shares one client: run assigns it, the completion callback clears
	/// it, and cancelDownload and the poll loop read it.
	/// </summary>
	private static AndroidJavaObject mAndroidDLClient;

	/// <summary>
	/// 0 means nothing is pending. Callbacks set a progress code or a final success, fail or cancel
	/// code, and run reads it.
	/// </summary>
	private int mMessage = 0;
	public UNDLRunnable (UNDLFile file, UNDLRunnableListener listener){
		dlFile = file;
		runnableListener = listener;
	}

	public UNDLFile getDlFile(){
		return dlFile;
	}

	/// <summary>
	/// Only asks the Java client to cancel and does nothing when no client is held. Run's loop
	/// still ends only when onComplete clears the client.
	/// </summary>
	public void cancelDownload(){
		Debug.Log ("cancelDownload() name = " + dlFile.getName());
		AndroidJavaObject client = mAndroidDLClient;
		if (client != null) {
			client.Call("CancelDownload");
		}
	}


	public IEnumerator run() {
		Debug.Log ("UnRunnel run!");
		// Each failed check sets dlError, reports TAG_DOWNLOAD_FAIL if a listener exists, and ends
		// the coroutine before any directory or file work is done.
		if (dlFile == null) {
			dlError = "dlFile == null!";
			if(runnableListener != null){
				Debug.LogError("**********dlFile null");
				runnableListener.downloadRtn(UNDLTool.TAG_DOWNLOAD_FAIL, this);
			}
			yield break;
		}
		
		if (string.IsNullOrEmpty(dlFile.getPath())) {
			dlError = "dlFile==null!";
			if(runnableListener != null){
				Debug.LogError("**********下载地址是否为空");
				runnableListener.downloadRtn(UNDLTool.TAG_DOWNLOAD_FAIL, this);
			}
			yield break;
		}

		if (String.IsNullOrEmpty (dlFile.getUrl())) {
			dlError = "dlFile url is null!";
			if(runnableListener != null){
				Debug.LogError("**********URL链接是否为空");
				runnableListener.downloadRtn(UNDLTool.TAG_DOWNLOAD_FAIL, this);
			}
			yield break;
		}
		if (String.IsNullOrEmpty (dlFile.getName())) {
			dlError = "dlFile name is null!";
			if(runnableListener != null){
				Debug.LogError("**********name是否为空");
				runnableListener.downloadRtn(UNDLTool.TAG_DOWNLOAD_FAIL, this);
			}
			yield break;
		}

		string path = dlFile.getPath ();
		if (!Directory.Exists (path)) {
			Directory.CreateDirectory(path);
		}

		if(runnableListener != null){
			runnableListener.downloadRtn(UNDLTool.TAG_DOWNLOAD_START, this);
		}


		//新Android方法

		string fileName = dlFile.getPath () + "/" + dlFile.getName ();
		Debug.Log ("dadaada ANDROIDDOWNLOAD RUN ->" + dlFile.getName ());
		mAndroidDLClient = new AndroidJavaObject("com.pi.xdv360.androiddownload.AndroidDL");
		AndroidDownloadListener listener = new AndroidDownloadListener ();
		listener.setContext(this);
		mAndroidDLClient.Call ("SetListener", listener);
		// The download writes to the final name plus _DLTMP, so an existing file under the final
		// name stays in place unless the download succeeds.
		mAndroidDLClient.Call ("StartDownload", dlFile.getUrl(), fileName+"_DLTMP");
		while (true) {
			if (mAndroidDLClient == null) {
				Debug.LogFormat("**********  mAndroidDLClient== null: BREAK:  name:{0}  mMessage:{1}",dlFile.getName(),mMessage);
				break;
			}
			// Forwards progress, then resets the code to 0 only if it still holds the progress
			// code, so a final code written by a callback in between is kept.
			if (mMessage == UNDLTool.TAG_DOWNLOAD_PROGRESS) {
				runnableListener.downloadRtn (UNDLTool.TAG_DOWNLOAD_PROGRESS, this);
				System.Threading.Interlocked.CompareExchange (ref mMessage, 0, UNDLTool.TAG_DOWNLOAD_PROGRESS);
			}
			yield return new WaitForSeconds(0.5f);
		}

			// On success the temporary file replaces any existing file of the final name; on any
			// other code it is deleted.
			if (File.Exists(fileName+"_DLTMP")) {
				
				if (mMessage == UNDLTool.TAG_DOWNLOAD_SUCCESS) {
					if (File.Exists(fileName)) {
						File.Delete(fileName);
					}
					File.Move(fileName+"_DLTMP", fileName);
				}else{
					File.Delete(fileName+"_DLTMP");
				}
				
			}
			runnableListener.downloadRtn (mMessage, this);
	}


	public void DownloadFileCompletedCallback(object sender, AsyncCompletedEventArgs e) {
		mClient.Dispose ();
		mClient = null;
		if (e.Error != null) {
			dlError = e.Error.ToString();
			mMessage = UNDLTool.TAG_DOWNLOAD_FAIL;
		} else if(e.Cancelled){
			mMessage = UNDLTool.TAG_DOWNLOAD_CANCEL;
		}else{
			mMessage = UNDLTool.TAG_DOWNLOAD_SUCCESS;
		}
	}
	
	/// <summary>
	/// Converts a percentage to a fraction, for example 45 to 0.45. It sets the progress code only
	/// when nothing is pending, so a final code is never overwritten.
	/// </summary>
	private void DownloadProgressChangedCallback(object sender, DownloadProgressChangedEventArgs e) {
		dlProgress = e.ProgressPercentage / 100F;
		dlFile.setProgress(dlProgress);
		if (mMessage == 0) {
			mMessage = UNDLTool.TAG_DOWNLOAD_PROGRESS;
		}
	}


	//新Android download回调接口 start -------------------------
	private void AndroidDLCompletedCallback(bool isCancelled, string error) {
		Debug.Log ("androidDL complete");
		// A non-empty error takes priority, so an erroring cancelled download reports FAIL.
		if (!String.IsNullOrEmpty (error)) {//error
			mMessage = UNDLTool.TAG_DOWNLOAD_FAIL;
			Debug.LogFormat("********** TAG_DOWNLOAD_FAIL mAndroidClientNull: {0} mMessage:{1} name:{2}",mAndroidDLClient ==null,mMessage,dlFile.getName());
		} else if(isCancelled){//cancel
			mMessage = UNDLTool.TAG_DOWNLOAD_CANCEL;
			Debug.LogFormat("********** TAG_DOWNLOAD_CANCEL mMessage:{0} name:{1}",mMessage,dlFile.getName());
		}else{//success
			mMessage = UNDLTool.TAG_DOWNLOAD_SUCCESS;
			Debug.LogFormat("********** TAG_DOWNLOAD_SUCCESS mAndroidClientNull:{0} mMessage:{1} name:{2}",mAndroidDLClient ==null,mMessage,dlFile.getName());
		}
		// Clearing the client is what ends run's poll loop, and it comes after mMessage is set so
		// that run then reads the final code.
		mAndroidDLClient = null;
	}
	
	public void AndroidDLProgressChangeCallback(float progress) {
		Debug.Log ("UNDLRunnable -> progress: " + progress + "   -> mMessage:" + mMessage);
		dlProgress = progress;
		dlFile.setProgress(progress);
		// The progress code is set only when mMessage is 0, which keeps an earlier final code
		// intact.
		if (mMessage == 0) {
			mMessage = UNDLTool.TAG_DOWNLOAD_PROGRESS;
		}
	}	
	/// <summary>
	/// Proxies the Java listener interface to an UNDLRunnable. setContext must be called before any
	/// callback arrives, because both callbacks dereference context.
	/// </summary>
	public class AndroidDownloadListener : AndroidJavaProxy{
		private UNDLRunnable context = null;
		public AndroidDownloadListener() : base ("com.pi.xdv360.androiddownload.DownloadListener"){

		}
		public void setContext(UNDLRunnable context){
			this.context = context;
		}
		public void onComplete(bool isCancelled, string error){
			context.AndroidDLCompletedCallback (isCancelled,error);
			Debug.LogFormat("androidDL complete -> error:{0} name:{1} mMessage:{2}",String.IsNullOrEmpty(error)?"no error":error,context.dlFile.getName (),context.mMessage);
		}
		public void onProgressChanged(long dlbytes){
			// For example, 2,500,000 of 10,000,000 bytes gives 0.25. With file_size 0 the float
			// division gives infinity, or NaN at 0 bytes, instead of throwing.
			float progress = (float)dlbytes / (float)context.dlFile.getFile_size();
			Debug.LogFormat ("AndroidDownloadListener -> dlbytes:{0} onProgress:{1} name:{2}",dlbytes, progress, context.dlFile.getName());
			context.AndroidDLProgressChangeCallback (progress);
		}

		//新Android download回调接口 end ------------------------		
	}

}
