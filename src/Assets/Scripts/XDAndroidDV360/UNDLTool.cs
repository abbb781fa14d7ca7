/*
 * Runs a queue of file downloads one at a time inside a Unity scene and reports each file's
 * outcome to a single callback listener. downloadFile wraps a file in a runnable that receives
 * this instance as its listener, appends it to the list, and starts a coroutine for the head of
 * the list when nothing is running. The runnable reports back through downloadRtn with a tag.
 * Every tag except start and progress clears the current runnable, removes it, notifies the
 * listener and then starts the next queued file, so the list drains in insertion order.
 */
using UnityEngine;
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;

public class UNDLTool : MonoBehaviour,UNDLRunnableListener {

	/// <summary>
	/// Tag values passed to downloadRtn; any other value takes the exception path.
	/// </summary>
	public const int TAG_DOWNLOAD_SUCCESS = 100;
	public const int TAG_DOWNLOAD_CANCEL = 101;
	public const int TAG_DOWNLOAD_FAIL = 102;
	public const int TAG_DOWNLOAD_START = 103;
	public const int TAG_DOWNLOAD_PROGRESS = 104;
	
	
	/// <summary>
	/// Set in Awake, so getInstance returns null until this component has awakened.
	/// </summary>
	private static UNDLTool instance;

	/// <summary>
	/// Non-null while a coroutine is running; downloadFile starts a new coroutine only when this is
	/// null.
	/// </summary>
	private UNDLRunnable currentDLRunnable;

	private UNDLToolCallbackListener callbackListener;

	/// <summary>
	/// Pending and running downloads in order; the running one stays at index 0 until its terminal
	/// callback removes it.
	/// </summary>
	private List<UNDLRunnable> runnables = new List<UNDLRunnable>();

	void Awake(){
		instance = this;
		// Routes WebRequest.Create calls for the "http" prefix through HttpRequestCreator.
		WebRequest.RegisterPrefix("http",new HttpRequestCreator());
	}

	public static UNDLTool getInstance(){
		return instance;
	}

	public void setCallbackListener(UNDLToolCallbackListener listener){
		callbackListener = listener;
	}

	public void downloadFile(UNDLFile dlFile){
		Debug.LogFormat ("downloadFile-> name:{0} count:{1}",dlFile.getName(),runnables.Count);

		// A file whose name is already queued or running is ignored and only logged.
		if (!checkExistDownloadFile (dlFile)) {
			UNDLRunnable newRunnable = new UNDLRunnable(dlFile, this);
			runnables.Add (newRunnable);
			if (currentDLRunnable == null) {
				StartDownload ();
			} else {            
				Debug.Log ("*****currentDLRunnable exist, just add to DLlist -> " + currentDLRunnable.getDlFile().getName());
			}
		} else {
			Debug.LogFormat ("*****File already in DLlist -> name:{0} count:{1}",dlFile.getName(),runnables.Count);
		}
	}

	private void StartDownload () {
		Debug.LogFormat("startDL -> name:{0} runnables:{1}",currentDLRunnable==null?"null":currentDLRunnable.getDlFile().getName(),runnables.Count);
				if (runnables.Count > 0) {
					// Always takes the head of the list, which the terminal callbacks keep current
					// by removing the finished runnable first.
					currentDLRunnable = runnables[0];
					StartCoroutine(runnables[0].run());
				}
	}

	/// <summary>
	/// Asks every queued runnable to cancel, then empties the list; currentDLRunnable is not reset
	/// here.
	/// </summary>
	public void CancelDownload(){
		for (int i=0;i<runnables.Count;i++){
			runnables[i].cancelDownload();
		}
		runnables.Clear ();
	}

	/// <summary>
	/// Logs the queued names and the current one, then empties the list without asking any runnable
	/// to cancel.
	/// </summary>
	public void SetDownLoadState() {
		Debug.Log ("***setIsCancleDownLoad(): counts:" + runnables.Count);
		string names = string.Empty;
		for (int i=0;i<runnables.Count;i++){
			names += runnables[i].getDlFile().getName();
			names += "\n";
		}
		Debug.Log (names);
		if (currentDLRunnable != null) {
			Debug.Log ("*****currenctRunnable ->" + currentDLRunnable.getDlFile().getName());
		}
		runnables.Clear ();
	}

