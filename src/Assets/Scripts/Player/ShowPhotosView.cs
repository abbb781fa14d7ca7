using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.IO;
using UnityEngine.Experimental.Networking;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

public class ShowPhotosView : MonoBehaviour {

    public int mCurrnetIndex;
    public Text mIndexText;
    public Text mTitle;
    public Dropdown mShowModeDropdown;
    public GameObject mUIObj;
    public Toggle mGravityToggle;
    public Toggle mCamDevDirToggle;
    public GameObject mSaveTexButtonObj;
    public GameObject mVideoToGalleryButtonObj;

    public GameObject mUploadMedia;


    public GameObject mVideoTransCoding;

    private Vector3 mMouseButtonDownPos;
    public  ShareDialog mShareDialog;

    private string[] mNames;
    public string[] mUrls;
    private ThreeDView.ThreeDType mThreeDType;

    public VideoView mVideoView;

    [Range(0.5f, 2f)]
    public float transCodeScale = 1f;

    public static IMediaPlayerCtrlBase mMediaPlayerCtrl;

    public static bool IsPlayingStreamingFile;

    public ImageView mImageView;

    public Sprite mShareSptire;
    public Image mSaveButtonImage;

    public Sprite spriteLeft;
    public Sprite spriteRight;
    public Sprite spriteBoth;

    static bool isFirstIn = true;
    static bool isOnEnabel = false;

    private static bool isFirstSave = true;
    private static byte[] arrByte = new byte[32];

    void Awake () {
        if (Application.isMobilePlatform) {
            mSaveButtonImage.sprite = mShareSptire;
        } else {
            for (int i = 0; i < mShowModeDropdown.options.Count; i++) {
                if (int.Parse (mShowModeDropdown.options[i].text) == (int) ThreeDView.ShowModeType.SMT_ONE_EYE_PANO) {
                    mShowModeDropdown.options.RemoveAt (i);
                    break;
                }
            }

        }

    }

    // Init UI.
    public void Open(ThreeDView.ThreeDType threedType, string[] names, string[] urls, int index, bool isStreamingFile) {
        mNames = names;
        mUrls = urls;
        mThreeDType = threedType;
        IsPlayingStreamingFile = isStreamingFile;

        SetCurrnetIndex (index);
        gameObject.SetActive(true);
    }

    void ChangeUIImage (ThreeDView.ShowModeType showModeType) {
        Debug.LogError (showModeType);
        if (showModeType == ThreeDView.ShowModeType.SMT_SINGLE_Left) {
            mShowModeDropdown.options[7].image = spriteLeft;
            mShowModeDropdown.options[7].text = "7";
        } else if (showModeType == ThreeDView.ShowModeType.SMT_SINGLE_Right) {
            mShowModeDropdown.options[7].image = spriteRight;
            mShowModeDropdown.options[7].text = "8";
            mShowModeDropdown.value = 7;
        } else {
            mShowModeDropdown.options[7].image = spriteBoth;
            mShowModeDropdown.options[7].text = "7";
        }
    }

    void SetShowModeDropdownValue(ThreeDView.ShowModeType showModeType) {
        ChangeUIImage (showModeType);
        for (int i = 0; i < mShowModeDropdown.options.Count; i++) {
            if (int.Parse(mShowModeDropdown.options[i].text) == (int)showModeType) {
                mShowModeDropdown.value = i;
            }
        }
        if((int)showModeType > (int)ThreeDView.ShowModeType.SMT_SINGLE_Left){
            showModeType --;
        }
        if(showModeType == ThreeDView.ShowModeType.SMT_SINGLE_Left){
            mShowModeDropdown.captionImage.sprite = mShowModeDropdown.options[7].image;
        }
    }

