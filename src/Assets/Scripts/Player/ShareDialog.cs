/*
 * Drives a share dialog for the last saved photo or video. Show resets the buttons for a given
 * URL, and the click handlers then download a network file, copy the last saved file to the
 * gallery, or hand it to a social platform. Awake picks an app ID and secret from string resources
 * by matching the app name and, on Android, passes them to the social SDK config class. Every save
 * and share path reads ThreeDView.mLastFileSavePath, so it must be set before the buttons are
 * used. Downloads and the platform 32 and 13 paths run as coroutines and report progress through
 * the shared mid dialog and toasts.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class ShareDialog : MonoBehaviour
{
    public GameObject mTitleObj;
    public Button mButtonDownToPhone;
    public Button mButtonDownToGallery;
    public Button mButtonCancel;
    /// <summary>
    /// Toggling interactable on this group enables or blocks every platform button at once; Show
    /// turns it off when isOnline is true.
    /// </summary>
    public CanvasGroup mPlatformsRootObj;

    public delegate void OK();
    /// <summary>
    /// mCancel runs after OnClickCancel has hidden the dialog; when it is null, cancelling only
    /// hides the dialog.
    /// </summary>
    OK m, mCancel;
    /// <summary>
    /// Set by Show and read by DownLoadImage, so a download always uses the URL from the most
    /// recent Show.
    /// </summary>
    string mUrl;

    public GameObject mWeiXin;
    public GameObject mWeiXinCircle; 
    public GameObject mQQ;
    public GameObject mInstagram;
    public GameObject mFacebook;
    public GameObject mEmail;
    public GameObject mYoutube;

    string mAppId;
    string mAppSecret;
    string mAppName;

    void Awake()
    {
        mButtonCancel.GetComponentInChildren<Text>().text = StringRes.GetStringByName("cancel");
        mButtonDownToPhone.GetComponentInChildren<Text>().text = StringRes.GetStringByName("tex_download_local");
        mButtonDownToGallery.GetComponentInChildren<Text>().text = StringRes.GetStringByName("tex_save_gallery");
        mAppName = StringRes.GetStringByName("app_name");
        // The first matching substring wins, checked in the order shown. If the name matches none
        // of the three, mAppId and mAppSecret stay null and the null values are still passed to
        // the Android config.
        if (mAppName.Contains("XDV720"))
        {
            mAppId = StringRes.GetStringByName("appid_XDV720");
            mAppSecret = StringRes.GetStringByName("appsecret_XDV720");
        }
        else if (mAppName.Contains("Vyu360"))
        {
            mAppId = StringRes.GetStringByName("appid_Vyu360");
            mAppSecret = StringRes.GetStringByName("appsecret_Vyu360");
        } 
        else if(mAppName.Contains("MGC360"))
        {
            mAppId = StringRes.GetStringByName("appid_Magicsee360");
            mAppSecret = StringRes.GetStringByName("appsecret_Magicsee360");
        }
        Debug.LogError("mAppId: "+mAppId);
        if (Application.platform == RuntimePlatform.Android)
            InitAndroidSocialSDK();
        // Called on every platform, not only on iPhone, and it currently does nothing.
        InitIPhoneSocialSDK();
    }

    void InitAndroidSocialSDK()
    {
        // The using block disposes the Java class reference once the static config calls are done.
        using (AndroidJavaClass jc = new AndroidJavaClass("com.umeng.socialize.PlatformConfig"))
        {
            jc.CallStatic("setWeixin", mAppId, mAppSecret);
            jc.CallStatic("setSinaWeibo", "YOUR_WEIBO_APP_KEY", "YOUR_WEIBO_APP_SECRET");
            jc.CallStatic("setQQZone", "YOUR_QQ_APP_ID", "YOUR_QQ_APP_KEY");
            jc.CallStatic("setTwitter", "YOUR_TWITTER_CONSUMER_KEY", "YOUR_TWITTER_CONSUMER_SECRET");
        }
    }

    void InitIPhoneSocialSDK()
    {
    }

    /// <summary>
    /// Resets all per-show state on each call, so a dialog reused for a new file starts clean. The
    /// gallery button label and colour are restored here, which re-enables the one-time save in
    /// OnClickDownToGallery.
    /// </summary>
    public void Show(bool isOnline, string url)
    {
        mTitleObj.SetActive(false);
        mButtonDownToPhone.gameObject.SetActive(false);
        mPlatformsRootObj.interactable = true;

        gameObject.SetActive(true);
        mButtonDownToGallery.GetComponentInChildren<Text>().text = StringRes.GetStringByName("tex_save_gallery");
        mButtonDownToGallery.GetComponentInChildren<Text>().color = mButtonCancel.GetComponentInChildren<Text>().color;
        mUrl = url;
        bool isNetUrl = url.ToLower().Contains("http://");
        if (isNetUrl)
        {
            mButtonDownToPhone.gameObject.SetActive(true);
        }

        // When online, the title shows a help text chosen by URL kind, and the platform buttons
        // are disabled so that nothing can be shared from here.
        if (isOnline)
        {
            mTitleObj.SetActive(true);
            if(isNetUrl)
                mTitleObj.GetComponentInChildren<Text>().text = StringRes.GetStringByName("share_device_connecting_help");
            else
                mTitleObj.GetComponentInChildren<Text>().text = StringRes.GetStringByName("share_local_connecting_help");
            mPlatformsRootObj.interactable = false;
        }
    }

    public void OnClickCancel()
    {
        // Restores the cancel label before closing in case other code changed it while the dialog
        // was open.
        mButtonCancel.GetComponentInChildren<Text>().text = StringRes.GetStringByName("cancel");
        Close();
        if (mCancel != null)
        {
            mCancel();
        }
    }

    public void OnClicDownToPhone()
    {
        // Opens the progress dialog at 0 percent. DownLoadImage updates its title while
        // downloading and closes it on every exit path.
        UIController.GetInstance().mMidDialog.Show(string.Format(StringRes.GetStringByName("file_downloading_in_progress"), 0), 20);
        StartCoroutine(DownLoadImage());
    }

    IEnumerator DownLoadImage()
    {
        if (mUrl != null)
        {
            string downloadPath = CCGlobal.MEDIA_DIR + mUrl.Substring(mUrl.LastIndexOf('/'));
            // An existing file of that name counts as already downloaded, and a success toast is
            // shown without fetching.
            if (File.Exists(downloadPath))
            {
                Toast.getInstance().Show(StringRes.GetStringByName("file_download_success"));
            }
            else
            {
                Debug.Log("Download " + mUrl + " to " + downloadPath);
                using (WWW www = new WWW(mUrl))
                {
                    // Polls every 0.1 s. For example, progress 0.37 shows as 37 in the dialog
                    // title.
                    while (!www.isDone)
                    {
                        UIController.GetInstance().mMidDialog.SetTitle(string.Format(StringRes.GetStringByName("file_downloading_in_progress"), (int)(www.progress*100)));
                        yield return new WaitForSeconds(0.1f);
                    }
                    // The bytes are written and the dialog is closed only when the error is empty.
                    // On failure the dialog stays open so the user can retry or cancel.
                    if (string.IsNullOrEmpty(www.error))
                    {
                        Toast.getInstance().Show(StringRes.GetStringByName("file_download_success"));
                        File.WriteAllBytes(downloadPath, www.bytes);
                        Close();
                    }
                    else
                    {
                        Toast.getInstance().Show(StringRes.GetStringByName("file_download_fail"));
                    }
                }
            }
        }
        UIController.GetInstance().mMidDialog.Close();
    }

    public void OnClickDownToGallery()
    {
        string saveText = StringRes.GetStringByName("tex_save_gallery");
        // The button label works as a one-shot flag. The first click relabels it as saved and
        // greys it out, and later clicks return early until Show resets the label.
        if (mButtonDownToGallery.GetComponentInChildren<Text>().text == saveText)
        {
            mButtonDownToGallery.GetComponentInChildren<Text>().text = StringRes.GetStringByName("saved");
            mButtonDownToGallery.GetComponentInChildren<Text>().color = Color.gray;
        }
        else
        {
            return;
        }

        if (ThreeDView.mLastFileSavePath != null)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                Debug.Log(ThreeDView.mLastFileSavePath);
                UIController.GetInstance().mThreeDView.SaveToGallery(ThreeDView.mLastFileSavePath, true, true);
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // On iPhone, a VR_-prefixed file next to the original is a transcoded copy. For
                // example, /docs/a.mp4 is checked as /docs/VR_a.mp4.
                string flieDir = Path.GetDirectoryName(ThreeDView.mLastFileSavePath);
                string flieName = Path.GetFileName(ThreeDView.mLastFileSavePath);
                string flieVRName = flieDir + "/VR_" + flieName;
                Debug.LogError("flieVRName = "+ flieVRName);
                if (File.Exists(flieVRName))
                {
                    FileInfo fi = new FileInfo(flieVRName);
                    // A non-empty copy replaces the global save path and so is the file sent to
                    // the album. An empty one is deleted, and the original path is saved instead.
                    if (fi.Length != 0)
                    {
                        Debug.LogError("File is already Transecode");
                        ThreeDView.mLastFileSavePath = flieVRName;
                        Toast.getInstance().Show(StringRes.GetStringByName("transcode_succ"));
                    }
                    else
                    {
                        File.Delete(flieVRName);
                    }
                }
                PiMessage.SaveTextureToAlbum(ThreeDView.mLastFileSavePath, false);
            }
            // Shown whenever a save path exists, whatever the platform branch.
            Toast.getInstance().Show(StringRes.GetStringByName("tex_has_save"));
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Switches which platform buttons are visible for VR versus normal media. Facebook is visible
    /// in both modes.
    /// </summary>
    public void SetPlatformShow(bool isVR)
    {
        if (isVR)
        {
            mWeiXin.SetActive(false);
            mWeiXinCircle.SetActive(false);
            mQQ.SetActive(false);
            mInstagram.SetActive(false);
            mFacebook.SetActive(true);
            mYoutube.SetActive(true);
            mEmail.SetActive(false);
        }
        else
        {
            mWeiXin.SetActive(true);
            mWeiXinCircle.SetActive(true);
            mQQ.SetActive(true);
            mInstagram.SetActive(true);
            mFacebook.SetActive(true);
            mYoutube.SetActive(false);
            mEmail.SetActive(true);
        }
    }

    public void CloseYoutubeShow()
    {
        mYoutube.SetActive(false);
    }

    /// <summary>
    /// Order matters: the transcoding check must finish first, because it can set cancelRecord or
    /// change the file to share. The file is then saved to the gallery, with short waits around the
    /// save, before any external app is started.
    /// </summary>
    public IEnumerator SaveMediaToGallery(int platform)
    {
        yield return StartCoroutine(UIController.GetInstance().mShowPhotosView.CheckToTranseCode());
        if (ThreeDView.cancelRecord)
        {
            Close();
            Debug.LogError("Cancel Record");
            yield break;
        }

        UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("file_opt_share"), 2);
        yield return new WaitForSeconds(0.5f);
        UIController.GetInstance().mThreeDView.SaveToGallery(ThreeDView.mLastFileSavePath, false, false);
        yield return new WaitForSeconds(0.5f);
        // Opens the app with package com.google.android.youtube if a launch intent exists.
        // Otherwise it starts the home screen instead.
        if (platform == 32)
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject packageManager = activity.Call<AndroidJavaObject>("getPackageManager");
            AndroidJavaObject launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", "com.google.android.youtube");//设置需要跳转应用的包名       
            if (launchIntent == null)
            {

                AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", "android.intent.action.MAIN");
                intent.Call<AndroidJavaObject>("setFlags", 0x10000000);
                intent.Call<AndroidJavaObject>("addCategory", "android.intent.category.HOME");
                PiMessage.mCurrentActivity.Call("startActivity", intent);
            }
            else
            {
                launchIntent.Call<AndroidJavaObject>("setFlags", 0x10000000);
                launchIntent.Call<AndroidJavaObject>("addCategory", "android.intent.category.HOME");
                PiMessage.mCurrentActivity.Call("startActivity", launchIntent);
            }
        }

        if (platform == 13)
        {
            string filePath = null;
            // Prefers a copy of the same file name under the external storage directory when one
            // exists. Otherwise it falls back to the saved path.
            string galleryPath = CCGlobal.ExternalStorageDirectory + Path.GetFileName(ThreeDView.mLastFileSavePath);
            if (!File.Exists(galleryPath))
            {
                filePath = ThreeDView.mLastFileSavePath;
            }
            else
            {
                filePath = galleryPath;
            }
            AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", "android.intent.action.MAIN");
            intent.Call<AndroidJavaObject>("setAction", "android.intent.action.SEND");
            AndroidJavaObject fileObj = new AndroidJavaObject("java.io.File", filePath);
            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            AndroidJavaObject uri = uriClass.CallStatic<AndroidJavaObject>("fromFile", fileObj);
            intent.Call<AndroidJavaObject>("putExtra", "android.intent.extra.STREAM", uri);
            intent.Call<AndroidJavaObject>("putExtra", "android.intent.extra.TEXT", "text"); 
            intent.Call<AndroidJavaObject>("putExtra", "android.intent.extra.TITLE", "title");
            intent.Call<AndroidJavaObject>("putExtra", "android.intent.extra.SUBJECT", "subject");
            intent.Call<AndroidJavaObject>("setType", filePath.EndsWith(".jpg") ? "image/*" : "video/*");

            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            // Wraps the SEND intent in a system chooser titled "share to: ", so the user picks the
            // receiving app.
            AndroidJavaObject shareIntent = intentClass.CallStatic<AndroidJavaObject>("createChooser", intent, "share to: ");

            PiMessage.mCurrentActivity.Call("startActivity", shareIntent);//"调用系统分享界面,启动intent"
        }
        yield return null;
    }

    public void OnClickPlatformButton(int platform)
    {
        string shareText = null;
        Debug.LogError("platform: "+platform);
        
        // Platforms 32 and 13 go through the gallery and intent coroutine rather than
        // Social.DirectShare. A failed CheckMediaSize stops the share before anything is saved.
        if ((platform == 32 || platform == 13))
        {
            if (!UIController.GetInstance().mShowPhotosView.CheckMediaSize()) return;
            StartCoroutine(SaveMediaToGallery(platform));
            return;
        }
        else if (platform == 5)
        {
            // Platform 5 sends the app name as share text. Every other platform sends null text.
            shareText = StringRes.GetStringByName("app_name");
        }
        // The platform number is cast directly to SHARE_MEDIA. The callback closes the dialog on
        // success or cancel, and on any other status it only logs the error, so the dialog stays
        // open.
        Social.DirectShare((SHARE_MEDIA)platform, shareText, ThreeDView.mLastFileSavePath,
        delegate (SHARE_MEDIA p, int stCode, string errorMsg)
        {
            if (stCode == Social.SUCCESS)
            {
                // Invoke schedules Close by name through Unity's invoke mechanism instead of
                // calling it from inside the callback.
                Invoke("Close", 0);
                Debug.Log("share success!");
            }
            else if (stCode == Social.CANCEL)
            {
                Invoke("Close", 0);
                Debug.Log("share cancel!");
            }
            else
            {
                Debug.LogError("share error platform:" + platform + " error:" + errorMsg);
            }
        });
    }
}