	private bool checkExistDownloadFile(UNDLFile dlFile){
		bool exist = false;
		int size = runnables.Count;
		// An empty list short-circuits to false.
		if (size <= 0) {
			exist = false;
			return exist;
		}
		for (int i = 0; i < size; i++) {
			UNDLRunnable runnable = runnables[i];
			// Duplicates are matched by name only.
			if (dlFile.getName() == runnable.getDlFile().getName()) {
				exist = true;
				break;
			}
		}
		return exist;
	}

	public void downloadRtn(int tag, UNDLRunnable runnable) {
		switch (tag) {
		case TAG_DOWNLOAD_START:
			callbackDLStart(runnable);
			break;
		case TAG_DOWNLOAD_SUCCESS:
			callbackDLSuccess(runnable);
			break;
		case TAG_DOWNLOAD_CANCEL:
			callbackDLCancel(runnable);
			break;
		case TAG_DOWNLOAD_FAIL:
			callbackDLFail(runnable);
			break;
		case TAG_DOWNLOAD_PROGRESS:
			callbackDLProgress(runnable);
			break;
		default:
			callbackDLException(runnable);
			break;
		}
	}
	

	private void callbackDLStart(UNDLRunnable runnable) {
				if (callbackListener != null) {
					callbackListener.downloadStartRtn(runnable.getDlFile().getName());
				}
	}
	private void callbackDLCancel(UNDLRunnable runnable) {
				Debug.Log("callbackDLCancel() name="+runnable.getDlFile().getName()+"  runnable:"+runnables.Count);
				currentDLRunnable = null;
				runnables.Remove(runnable);
				if (callbackListener != null) {
					callbackListener.downloadCancelRtn(runnable.getDlFile().getName());
				}
				StartDownload();
	}
	private void callbackDLSuccess(UNDLRunnable runnable) {
				Debug.Log("callbackDLSuccess() name=<color=green>"+runnable.getDlFile().getName()+"</color>  runnable:"+runnables.Count);
				currentDLRunnable = null;
				runnables.Remove(runnable);
				if (callbackListener != null) {
					// With two files queued, the first success leaves a count of 1 and only
					// downloadSuccessRtn fires; the second leaves 0, so downloadallSuccess fires
					// before that file's downloadSuccessRtn.
					if (runnables.Count == 0) {
						callbackListener.downloadallSuccess(runnable.getDlFile().getName());
					}
					callbackListener.downloadSuccessRtn(runnable.getDlFile().getName());
				}
				StartDownload();
	}
	private void callbackDLFail(UNDLRunnable runnable) {
				currentDLRunnable = null;
				runnables.Remove(runnable);
				if (callbackListener != null) {
					callbackListener.downloadFailRtn(runnable.getDlFile().getName(),runnable.dlError);
				}
				StartDownload();
	}
	private void callbackDLProgress(UNDLRunnable runnable) {
				if (callbackListener != null) {
					callbackListener.downloadProgressRtn(runnable.getDlFile().getName(),
					                                     runnable.getDlFile().getProgress());
				}
	}
	private void callbackDLException(UNDLRunnable runnable) {
				Debug.LogError("callbackDLException() name:"+runnable.getDlFile().getName()+" error:"+runnable.dlError+"  runnable:"+runnables.Count);
				currentDLRunnable = null;
				runnables.Remove(runnable);
				if (callbackListener != null) {
					callbackListener.downloadExceptionRtn(runnable.getDlFile().getName());
				}
				StartDownload();
	}

	public class HttpRequestCreator : IWebRequestCreate {
		public WebRequest Create(Uri uri) {
			// Builds the HttpWebRequest for the given URI.
			return WebRequest.CreateHttp(uri);
		}
	}
}