    void OnEnable(){
        Debug.Log("ShowPhotosView OnEnable()");

        AVProMediaPlayerCtrl.onError = OnVideoError;

        Screen.orientation = ScreenOrientation.AutoRotation;

        mVideoView.gameObject.SetActive(false);
        mImageView.gameObject.SetActive(false);

        mShareDialog.gameObject.SetActive(false);
        mUploadMedia.gameObject.SetActive(false);
        mShowModeDropdown.Hide();

        SetShowModeDropdownValue (UIController.GetInstance ().mThreeDView.mShowModeType);
        UIController.GetInstance().mThreeDView.SetGravityAndCamDirToggle(mGravityToggle, mCamDevDirToggle);

        if (mShowModeDropdown.value == (int)ThreeDView.ShowModeType.SMT_FISHEYE) {
            if (!Application.isMobilePlatform) {
                mSaveTexButtonObj.SetActive(false);
            } else {
                if (mThreeDType == ThreeDView.ThreeDType.TDT_SHOW_PHOTO) {
                    mSaveTexButtonObj.SetActive (true);
                } else {
                    mSaveTexButtonObj.SetActive (false);
                }
            }
        } else {
            if (!Application.isMobilePlatform) {
                mSaveTexButtonObj.SetActive (true);
            } else {
                if (mThreeDType == ThreeDView.ThreeDType.TDT_SHOW_PHOTO) {
                    mSaveTexButtonObj.SetActive (true);
                } else {
                    mSaveTexButtonObj.SetActive (false);
                }
            }
        }
        if (Application.isMobilePlatform) {
            if (mThreeDType == ThreeDView.ThreeDType.TDT_SHOW_VIDEO) {
                mSaveTexButtonObj.SetActive (true);
                Debug.LogError ("mSaveTexButtonObj.SetActive(true)");
            }
        }

        if (mThreeDType == ThreeDView.ThreeDType.TDT_SHOW_PHOTO) {
            UIController.GetInstance().mThreeDView.Open(mThreeDType,true);
            StartCoroutine(mImageView.OpenPhoto(mUrls[mCurrnetIndex]));
            mVideoToGalleryButtonObj.SetActive(false);
        } else {
            OpenVideo (false);
        }

        if (mUrls[mCurrnetIndex].ToLower().Contains("http://")) {
            mUploadMedia.gameObject.SetActive (false);
            if (Application.isMobilePlatform) {
                mSaveTexButtonObj.SetActive (false);
            } else {
                mSaveTexButtonObj.SetActive (true);
            }
        } else {
            mUploadMedia.SetActive (true);
        }

        Debug.LogError("mUrls[mCurrnetIndex]" + mUrls[mCurrnetIndex]);
        Debug.LogError(ThreeDView.mLastFileSavePath);

        PreRenderManager.Instance.UpdateUV(UIController.GetInstance().mGetExif.GetUVInfo(mUrls[mCurrnetIndex].ToLower()));
    }

    public void OpenVideo(bool forceSoftware) {
        if (Application.isMobilePlatform) {
            if (IsPlayingStreamingFile) {
                mVideoToGalleryButtonObj.SetActive (false);
            } else {
                mVideoToGalleryButtonObj.SetActive (false);
            }
        } else {
            mVideoToGalleryButtonObj.SetActive (false);
        }

        string path = mUrls[mCurrnetIndex];

        if (forceSoftware) {
            mMediaPlayerCtrl = GetComponent<IjkMediaPlayerCtrl>();
        } else {
            mMediaPlayerCtrl = GetMediaPlayerCtrl (path);
        }

        UIController.GetInstance().mThreeDView.Open(mThreeDType, false);

        Debug.LogError("mMediaPlayerCtrl: " + mMediaPlayerCtrl );

        mVideoView.Open();

        mMediaPlayerCtrl.Init();
        mMediaPlayerCtrl.Load(path);
    }

    void OnDisable(){
        QualitySettings.masterTextureLimit = 0;
        if(UIController.GetInstance().mThreeDView){
            UIController.GetInstance().mThreeDView.Close();
        }
        if(mImageView){
            mImageView.DestroyTexture();
        }
        if (mThreeDType == ThreeDView.ThreeDType.TDT_SHOW_VIDEO) {
            mMediaPlayerCtrl.Stop();
            mMediaPlayerCtrl.UnLoad();
        }
    }

