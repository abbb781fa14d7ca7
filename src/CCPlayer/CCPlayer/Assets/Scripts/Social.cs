/*
 * Shares an image to a social platform on Android and reports the outcome through a C# callback.
 * DirectShare starts a coroutine on the UIController instance, because this static class cannot
 * run coroutines itself. The coroutine checks that the image exists and may first save or
 * re-render it. It then asks the Java side to share, passing a proxy listener that turns the Java
 * callbacks into ShareDelegate calls with a platform value and a status code. PostResponse is a
 * separate helper that parses a JSON reply into four public fields.
 */
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// Java share results are turned into these values by casting the Java enum's ordinal, so the order
/// here must match the order of that Java enum.
/// </summary>
public enum SHARE_MEDIA{
	FACEBOOK,
	WEIXIN,
	WEIXIN_CIRCLE,
	WEIXIN_FAVORITE
}

public class PostResponse {
	public string content;
	public int status;
	public string pic;
	public string url;
	/// <summary>
	/// Returns null if JsonUtility throws, after logging the exception, so callers must check for
	/// null before reading any field.
	/// </summary>
	public static PostResponse CreateFromJSON(string jsonString) {
		PostResponse result = null;
		try
		{
			result = JsonUtility.FromJson<PostResponse>(jsonString);
		}
		catch (Exception exp)
		{
			Debug.LogError(exp);
		}
		return result;
	}
}

public class Social{
	/// <summary>
	/// Status codes handed to ShareDelegate: 200 for success and 100 for cancel; the error paths
	/// pass 0 together with a message.
	/// </summary>
	public const int SUCCESS = 200;
	public const int CANCEL = 100;

	//授权回调
	public delegate void AuthDelegate(SHARE_MEDIA platform , int stCode , string usid , string token);
	//分享回调
	public delegate void ShareDelegate(SHARE_MEDIA platform , int stCode , string errorMsg );

	/// <summary>
	/// Proxy that implements the Java listener interface named in the base call, so Java invokes
	/// onResult, onError and onCancel by method name. Each one converts the Java platform to
	/// SHARE_MEDIA via its ordinal and forwards a status code only when a delegate was supplied.
	/// </summary>
	private class AndroidShareListener : AndroidJavaProxy{
		private ShareDelegate shareDelegate;
		public AndroidShareListener (ShareDelegate Delegate) : base ("com.umeng.socialize.UMShareListener"){
			shareDelegate = Delegate;
		}

		public void onResult(AndroidJavaObject platform){
			Debug.Log("onResult platform:" + platform);
			if ( shareDelegate != null )
				shareDelegate((SHARE_MEDIA)platform.Call<int>("ordinal"),SUCCESS,string.Empty);
		}

		public void onError(AndroidJavaObject platform , AndroidJavaObject t){
			Debug.LogError("onError platform:" + platform + " message:" + t.Call<string>("getMessage"));
			if ( shareDelegate != null )
				shareDelegate((SHARE_MEDIA)platform.Call<int>("ordinal"),0,t.Call<string>("getMessage"));
		}

		public void onCancel(AndroidJavaObject platform){
			Debug.Log("onCancel platform:" + platform);
			if ( shareDelegate != null )
				shareDelegate((SHARE_MEDIA)platform.Call<int>("ordinal"),CANCEL,string.Empty);
		}
	}

	/// <summary>
	/// Unity's current Android activity, read once when the class is first used; Run and the share
	/// call both depend on it.
	/// </summary>
	private static AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");

	private delegate void Action ();

	private static string  appKey						= null;

	private static AuthDelegate authDelegate            = null;
	private static ShareDelegate  shareDelegate  		=  null;

	/// <summary>
	/// The callback is optional; when it is null, results are only logged.
	/// </summary>
	public static void DirectShare( SHARE_MEDIA platform , string text , string imagePath , ShareDelegate callback = null){
		UIController.GetInstance().StartCoroutine (IEAndroidDirectShare (platform, text, imagePath , callback ));
	}

	public static IEnumerator IEAndroidDirectShare (SHARE_MEDIA platform ,string  text, string imagePath , ShareDelegate callback = null){
		// A missing file ends the coroutine without calling the callback, so callers get no
		// failure notice in this case.
		if (!System.IO.File.Exists (imagePath)) {
			Debug.LogError ("Share Failed! Image not found!");
			yield break;
		}
        Debug.LogWarning("Warning1 " + imagePath);
        // For FACEBOOK the image is also saved to the gallery and a toast is shown, then the share
        // below still goes ahead with the original path.
        if (platform == SHARE_MEDIA.FACEBOOK)
        {
            UIController.GetInstance().mThreeDView.SaveToGallery(imagePath, false, false);
            Toast.getInstance().Show(StringRes.GetStringByName("share_3d_media_operate"));
        }
        if (platform == SHARE_MEDIA.WEIXIN || platform == SHARE_MEDIA.WEIXIN_CIRCLE || platform == SHARE_MEDIA.WEIXIN_FAVORITE)
        {
            // For the three WEIXIN values, the image is re-rendered as shareTex.jpg in the same
            // folder. Yielding on the nested coroutine makes sure saving has finished before
            // mLastFileSavePath is read as the new path.
            yield return new WaitForEndOfFrame();
            string imageNewPath = System.IO.Path.GetDirectoryName(imagePath);
            yield return UIController.GetInstance().StartCoroutine(UIController.GetInstance().mThreeDView.SaveTexture(ThreeDView.ThreeDType.TDT_SHOW_PHOTO,"shareTex.jpg", imageNewPath, 1000, 0));
            imagePath = ThreeDView.mLastFileSavePath;
        }

        imagePath = "file://"+imagePath;
		try{
			// The Java call is posted to the Android UI thread. The listener wraps the caller's
			// delegate, so success, error and cancel are all reported through it.
			Run( () => {
				AndroidShareListener listener = new AndroidShareListener(callback);
				AndroidJavaObject umen = new AndroidJavaObject ("com.umeng.socialize.ShareAction",activity);
				AndroidJavaObject jc = new AndroidJavaClass("com.pi.xdv360n.Social");
                jc.CallStatic("directShare", activity, (int)platform, text, null, imagePath, listener);
            });
        }
        catch (AndroidJavaException exp)
        {
            Debug.LogError(exp.Message);
            if (callback != null)
                callback(platform, 0, exp.Message);
        }
        yield return null;
    }

    /// <summary>
    /// Wraps the action in an AndroidJavaRunnable and hands it to the activity's runOnUiThread.
    /// </summary>
    static void Run(Action action)
    {
        activity.Call("runOnUiThread", new AndroidJavaRunnable(action));
    }

	/// <summary>
	/// Static and marked with MonoPInvokeCallback so it can serve as a native callback under AOT.
	/// It forwards to authDelegate only when that field is set; ShareCallback below does the same
	/// for shareDelegate.
	/// </summary>
	[AOT.MonoPInvokeCallback(typeof(AuthDelegate))]
	private static void AuthCallback(SHARE_MEDIA platform , int stCode,string usid ,string token){
		if ( authDelegate != null ) {
			authDelegate ( platform , stCode , usid ,token);
		}
	}	

	[AOT.MonoPInvokeCallback(typeof(ShareDelegate))]
	private static void ShareCallback(SHARE_MEDIA platform , int stCode,string errorMsg){
		if ( shareDelegate != null ) {
			shareDelegate ( platform , stCode , errorMsg);
		}
	}
}