    void Update() {
        if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject() && !EventSystem.current.IsPointerOverGameObject(0)) {
            mMouseButtonDownPos = Input.mousePosition;
        } else if (Input.GetMouseButtonUp(0)) {
            if (IsInvoking("OpenUIObj")) {
                CancelInvoke("OpenUIObj");
            } else {
                if (!EventSystem.current.IsPointerOverGameObject()) {
                    if ((Input.mousePosition - mMouseButtonDownPos).sqrMagnitude < 100) {
                        Invoke("OpenUIObj", 0.25f);
                    }
                }
            }
            mMouseButtonDownPos = Vector3.zero;
        }
    }

    void OpenUIObj() {
        if (mUIObj.activeSelf) {
            mUIObj.SetActive(false);
        } else {
            mUIObj.SetActive(true);
            mShowModeDropdown.Hide();
            GetComponent<Animation>().Play();
        }
    }

    // Button.
    public void OnClickBack() {
        PlayerPrefs.SetInt("MediaSize", 0);

        if (!CCGlobal.DefaultUV.Equals(string.Empty)) {
            PreRenderManager.Instance.UpdateUV(CCGlobal.DefaultUV);
            Debug.LogError("Update Default UV!");
        }

        UIController.GetInstance().OpenMainView();
    }

    void SetCurrnetIndex(int index) {
        mCurrnetIndex = index;
        if (mCurrnetIndex > mUrls.Length - 1) {
            mCurrnetIndex = 0;
        }
        if (mCurrnetIndex < 0) {
            mCurrnetIndex = mUrls.Length - 1;
        }
        mTitle.text = mNames[mCurrnetIndex];
        mIndexText.text = string.Format("{0:D}/{1:D}", mCurrnetIndex + 1, mNames.Length);
    }

    // Button.
    public void OpenNextPhoto() {
        SetCurrnetIndex(++mCurrnetIndex);
        StartCoroutine(mImageView.OpenPhoto(mUrls[mCurrnetIndex]));
    }

    // Button.
    public void OpenLastPhoto() {
        SetCurrnetIndex(--mCurrnetIndex);
        StartCoroutine(mImageView.OpenPhoto(mUrls[mCurrnetIndex]));
    }

    // Dropdown.
    public void OnShowModeChange(int v) {
        Debug.LogError("OnShowModeChange" + v);
        if(v == (int)ThreeDView.ShowModeType.SMT_SINGLE_Left || v == (int)ThreeDView.ShowModeType.SMT_SINGLE_Right)
        {
            if(CCGlobal.isLastExitVR)
            {
                CCGlobal.isLastExitVR = false;
                return;
            }
        }
        CCGlobal.isLastExitVR = false;

        if(UIController.GetInstance().mThreeDView.mShowModeType == ThreeDView.ShowModeType.SMT_SINGLE_Left || UIController.GetInstance().mThreeDView.mShowModeType == ThreeDView.ShowModeType.SMT_SINGLE_Right){
            if(!isFirstIn){
                mShowModeDropdown.options[7].image = spriteBoth;    
                mShowModeDropdown.options[7].text = "7";          
            }
        }
        isFirstIn = false;

        if (UIController.GetInstance().mThreeDView.mShowModeType != ThreeDView.ShowModeType.SMT_SINGLE_Left && UIController.GetInstance().mThreeDView.mShowModeType != ThreeDView.ShowModeType.SMT_SINGLE_Right) {
            if (v == (int)ThreeDView.ShowModeType.SMT_SINGLE_Left) {
                ChangeUIImage (ThreeDView.ShowModeType.SMT_SINGLE_Left);
                mShowModeDropdown.captionImage.sprite = mShowModeDropdown.options[7].image;
            }
        }

        if (mThreeDType == ThreeDView.ThreeDType.TDT_SHOW_PHOTO) {
            mSaveTexButtonObj.SetActive (true);
        } else {
            mSaveTexButtonObj.SetActive (false);
        }

        if (mUrls[mCurrnetIndex].ToLower().Contains("http://")) {
            mUploadMedia.gameObject.SetActive (false);
        } else {
            mUploadMedia.SetActive (true);
        }

        if (int.Parse(mShowModeDropdown.options[v].text) == 0) {
            SetShowModeDropdownValue(UIController.GetInstance().mThreeDView.mShowModeType);
            UIController.GetInstance().mThreeDView.SetGravityAndCamDirToggle(mGravityToggle, mCamDevDirToggle);
        } else {
            if (int.Parse(mShowModeDropdown.options[v].text) == (int)ThreeDView.ShowModeType.SMT_FISHEYE) {
                if (!Application.isMobilePlatform) {
                    mSaveTexButtonObj.SetActive(false);
                }
            }

            if (int.Parse(mShowModeDropdown.options[v].text) == (int)ThreeDView.ShowModeType.SMT_ONE_EYE_PANO) {
                mSaveTexButtonObj.SetActive (false);
                mUIObj.SetActive (false);
            }

            if (Application.isMobilePlatform) {
                if (mThreeDType == ThreeDView.ThreeDType.TDT_SHOW_VIDEO) {
                    mSaveTexButtonObj.SetActive (true);
                }
            }

            if (mUrls[mCurrnetIndex].ToLower().Contains("http://")) {
                if (Application.isMobilePlatform) {
                    mSaveTexButtonObj.SetActive(false);
                } else {
                    mSaveTexButtonObj.SetActive(true);
                }
            }

            UIController.GetInstance().mThreeDView.mShowModeType = (ThreeDView.ShowModeType)(int.Parse(mShowModeDropdown.options[v].text));
            UIController.GetInstance().mThreeDView.SetGravityAndCamDirToggle(mGravityToggle, mCamDevDirToggle);
        }
    }

    public bool isMediaLocal () {
        if (mUrls[mCurrnetIndex].ToLower().Contains("http://")) {
            return false;
        } else {
            return true;
        }
    }

    private static IEnumerator PostVideo(string videoPath) {
        string fileName = null;
        string thumbPath = null;
        string thumbFileName = null;
        string uploadURL = Setting.SHARE_SERVER + "/api/pano/upload_video";

        var form = new WWWForm ();

        if (string.IsNullOrEmpty (videoPath) || videoPath.Length <= 0 || !videoPath.Contains (".mp4")) {
            Debug.LogError ("videoPath invaild");
            yield break;
        }
        fileName = new FileInfo (videoPath).Name;
        Debug.LogError ("Video Path:" + videoPath + " Name:" + fileName);
        thumbPath = CCGlobal.THUMB_DIR + Path.DirectorySeparatorChar + CCGlobal.getFileNameNoEx (new FileInfo (videoPath).Name) + ".bmp";
        if (!File.Exists (thumbPath)) {
            Debug.LogError ("thumbPath invaild");
        } else {
            thumbFileName = new FileInfo (thumbPath).Name;
            Debug.LogError ("Thumb Path:" + thumbPath + " Name:" + thumbFileName);
        }

        form.AddBinaryData ("file", File.ReadAllBytes (videoPath), fileName);
        if (File.Exists (thumbPath)) {
            form.AddBinaryData ("pic", File.ReadAllBytes (thumbPath), thumbFileName);
        } else {
            form.AddField ("pic", "thumb not exist");
        }
        form.AddField ("title", "image");
        form.AddField ("desc", "picture");
        form.AddField ("location", "home");

        Debug.LogError ("UnityWebRequest!");

        using (UnityWebRequest www = UnityWebRequest.Post (uploadURL, form)) {
            yield return www.Send ();
            if (www.error != null) {
                Debug.LogError ("Video Send Error:" + www.error);
                UIController.GetInstance().mMidDialog.Close ();
                UIController.GetInstance ().mMidDialog.Show ("上传失败: " + www.error, () => { return; });
            } else {
                Debug.LogError ("Video Form upload complete!");
                Debug.LogError ("Response: " + www.downloadHandler.text);
                PostResponse postResponse = PostResponse.CreateFromJSON (www.downloadHandler.text);
                if (postResponse == null || postResponse.status != 0) {
                    UIController.GetInstance ().mMidDialog.Show ("上传失败: " + www.downloadHandler.text, () => { return; });
                }
                if (postResponse != null) {
                    if (postResponse.status == 0) {
                        Debug.LogError ("content: " + postResponse.content);
                        Debug.LogError ("pic: " + postResponse.pic);
                        Debug.LogError ("url: " + postResponse.url);

                        File.AppendAllText (CCGlobal.MAIN_DIR + Path.DirectorySeparatorChar + "url.txt", "\n" +  postResponse.url);
                        UIController.GetInstance().mMidDialog.Close ();

                        UIController.GetInstance ().mMidDialog.Show ("上传成功: " + postResponse.url + "\n" + "已经保存到 */X1-DV/url.txt 确认是否跳转？", () => {
                            Application.OpenURL (postResponse.url);
                            Debug.LogError ("OpenURL");
                        }, () => { return; });
                    }
                }
            }
        }

        Resources.UnloadUnusedAssets ();
        System.GC.Collect ();
        Debug.LogError ("Video complete!");
    }

    IEnumerator PrePostImage () {
        string path = Application.persistentDataPath;
        if (!Directory.Exists (path)) {
            Directory.CreateDirectory (path);
        }

        int width = 2048;
        float frameRate = 30f;

        width = mImageView.GetTextureWidth ();

        Debug.LogError ("width: " + width + " maxTextureSize: " + SystemInfo.maxTextureSize);
        if (width > SystemInfo.maxTextureSize) {
            width = SystemInfo.maxTextureSize;
        }

        if (width == 0) {
            yield break;
        }

        yield return StartCoroutine (UIController.GetInstance ().mThreeDView.SaveTexture (mThreeDType, mNames[mCurrnetIndex], path, width, frameRate));

        Debug.LogError (ThreeDView.mLastFileSavePath);

        yield return StartCoroutine(PostImage(ThreeDView.mLastFileSavePath));
    }

    private static IEnumerator PostImage(string imagePath) {        
        string fileName = null;
        string uploadURL = Setting.SHARE_SERVER + "/api/pano/upload_pic_2";

        var form = new WWWForm ();

        yield return new WaitForSeconds(2f);

        UIController.GetInstance().mMidDialog.Show("资源上传中!", 180);

        imagePath = ThreeDView.mLastFileSavePath;
        if (string.IsNullOrEmpty(imagePath) || imagePath.Length <= 0 || !imagePath.Contains(".jpg")) {
            Debug.LogError ("imagePath invaild");
            UIController.GetInstance().mMidDialog.Close ();
            yield break;
        }
        fileName = new FileInfo(imagePath).Name;
        Debug.LogError ("Image Path:" + imagePath + " Name:" + fileName);

        form.AddBinaryData("file[]", File.ReadAllBytes(imagePath), fileName);
        form.AddField("title", "image");
        form.AddField("desc", "picture");
        form.AddField("location", "home");

        using (UnityWebRequest www = UnityWebRequest.Post(uploadURL, form)) {
            yield return www.Send();
            if (www.isError) {
                Debug.LogError ("Image Send Error:" + www.error);
                UIController.GetInstance().mMidDialog.Close ();

                UIController.GetInstance ().mMidDialog.Show (StringRes.GetStringByName ("fail") + ": " + www.error, () => { return; });
            } else {
                Debug.LogError ("Image Form upload complete!");
                Debug.LogError ("Response: " + www.downloadHandler.text);
                PostResponse postResponse = PostResponse.CreateFromJSON (www.downloadHandler.text);
                if (postResponse == null || postResponse.status != 0) {
                    UIController.GetInstance ().mMidDialog.Show (StringRes.GetStringByName ("fail") + ": " + www.downloadHandler.text, () => { return; });
                }
                if (postResponse != null) {
                    if (postResponse.status == 0) {
                        Debug.LogError ("content: " + postResponse.content);
                        Debug.LogError ("pic: " + postResponse.pic);
                        Debug.LogError ("url: " + postResponse.url);

                        File.AppendAllText (CCGlobal.MAIN_DIR + Path.DirectorySeparatorChar + "url.txt", "\n" + postResponse.url);
                        UIController.GetInstance().mMidDialog.Close ();

                        AndroidJavaObject intent = new AndroidJavaObject ("android.content.Intent", "android.intent.action.MAIN");
                        intent.Call<AndroidJavaObject> ("setAction", "android.intent.action.SEND");
                        intent.Call<AndroidJavaObject> ("putExtra", "android.intent.extra.TEXT", postResponse.url);
                        intent.Call<AndroidJavaObject> ("putExtra", "android.intent.extra.TITLE", "title");
                        intent.Call<AndroidJavaObject> ("putExtra", "android.intent.extra.SUBJECT", "subject");
                        intent.Call<AndroidJavaObject> ("setType", "text/plain");
                        AndroidJavaClass jc = new AndroidJavaClass ("android.content.Intent");
                        AndroidJavaObject shareIntent = jc.CallStatic<AndroidJavaObject> ("createChooser", intent, "share to: ");
                        PiMessage.mCurrentActivity.Call ("startActivity", shareIntent);
                    }
                }
            }
        }
    }

    public void OnClickUploadMedia () {
        if (mShowModeDropdown.value != (int)ThreeDView.ShowModeType.SMT_ONE_EYE_PANO) {
            mShowModeDropdown.value = (int)ThreeDView.ShowModeType.SMT_ONE_EYE_PANO;
            OnShowModeChange ((int)ThreeDView.ShowModeType.SMT_ONE_EYE_PANO);
        }

        if (!CCGlobal.isOffLineMode)
        {
            UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("offline_to_share"),
            () => {
                if (CCGlobal.device != null) {
                    UIController.GetInstance().mMainView.mPreviewView.stopVideoStream();
                    UNService.getInstance().disConnectDevice(CCGlobal.device.getSid());
                }
                UIController.GetInstance().mWifiSelectView.CloseWifi();
                CCGlobal.device = null;
                CCGlobal.isOffLineMode = true;
                UNService.getInstance().enabled = false;
                UNService.getInstance().deInitService();

                if (mThreeDType == ThreeDView.ThreeDType.TDT_SHOW_PHOTO) {
                    UIController.GetInstance().StartCoroutine(PrePostImage());
                }
                
            }, () => {
                return;
            });
        } else {
            if (mThreeDType == ThreeDView.ThreeDType.TDT_SHOW_PHOTO) {
                UIController.GetInstance().StartCoroutine(PrePostImage());
            } else if (mThreeDType == ThreeDView.ThreeDType.TDT_SHOW_VIDEO) {
                string tmpName = mNames[mCurrnetIndex];
                FileInfo fInfo = new FileInfo (CCGlobal.MEDIA_DIR + "/" + tmpName);
                Debug.Log (tmpName + ": " + fInfo.Length);

                if (fInfo.Length > 52428800) {
                    Toast.getInstance().Show("Vedio size is bigger than 50Mb is too big to upload!");
                    return;
                }

                UIController.GetInstance().StartCoroutine(PostVideo(mUrls[mCurrnetIndex]));
                UIController.GetInstance().mMidDialog.Show("资源上传中!", 300);
            }
        }
        
    }

    #region Anroid Direct Share
    public void VideoDirectShareAnroid() {
        string path = Application.persistentDataPath;

        if (mShowModeDropdown.value == (int)ThreeDView.ShowModeType.SMT_ONE_EYE_PANO) {
            Toast.getInstance().Show(StringRes.GetStringByName("share_3d_media"));
            mShareDialog.SetPlatformShow(true);
        } else {
            Toast.getInstance().Show(StringRes.GetStringByName("share_2d_media"));
            mShareDialog.SetPlatformShow(false);
        }

        if (!CCGlobal.isOffLineMode)
        {
            string offlineShareMsg = StringRes.GetStringByName("offline_to_share");
            UIController.GetInstance().mMidDialog.Show(offlineShareMsg, () => {
                if (CCGlobal.device != null) {
                    UIController.GetInstance().mMainView.mPreviewView.stopVideoStream();
                    UNService.getInstance().disConnectDevice(CCGlobal.device.getSid());
                }
                UIController.GetInstance().mWifiSelectView.CloseWifi();
                CCGlobal.device = null;
                CCGlobal.isOffLineMode = true;
                UNService.getInstance().enabled = false;
                UNService.getInstance().deInitService();

                if (mThreeDType == ThreeDView.ThreeDType.TDT_SHOW_VIDEO) {
                    mMediaPlayerCtrl.Pause();
                    mMediaPlayerCtrl.SetSeekBarValue(0f);
                }
                StartCoroutine(PreSaveTexture(path, true));

            }, () => {
                return;
            });
        } else {
            if (mThreeDType == ThreeDView.ThreeDType.TDT_SHOW_VIDEO) {
                mMediaPlayerCtrl.Pause();
                mMediaPlayerCtrl.SetSeekBarValue(0f);
            }
            StartCoroutine(PreSaveTexture(path, true));
        }
    }

    #endregion

    // Button.
    public void OnClickSaveButton() {
        if (mThreeDType == ThreeDView.ThreeDType.TDT_SHOW_VIDEO) {
            // Checkout the file size to transfer:
            if (!UIController.GetInstance ().mShowPhotosView.CheckMediaSize ()) {
                return;
            }

            if (mShowModeDropdown.value != (int)ThreeDView.ShowModeType.SMT_ONE_EYE_PANO) {
                mShowModeDropdown.value = (int)ThreeDView.ShowModeType.SMT_ONE_EYE_PANO;
                OnShowModeChange ((int)ThreeDView.ShowModeType.SMT_ONE_EYE_PANO);
            }

            VideoDirectShareAnroid();
            return;
        }
        else if(mThreeDType == ThreeDView.ThreeDType.TDT_SHOW_PHOTO){
            if(UnityEngine.Application.platform == RuntimePlatform.Android){
                VideoDirectShareAnroid();
                return;
            }
        }

        string path = string.Empty;

        #region FirstSaveText
        if (isFirstSave)
        {
            Debug.LogError("isFirstSave!");

            arrByte = System.Text.Encoding.UTF8.GetBytes(StringRes.GetStringByName("select_path"));
            isFirstSave = false;
        }
        #endregion

        path = Application.persistentDataPath;
        
        if (mShowModeDropdown.value == (int)ThreeDView.ShowModeType.SMT_ONE_EYE_PANO) {
            Toast.getInstance().Show(StringRes.GetStringByName("share_3d_media"));
            mShareDialog.SetPlatformShow(true);
        } else {
            Toast.getInstance().Show(StringRes.GetStringByName("share_2d_media"));
            mShareDialog.SetPlatformShow(false);
        }
        if (mThreeDType == ThreeDView.ThreeDType.TDT_SHOW_PHOTO) {
            mShareDialog.mButtonDownToGallery.gameObject.SetActive(true);
            mShareDialog.CloseYoutubeShow ();
        }

        if (!CCGlobal.isOffLineMode)
        {
            string offlineShareMsg = StringRes.GetStringByName("offline_to_share");
            UIController.GetInstance().mMidDialog.Show(offlineShareMsg, () => {
                if (CCGlobal.device != null) {
                    UIController.GetInstance().mMainView.mPreviewView.stopVideoStream();
                    UNService.getInstance().disConnectDevice(CCGlobal.device.getSid());
                }
                UIController.GetInstance().mWifiSelectView.CloseWifi();
                CCGlobal.device = null;
                CCGlobal.isOffLineMode = true;
                UNService.getInstance().enabled = false;
                UNService.getInstance().deInitService();

                if (mThreeDType == ThreeDView.ThreeDType.TDT_SHOW_VIDEO) {
                    mMediaPlayerCtrl.Pause();
                    mMediaPlayerCtrl.SetSeekBarValue(0f);
                }
                StartCoroutine(PreSaveTexture(path, false));

            }, () => {
                return;
            });
        } else {
            if (mThreeDType == ThreeDView.ThreeDType.TDT_SHOW_VIDEO) {
                mMediaPlayerCtrl.Pause();
                mMediaPlayerCtrl.SetSeekBarValue(0f);
            }
            StartCoroutine(PreSaveTexture(path, false));
        }        
    }

    IEnumerator SaveTexture(ThreeDView.ThreeDType type, string name, string path, int width, float frameRate) {
        yield return StartCoroutine(UIController.GetInstance().mThreeDView.SaveTexture(mThreeDType, mNames[mCurrnetIndex], path, width, frameRate));
        if (ThreeDView.mLastFileSavePath != null) {
            if (Application.isMobilePlatform) {
                mShareDialog.Show(!CCGlobal.isOffLineMode, mUrls[mCurrnetIndex]);
                if (ThreeDView.cancelRecord) {
                    mShareDialog.Close();
                }
            }
        }
    }

    IEnumerator SaveTextureOnly(ThreeDView.ThreeDType type, string name, string path, int width, float frameRate) {
        yield return StartCoroutine(UIController.GetInstance().mThreeDView.SaveTexture(mThreeDType, mNames[mCurrnetIndex], path, width, frameRate));
    }

    // Button.
    public void OnClickVideoSaveButton () {
        Debug.Log ("OnClickVideoSaveButton");
        UIController.GetInstance().mThreeDView.SaveToGallery(CCGlobal.MEDIA_DIR + "/" + mNames[mCurrnetIndex], true, false);
    }

    public void OnClickTransCodingButton () {
        StartCoroutine (UIController.GetInstance ().mShowPhotosView.CheckToTranseCode ());
    }

    public IEnumerator CheckToTranseCode () {
        if (mThreeDType != ThreeDView.ThreeDType.TDT_SHOW_VIDEO) {
            Debug.LogError ("Do not need TranseCode!");
            yield break;
        }

        if (mThreeDType == ThreeDView.ThreeDType.TDT_SHOW_VIDEO)
        {
            int videoHardware = 1;
#if UNITY_IOS
            videoHardware = PlayerPrefs.GetInt("video_hardware", 0);
#else
            videoHardware = PlayerPrefs.GetInt("video_hardware", 1);
#endif
            Debug.LogError("video_hardware: " + videoHardware);
            if (videoHardware == 1)
            {
                mMediaPlayerCtrl.Stop();
                mMediaPlayerCtrl.UnLoad();
                OpenVideo(true);
                yield return new WaitForSeconds(3.0f);
            }
        }

        string path = CCGlobal.MEDIA_DIR;
        if (!Directory.Exists (path)) {
            Directory.CreateDirectory (path);
        }
        Debug.LogWarning ("Thread Path:" + path);
        mMediaPlayerCtrl.Pause();
        mMediaPlayerCtrl.SetSeekBarValue(0f);

        int width = 2048;
        float frameRate = 30f;

        FrameInfo frameInfo = (FrameInfo) Marshal.PtrToStructure(UNJni.UnityGetUnityFrameInfo(), typeof(FrameInfo));
        width = (int) (frameInfo.width * transCodeScale);
        frameRate = frameInfo.frameRate / frameInfo.totalTime;
        Debug.LogWarningFormat ("frameRate: {0} frameInfo.frameRate: {1} frameInfo.totalTime: {2}", frameRate, frameInfo.frameRate, frameInfo.totalTime);

        Debug.LogError ("width: " + width + " maxTextureSize: " + SystemInfo.maxTextureSize);
        if (width > SystemInfo.maxTextureSize) {
            width = SystemInfo.maxTextureSize;
        }

        if (width == 0) {
            yield break;
        }

        string videoSavePath = path + "/" + mNames[mCurrnetIndex].ToLower().Replace(".mp4", "_") + "9.mp4";

        string videoDirPath = Path.GetDirectoryName(videoSavePath);
        string fileName = Path.GetFileName(videoSavePath);
        string fileVRName = videoDirPath + "/VR_" + fileName;
        Debug.LogError("flieVRName = " + fileVRName);
        if (File.Exists(fileVRName)) {
            FileInfo fileInfo = new FileInfo(fileVRName);
            if(fileInfo.Length != 0){
                Debug.LogError("File is already Transecode");
                ThreeDView.mLastFileSavePath = fileVRName;
                Toast.getInstance().Show(StringRes.GetStringByName("transcode_succ"));
                yield break;
            }else{
                File.Delete(fileVRName);
            }
        }
        
        yield return StartCoroutine (UIController.GetInstance ().mThreeDView.TranseCode (mThreeDType, mNames[mCurrnetIndex], path, width, frameRate, frameInfo.frameRate));        
    }    

    public bool CheckMediaSize () {
        string tmpName = mNames[mCurrnetIndex];
        FileInfo fInfo = new FileInfo (CCGlobal.MEDIA_DIR + "/" + tmpName);
        Debug.LogError (tmpName + ": " + fInfo.Length);
        if (fInfo.Length <= 1073741824) {
            return true;
        }
        UIController.GetInstance ().mMidDialog.Show (StringRes.GetStringByName ("bigger_than_1GB"), () => { return; });
        return false;
    }

    IEnumerator PreSaveTexture(string path, bool isOnly = false) {
        if (mThreeDType == ThreeDView.ThreeDType.TDT_SHOW_VIDEO) {
            int videoHardware = PlayerPrefs.GetInt("video_hardware");

            Debug.LogError("video_hardware: " + videoHardware);
            if (videoHardware == 1) {
                UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("video_hardware"), () => {
                    OnClickBack();
                    UIController.GetInstance().mMainView.mGalleryView.OnClickFileTopRightButton();
                });
                yield break;
            }
            yield return new WaitForSeconds(0.5f);
        }

        if (!Directory.Exists (path)) {
            Directory.CreateDirectory (path);
        }
        Debug.LogWarning ("Thread Path:" + path);

        if (mThreeDType == ThreeDView.ThreeDType.TDT_SHOW_VIDEO)
        {
            mMediaPlayerCtrl.Pause();
            mMediaPlayerCtrl.SetSeekBarValue(0f);
        }        

        int width = 2048;
        float frameRate = 30f;
        if (mThreeDType == ThreeDView.ThreeDType.TDT_SHOW_PHOTO) {
            width = mImageView.GetTextureWidth ();
        } else if (mThreeDType == ThreeDView.ThreeDType.TDT_SHOW_VIDEO) {
            FrameInfo frameInfo = (FrameInfo)Marshal.PtrToStructure(UNJni.UnityGetUnityFrameInfo(), typeof(FrameInfo));
            width = (int)(frameInfo.width * transCodeScale);
            frameRate = frameInfo.frameRate / frameInfo.totalTime;
            Debug.LogWarning(frameRate);
        }

        Debug.LogError ("width: " + width + " maxTextureSize: " + SystemInfo.maxTextureSize);
        if (width > SystemInfo.maxTextureSize) {
            width = SystemInfo.maxTextureSize;
        }

        if (width == 0) {
            yield break;
        }

        if (isOnly) {
            yield return StartCoroutine(SaveTextureOnly(mThreeDType, mNames[mCurrnetIndex], path, width, frameRate));
            yield return new WaitForSeconds(1.0f);
            if (ThreeDView.mLastFileSavePath != null) {
                if (Application.isMobilePlatform) {
                    mShareDialog.Show(false, mUrls[mCurrnetIndex]);
                    mShareDialog.SetPlatformShow(true);
					mShareDialog.mYoutube.SetActive(false);
					mShareDialog.mFacebook.SetActive(false);
                    mShareDialog.mTitleObj.gameObject.SetActive(false);
                    mShareDialog.mButtonCancel.GetComponentInChildren<Text>().text = StringRes.GetStringByName("finish");
                    mShareDialog.mButtonDownToGallery.GetComponentInChildren<Text>().text = StringRes.GetStringByName("tex_save_gallery");
                    mShareDialog.mButtonDownToGallery.GetComponentInChildren<Text>().color = mShareDialog.mButtonCancel.GetComponentInChildren<Text>().color;
                    StartCoroutine(mShareDialog.SaveMediaToGallery(13));
                }
            }
        } else {
            StartCoroutine(SaveTexture(mThreeDType, mNames[mCurrnetIndex], path, width, frameRate));
        }
    }

    public void OnClickVideoHardwareInfoBuffon() {
        UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("video_hardware"), () => {
            OnClickBack();
            UIController.GetInstance().mMainView.mGalleryView.OnClickFileTopRightButton();
        }, () => {
            return;
        });
    }



    #region GetMediaPlayerCtrl

    IMediaPlayerCtrlBase GetMediaPlayerCtrl(string url) {
        Debug.LogFormat ("url : {0}", url);

        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor) {
            return GetComponent<IjkMediaPlayerCtrl>();
        }

        if (PlayerPrefs.GetInt ("video_hardware", 1) == 0) {
            return GetComponent<IjkMediaPlayerCtrl> ();
        } else {
            return GetComponent<AVProMediaPlayerCtrl> ();
        }
    }

    #endregion

    private void OnHardwareVideoSizeChange() {

    }

    public struct FrameInfo
    {
        public int width;
        public int height;
        public int frameRate;
        public float totalTime;
    }

    void OnVideoError (string errMsg) {
        Debug.LogError ("Hardware video error:" + errMsg);
        mMediaPlayerCtrl.Stop();
        mMediaPlayerCtrl.UnLoad();
        OpenVideo (true);
    }
}
