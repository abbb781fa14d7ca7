/*
 * Lists the media stored on a connected camera's TF card and lets the user view, download or
 * delete it. A capacity query comes first, and a positive total triggers a file-list request. Its
 * paged replies are buffered, concatenated and parsed into photoFiles and videoFiles, and a
 * delayed getBaseUrl then fills in HTTP URLs and requests missing video thumbnails. Device replies
 * arrive through refreshMsgCallBack and transfer events through the UNDLTool listener methods;
 * both update the static isDownLoad, dlName and dlProgress state used when the list is redrawn.
 * Downloads and deletes start from onChildClickConfirm and work over selectedFiles.
 */
using System.Collections.Generic;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System;

public class FileDevFragment : FileFragmentBase, UNDLToolCallbackListener
{
    /// <summary>
    /// downloadOpt skips a file when local free space minus the file's size, both in megabytes,
    /// would be at or below this value.
    /// </summary>
    public const int SIZE_LIMIT_LEFT = 100; //单位M
    public const int SIZE_LIMIT_MP4_PLAY = 200; //单位M

    /// <summary>
    /// Static and so shared across instances. It is true while a non-thumbnail download runs, which
    /// blocks refreshValues and turns child clicks into the cancel prompt.
    /// </summary>
    public static bool isDownLoad = false;
    public static string dlName;
    public static float dlProgress = 0f;

    /// <summary>
    /// Remaining and total card capacity, copied from the device in refreshTFCardResp; both are set
    /// to zero when no card is present.
    /// </summary>
    private long size_left;
    private long size_total;
    /// <summary>
    /// Prefix for file URLs. getBaseUrl sets it from the device IP and port, and getBaseUrlRtn sets
    /// it from a request-file reply with the last path segment removed.
    /// </summary>
    private string baseUrl;

    public Text mEmptyText;

    /// <summary>
    /// Holds the paged file-list replies until the last page, where currentIndex equals totalCnt -
    /// 1, arrives.
    /// </summary>
    private List<UNIOCtrlDefs.AW_cdr_get_file_list> tmpFileList = new List<UNIOCtrlDefs.AW_cdr_get_file_list>();

    /// <summary>
    /// Registers for download callbacks and clears the file lists once, when the object first
    /// wakes.
    /// </summary>
    void Awake()
    {
        UNDLTool.getInstance().setCallbackListener(this);
        initFileList();
        mEmptyText.text = StringRes.GetStringByName("empty");
    }

    /// <summary>
    /// On each activation, the list is loaded the first time only, and card capacity is queried
    /// again every time.
    /// </summary>
    void OnEnable()
    {
        checkFileListState();
        refreshValues();
    }

    bool isInitDatas = false;
    /// <summary>
    /// The initial refresh runs once; isInitDatas is only ever set to true in this class.
    /// </summary>
    public void checkFileListState()
    {
        if (!isInitDatas)
        {
            isInitDatas = true;
            refreshList();
            refreshValues();
        }
    }

    //每次首页界面更新进来时，请求刷新一次界面数据
    public void refreshValues()
    {
        // With no device yet, this method re-invokes itself every second until a device appears.
        if (CCGlobal.device == null)
        {
            Invoke("refreshValues", 1);
            return;
        }
        // Capacity and list refreshes are suppressed while a file download is in progress.
        if (isDownLoad)
        {
            Debug.Log("isDownLoad=true can not refresh");
            return;
        }
        handleSendIOCtrlMsgToDevs(IOTYPE.NAT_CMD_CHECK_TF_CARD, 1);
    }

    #region 相关操作函数
    /// <summary>
    /// Wraps a single int argument in the AW_cdr_set_cmd payload addressed to the current device
    /// session.
    /// </summary>
    private void handleSendIOCtrlMsgToDevs(IOTYPE cmd, int value)
    {
        if (CCGlobal.device == null)
        {
            Debug.LogError("sendIOCtrlMsgToDevs() device == null");
            return;
        }
        IOCtrlMessage action = new IOCtrlMessage(CCGlobal.device.getSid(), cmd,
             UNIOCtrlDefs.AW_cdr_set_cmd.combindContent(value), UNIOCtrlDefs.AW_cdr_set_cmd.getTotalSize());
        handleSendIOCtrlMsgToDevs(action);
    }

    private void handleSendIOCtrlMsgToDevs(IOCtrlMessage msg)
    {
        if (msg == null)
        {
            Debug.LogError("sendIOCtrlMsgToDevs() error msg == null");
            return;
        }
        UNTool.getInstance().sendIOCtrlMsg(msg);
    }

    /// <summary>
    /// Device replies are dropped when there is no current device, because the handlers below write
    /// into CCGlobal.device.
    /// </summary>
    public void refreshMsgCallBack(IOCtrlReturnMsg rtnMsg)
    {
        if (CCGlobal.device == null)
        {
            Debug.LogError("refreshMsgCallBack() device == null");
            return;
        }
        handleRefreshMsgCallBack(rtnMsg);
    }

    /// <summary>
    /// Dispatches device replies by command type. The capacity reply starts the list-request chain,
    /// and list pages are buffered until the listing is complete.
    /// </summary>
    private void handleRefreshMsgCallBack(IOCtrlReturnMsg rtnMsg)
    {
        IOTYPE cmd = rtnMsg.getIOCTRLType();
        switch (cmd)
        {
            case IOTYPE.NAT_CMD_CHECK_TF_CARD_RESP:
                UNIOCtrlDefs.AW_cdr_tf_capacity cardCapacity = new UNIOCtrlDefs.AW_cdr_tf_capacity(rtnMsg.getData());
                CCGlobal.device.setRemain(cardCapacity.remain);
                CCGlobal.device.setTotal(cardCapacity.total);
                refreshTFCardResp();
                break;
            case IOTYPE.NAT_CMD_GET_FILE_LIST_RESP:
                UNIOCtrlDefs.AW_cdr_get_file_list fileList = new UNIOCtrlDefs.AW_cdr_get_file_list(rtnMsg.getData());
                handleIOCtrlRespGetFileList(fileList);
                break;
            case IOTYPE.NAT_CMD_REQUEST_FILE_RESP:
                UNIOCtrlDefs.AW_cdr_file_trans fileTrans = new UNIOCtrlDefs.AW_cdr_file_trans(rtnMsg.getData());
                // Trailing NUL characters are trimmed from the decoded bytes so the string ends
                // with the URL text.
                baseUrl = System.Text.Encoding.UTF8.GetString(fileTrans.url).Trim('\0');
                if (!string.IsNullOrEmpty(baseUrl) && isGetBaseUrl)
                {
                    getBaseUrlRtn(baseUrl);
                }
                Debug.Log("sendIOCtrlResp() NAT_CMD_REQUEST_FILE_RESP URL = " + baseUrl);
                break;
            case IOTYPE.NAT_CMD_GET_THUMBNAIL_RESP:
                UNIOCtrlDefs.AW_cdr_get_thumbnail fileThumbnail = new UNIOCtrlDefs.AW_cdr_get_thumbnail(rtnMsg.getData());
                // The thumbnail reply carries the thumbnail's path on the device. The path is
                // turned into a URL under baseUrl and downloaded into THUMB_DIR under the file's
                // local name.
                string filePath = System.Text.Encoding.UTF8.GetString(fileThumbnail.path).Trim('\0');
                X1File tmpFile = new X1File(filePath);
                string fileUrl = baseUrl + "/" + tmpFile.getLocation();
                string savePath = CCGlobal.THUMB_DIR;
                Debug.Log("IOTYPE.NAT_CMD_GET_THUMBNAIL_RESP path=" + savePath + " url=" + fileUrl);
                UNDLFile dlFile = new UNDLFile(getLocalName(tmpFile), fileUrl, savePath, 0);
                UNDLTool.getInstance().downloadFile(dlFile);
                break;
            // Card removal and insertion both re-query capacity, which then clears or reloads the
            // list.
            case IOTYPE.NAT_CMD_REMOVE_TF_CARD:
                Toast.getInstance().Show(StringRes.GetStringByName("tfcard_removed"));
                refreshValues();
                break;
            case IOTYPE.NAT_CMD_INSERT_TF_CARD:
                Toast.getInstance().Show(StringRes.GetStringByName("tfcard_inserted"));
                refreshValues();
                break;
            case IOTYPE.AW_IOTYPE_USER_IPCAM_TIMEOUT_RECONNECT_RESP:
                Debug.LogError("AW_IOTYPE_USER_IPCAM_TIMEOUT_RECONNECT_RESP");
                handleSendIOCtrlMsgToDevs(IOTYPE.NAT_CMD_NET_CONNECT_STATE, 1);
                break;
            // After a connection succeeds, preview restarts and any pending download selection is
            // cleared.
            case IOTYPE.AW_IOTYPE_USER_IPCAM_CONNECT_SUCESS:
                sendCmdStartPerView();
                setDownMode(false);
                break;
        }
    }
    private void sendCmdStartPerView()
    {
        Debug.Log("sendCmdStartPerView()");
        handleSendIOCtrlMsgToDevs(IOTYPE.NAT_CMD_START_NET_RECORD_PREVIEW, 1);
    }
    // 处理设备TF卡内存查询结果
    private void refreshTFCardResp()
    {
        size_left = CCGlobal.device.getRemain();
        size_total = CCGlobal.device.getTotal();
        if (size_total <= 0) //设备上无TF卡
        {
            Debug.Log("refreshTFCardResp() has no tfcard");
            size_left = 0;
            size_total = 0;
            initFileList();
            refreshList();
            cdr_empty_view.SetActive(true);
            if (isLoadingLatestFile)
            {
                cancelHandleLatestFile();
            }
        }
        else
        {
            cdr_empty_view.SetActive(false);
            sendCmdGetFileList();
        }
        refreshSizeBar();
    }
    #region  latest_file

    /// <summary>
    /// When true, getBaseUrl schedules handleLatestFile once the list URLs are ready; the paths
    /// that find no card or an empty list cancel it instead.
    /// </summary>
    private bool isLoadingLatestFile = false;
    private void deIniLoadingLatestFile()
    {
        isLoadingLatestFile = false;
        dismissloadingLatestDialog();
    }
    private void cancelHandleLatestFile()
    {
        deIniLoadingLatestFile();
    }
    private void showloadingLatestDialog()
    {
        UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("file_loading"), 10);
    }
    private void dismissloadingLatestDialog()
    {
        UIController.GetInstance().mMidDialog.Close();
    }
    #endregion

    private void sendCmdGetFileList()
    {
        handleSendIOCtrlMsgToDevs(IOTYPE.NAT_CMD_GET_FILE_LIST, 1);
    }

    /// <summary>
    /// Shows remaining and total capacity as text and fills the bar with the used fraction; for
    /// example, total 32000 and left 8000 give (32000 - 8000) / 32000 = 0.75. The zero-total branch
    /// avoids a division by zero.
    /// </summary>
    private void refreshSizeBar()
    {
        if (size_total == 0)
        {
            mCapacityText.text = new System.Text.StringBuilder(StringRes.GetStringByName("mmsize_left")).Append("0GB ").
                    Append(StringRes.GetStringByName("mmsize_total")).Append("0GB").ToString();
            local_size_progress.value = 0;
        }
        else
        {
            mCapacityText.text = new System.Text.StringBuilder(StringRes.GetStringByName("mmsize_left")).Append(CCGlobal.getFileSizeInM2G(size_left)).Append(" ").
                Append(StringRes.GetStringByName("mmsize_total")).Append(CCGlobal.getFileSizeInM2G(size_total)).ToString();
            local_size_progress.value = (float)(size_total - size_left) / size_total;
        }
    }


    /// <summary>
    /// Page 0 starts a new accumulation, so a restarted listing discards stale pages. Pages are
    /// combined once the page numbered totalCnt - 1 arrives; with totalCnt 3, that happens after
    /// pages 0, 1 and 2.
    /// </summary>
    private void handleIOCtrlRespGetFileList(UNIOCtrlDefs.AW_cdr_get_file_list filelist)
    {
        if (filelist.currentIndex == 0)
        {
            Debug.Log("handleFileListRtn currentIndex = 0");
            tmpFileList.Clear();
        }
        tmpFileList.Add(filelist);
        if (filelist.currentIndex == (filelist.totalCnt - 1))
        {
            handleIOCtrlReapCombineFileLists(tmpFileList);
        }
    }

    /// <summary>
    /// Each page's bytes are decoded and NUL-trimmed, then joined in arrival order into one
    /// semicolon-separated string.
    /// </summary>
    private void handleIOCtrlReapCombineFileLists(List<UNIOCtrlDefs.AW_cdr_get_file_list> tmpFile_lists)
    {
        if (tmpFile_lists == null)
        {
            Debug.LogError("combineFileList tmpFile_lists == null");
            return;
        }
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        int size = tmpFile_lists.Count;
        for (int i = 0; i < size; i++)
        {
            sb.Append(System.Text.Encoding.UTF8.GetString(tmpFile_lists[i].filelist).Trim('\0'));
        }
        Debug.Log("combineFileList  fileListStr = " + sb.ToString());
        refreshFileListResp(sb.ToString());
    }

    /// <summary>
    /// The expected format is entries separated by ';', each written as name:size. The lists are
    /// cleared first, so a repeated reply does not duplicate entries.
    /// </summary>
    private void refreshFileListResp(string filelist)
    {
        initFileList();
        refreshList();

        if (string.IsNullOrEmpty(filelist))
        {
            cdr_empty_view.SetActive(true);
            if (isLoadingLatestFile)
            {
                cancelHandleLatestFile();
            }
            return;
        }

        string[] files = filelist.Split(';');
        countAllFiles = 0;
        if (files.Length <= 0)
        {
            cdr_empty_view.SetActive(true);
            if (isLoadingLatestFile)
            {
                cancelHandleLatestFile();
            }
            return;
        }
        else
        {
            cdr_empty_view.SetActive(false);
        }

        int size = files.Length;
        string[] tmpFiles;
        string tmpFileName = string.Empty;
        long tmpFileSize = 0L;

        X1File tmpFile;
        // Walking from the end reverses the device order. For "a.jpg:10;b.mp4:20;", the trailing
        // empty piece has no ':' and is skipped, then b.mp4 and a.jpg are added in that order,
        // each to the list chosen by getType.
        for (int i = size - 1; i >= 0; i--)
        {
            if (files[i].Contains(":") && files[i] != string.Empty)
            {
                // Only the first two parts are used, so a name containing ':' is cut at its first
                // colon. long.Parse throws on a size that is not numeric, which ends the parse.
                tmpFiles = files[i].Split(':');
                if (tmpFiles.Length < 2)
                {
                    continue;
                }
                tmpFileName = tmpFiles[0];
                tmpFileSize = long.Parse(tmpFiles[1]);
                tmpFile = new X1File(tmpFileName);
                tmpFile.setSize(tmpFileSize);
                tmpFile.setUrl(getFileUrl(tmpFile.getLocation()));
                // Type 0 files go to photoFiles and type 1 to videoFiles. Any other type is
                // counted in countAllFiles but not listed.
                switch (tmpFile.getType())
                {
                    case 0:
                        photoFiles.Add(tmpFile);
                        break;
                    case 1:
                        videoFiles.Add(tmpFile);
                        break;
                }
                countAllFiles++;
            }
        }
        refreshList();
        // The URLs set above use the current baseUrl. Half a second later, getBaseUrl rebuilds
        // baseUrl from the device address and rewrites every URL.
        Invoke("getBaseUrl", 0.5f);
    }
    private void getBaseUrl()
    {
        baseUrl = "http://" + Setting.DEVICE_IP + ":" + Setting.DEVICE_HTTP_PORT;
        refreshListUrl();
        if (isLoadingLatestFile)
        {
            Invoke("handleLatestFile", 1.5f);
            isLoadingLatestFile = false;
        }
    }

    private void refreshListUrl()
    {
        refreshListUrlInList(videoFiles);
        refreshListUrlInList(photoFiles);
        refreshList();
    }

    /// <summary>
    /// For videos, builds the thumbnail URL on the device from the file name without its extension
    /// plus .bmp, and the matching local path in THUMB_DIR. The device is asked for the thumbnail
    /// only when that local file is missing.
    /// </summary>
    private void refreshListUrlInList(List<X1File> list)
    {
        if (!checkListIsEmpty(list))
        {
            int size = list.Count;
            X1File tmpFile;
            for (int i = 0; i < size; i++)
            {
                tmpFile = list[i];
                tmpFile.setUrl(getFileUrl(tmpFile.getLocation()));
                if (tmpFile.getType() == 1) //video
                {
                    string thumbUrl = baseUrl + Path.DirectorySeparatorChar + "mnt/extsd/video/.thumb/" + CCGlobal.getFileNameNoEx(tmpFile.getName()) + ".bmp";
                    string thumbLocal = CCGlobal.THUMB_DIR + Path.DirectorySeparatorChar + CCGlobal.getFileNameNoEx(getLocalName(tmpFile)) + ".bmp";
                    tmpFile.setThumbLocal(thumbLocal);
                    tmpFile.setThumbUrl(thumbUrl);
                    handleSendGetThumbNail(tmpFile);
                }
            }
        }
    }

    private bool checkListIsEmpty(List<X1File> list)
    {
        bool isEmpty = false;
        if (list == null || list.Count <= 0)
        {
            isEmpty = true;
        }
        return isEmpty;
    }

    private static string getLocalName(X1File file)
    {
        return Path.GetFileName(file.getName());
    }

    /// <summary>
    /// Concatenates without a separator; baseUrl as built in this class has no trailing '/'.
    /// </summary>
    private string getFileUrl(string name)
    {
        return baseUrl + name;
    }

    private void handleSendGetThumbNail(X1File file)
    {
        if (!File.Exists(file.getThumbLocal()))
        {
            byte[] fileName = System.Text.Encoding.UTF8.GetBytes(file.getLocation());
            handleSendIOCtrlMsgToDevs(new IOCtrlMessage(CCGlobal.device.getSid(), IOTYPE.NAT_CMD_GET_THUMBNAIL,
                UNIOCtrlDefs.AW_cdr_get_thumbnail.combindContent(fileName),
                UNIOCtrlDefs.AW_cdr_get_thumbnail.getTotalSize()));
        }
    }

    /// <summary>
    /// Compares the first photo name with the first video name as strings and opens whichever sorts
    /// later. A tie, or an empty photo name, which compares lower, picks the video.
    /// </summary>
    private void handleLatestFile()
    {
        string firstVideoName = string.Empty;
        string firstCaptureName = string.Empty;

        if (videoFiles != null && videoFiles.Count > 0)
        {
            firstVideoName = videoFiles[0].getName();
        }
        if (photoFiles != null && photoFiles.Count > 0)
        {
            firstCaptureName = photoFiles[0].getName();
        }
        Debug.Log("handleLatestFile() firstVideoName=" + firstVideoName + " firstCaptureName=" + firstCaptureName);

        int result = firstCaptureName.CompareTo(firstVideoName);

        if (result > 0)
        {
            Debug.Log("handleLatestFile() compared find latest capture file");
            deIniLoadingLatestFile();
            BrowserFile(photoFiles[0]);
        }
        else
        {
            Debug.Log("handleLatestFile() compared find latest video file");
            deIniLoadingLatestFile();
            BrowserFile(videoFiles[0]);
        }
    }

    #endregion

    #region 查看文件

    /// <summary>
    /// During a download outside edit mode, clicks do not open files. A file already marked for
    /// download prompts to cancel, and any other file shows a "downloading" toast. Otherwise the
    /// base handler runs, and then the download selection is synced with the file's download flag.
    /// </summary>
    public override void onChildClickOpt(X1File clickedFile)
    {
        Debug.Log("onChildClickOpt " + clickedFile.getName());
        if (!isEditMode && isDownLoad)
        {
            if (clickedFile.getDownLoad())
            {
                showDownLoadDialog();
            }
            else
            {
                Toast.getInstance().Show(StringRes.GetStringByName("file_downloading"));
            }
            return;
        }
        base.onChildClickOpt(clickedFile);
        if (clickedFile.isDirectDownload)
        {
            selectDownLoadFiles.Add(clickedFile);
            clickedFile.isDirectDownload = false;
        }

        if (isEditMode)
        {

            if (clickedFile.getDownLoad() && !selectDownLoadFiles.Contains(clickedFile))
            {
                selectDownLoadFiles.Add(clickedFile);
            }
            else if (!clickedFile.getDownLoad() && selectDownLoadFiles.Contains(clickedFile))
            {
                selectDownLoadFiles.Remove(clickedFile);
            }
        }


    }

    protected override void BrowserFile(X1File openFile)
    {
        string[] path = null;
        string[] name = null;
        List<X1File> tmpFileList;
        int curIndex = 0;
        long curFileSize = openFile.getSize();

        bool isPhoto = false;
        if (openFile.getType() == 0)
        {
            isPhoto = true;
            tmpFileList = this.photoFiles;//注意此处只是赋值了List的引用，并不是拷贝
        }
        else
        {
            isPhoto = false;
            tmpFileList = this.videoFiles;//注意此处只是赋值了List的引用，并不是拷贝
        }

        int tmpSize = tmpFileList.Count;
        path = new string[tmpSize];
        name = new string[tmpSize];
        for (int i = 0; i < tmpSize; i++)
        {
            X1File tmpFile = tmpFileList[i];
            name[i] = tmpFile.getName();
            if (isPhoto)
            {
                if (getFileState(tmpFile) == 1)
                {
                    path[i] = "file:///" + CCGlobal.DOWNLOAD_DIR + "/" + getLocalName(tmpFile);
                }
                else if (getFileState(tmpFile) == 2)
                {
                    path[i] = "file:///" + CCGlobal.MEDIA_DIR + "/" + getLocalName(tmpFile);
                }
                else
                {
                    path[i] = tmpFile.getUrl();
                }

            }
            else
            {
                path[i] = tmpFile.getUrl();
            }
            if (tmpFile.getName().ToLower() == openFile.getName().ToLower())
            {
                curIndex = i;
            }

        }
        if (path == null || path.Length <= 0)
        {
            return;
        }

        int state = getFileState(openFile);

        // For a video with no local copy, the size is only logged against local free space; the
        // file opens regardless.
        if (openFile.getType() == 1 && state == 0)
        {
            long left = FileLocalFragment.size_left / 1024 / 1024;
            long curFileSizeInM = curFileSize / 1024 / 1024;
            Debug.Log("file_size = " + curFileSizeInM + " left-size = " + left + "   cha = " + (left - curFileSizeInM));
        }

        UIController.GetInstance().OpenShowPhotoView(isPhoto ? ThreeDView.ThreeDType.TDT_SHOW_PHOTO : ThreeDView.ThreeDType.TDT_SHOW_VIDEO, name, path, curIndex, true);
    }

    /// <summary>
    /// Returns 2 when a copy exists in MEDIA_DIR, else 1 when one exists in DOWNLOAD_DIR, else 0.
    /// The media directory wins when both copies exist.
    /// </summary>
    private int getFileState(X1File file)
    {
        string fileName = getLocalName(file);
        if (File.Exists(CCGlobal.MEDIA_DIR + "/" + fileName))
        {
            return 2;
        }
        if (File.Exists(CCGlobal.DOWNLOAD_DIR + "/" + fileName))
        {
            return 1;
        }
        return 0;
    }

    #endregion


    /// <summary>
    /// Files the user marked for download; setDownMode(false) clears their download flags and
    /// empties this list.
    /// </summary>
    private List<X1File> selectDownLoadFiles = new List<X1File>();
    private long files_size = 0L;

    #region lan overrides
    protected override void refreshList()
    {
        refreshList(isDownLoad);
    }
    #endregion
    #region 重要回调

    bool isGetBaseUrl = false;

    void getBaseUrlRtn(string url)
    {
        if (url == string.Empty || !url.Contains("/"))
        {
            UnityEngine.Debug.LogError("getBaseUrlRtn() error  url error : " + url);
            getBaseUrl();
            return;
        }
        isGetBaseUrl = false;
        int endIndex = url.LastIndexOf('/');
        baseUrl = url.Substring(0, endIndex);
        Debug.Log("getBaseUrlRtn url:" + url + " baseUrl:" + baseUrl);
        refreshListUrl();
    }

    /// <summary>
    /// Thumbnail downloads, whose names contain "bmp", only refresh the views. Other files show a
    /// toast and are passed to the Android media scanner through a Java helper. On device models
    /// whose name contains either listed marker, an .mp4 is also copied into a sibling Camera
    /// directory and scanned there; File.Copy without overwrite throws if that copy already exists.
    /// </summary>
    public void downloadSuccessRtn(string fileName)
    {
        UIController.GetInstance().mMidDialog.Close();
        dlName = string.Empty;
        dlProgress = 0f;
        refreshList();
        UIController.GetInstance().mMainView.mGalleryView.one.refreshValues();
        if (!fileName.Contains("bmp"))
        {
            Toast.getInstance().Show(StringRes.GetStringByName("file_download_success"));

            AndroidJavaObject jo = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject sMediaScanner = new AndroidJavaObject("com.pi.xdv360.mediascanner.DelNoMediaFilter", jo, Application.bundleIdentifier);
            sMediaScanner.Call("DelFilter");
            sMediaScanner.Call("Scan", CCGlobal.MEDIA_DIR + "/" + fileName);
            Debug.LogError("deviceModel: " + SystemInfo.deviceModel);
            if (SystemInfo.deviceModel.Contains("OPPO") || SystemInfo.deviceModel.Contains("MI"))
            {
                if (fileName.Contains("mp4"))
                {
                    string tmpPath = CCGlobal.ExternalStorageDirectory + "../Camera/" + Path.GetFileName(fileName);

                    if (!Directory.Exists(CCGlobal.ExternalStorageDirectory + "../Camera/"))
                    {
                        Directory.CreateDirectory(CCGlobal.ExternalStorageDirectory + "../Camera/");
                    }
                    File.Copy(CCGlobal.MEDIA_DIR + "/" + fileName, tmpPath);
                    sMediaScanner.Call("Scan", tmpPath);
                }
            }
        }
    }

    /// <summary>
    /// Failure and cancellation both restart the preview and clear all download state; the
    /// exception callback below leaves isDownLoad and the preview as they are.
    /// </summary>
    public void downloadFailRtn(string fileName, string error)
    {
        sendCmdStartPerView();
        isDownLoad = false;
        dlName = string.Empty;
        dlProgress = 0f;
        refreshList();
    }

    public void downloadCancelRtn(string fileName)
    {
        sendCmdStartPerView();
        isDownLoad = false;
        dlName = string.Empty;
        dlProgress = 0f;
        refreshList();
    }

    public void downloadExceptionRtn(string fileName)
    {
        dlName = string.Empty;
        dlProgress = 0f;
        refreshList();
    }

    /// <summary>
    /// Progress on a thumbnail (.bmp) clears isDownLoad, so thumbnail fetches do not block
    /// refreshes or clicks; progress on any other file sets it.
    /// </summary>
    public void downloadProgressRtn(string fileName, float progress)
    {
        if (!fileName.Contains("bmp"))
        {
            isDownLoad = true;
        }
        else
        {
            isDownLoad = false;
        }
        dlName = fileName;
        dlProgress = progress;
        refreshList();
    }

    public void downloadStartRtn(string fileName)
    {
        if (!fileName.Contains("bmp"))
        {
            isDownLoad = true;
        }
        else
        {
            isDownLoad = false;
        }
        refreshList();
    }

    public void downloadallSuccess(string fileName)
    {
        handleDownLoadAllfile(fileName);
    }

    /// <summary>
    /// Only non-thumbnail completions show the success toasts and restart the preview, with the
    /// all-done toast following 1.5 s later. Download state and the selection are reset in every
    /// case.
    /// </summary>
    private void handleDownLoadAllfile(string fileName)
    {
        Debug.Log("handleDownLoadAllfile");

        if (!fileName.Contains("bmp"))
        {
            Invoke("ShowDownLoadAllFileToast", 1.5f);
            Toast.getInstance().Show(StringRes.GetStringByName("file_download_success"));
            sendCmdStartPerView();
        }
        isDownLoad = false;
        setDownMode(false);
    }
    private void ShowDownLoadAllFileToast()
    {
        Toast.getInstance().Show(StringRes.GetStringByName("file_down_all_success"));
    }
    #endregion
    #region 操作及回调
    public long getSDAvailableSize()
    {
        return long.MaxValue;
    }

    /// <summary>
    /// Option indices match the headings in EditorDialog.Show: 2 downloads and 4 deletes. Edit mode
    /// is left before either runs.
    /// </summary>
    public void onChildClickConfirm(int optIndex)
    {
        isEditMode = false;
        refreshList();
        switch (optIndex)
        {
            case 2:
                UNDLTool.getInstance().SetDownLoadState();
                downloadOpt();
                break;
            case 4:
                deleteOpt();
                break;
        }
    }

    /// <summary>
    /// Confirming cancels the transfer and resets download state; the second callback does nothing.
    /// </summary>
    public void showDownLoadDialog()
    {
        Debug.Log("showDownLoadDialog()");
        UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("confirm_cancel_download"),
                new MidConfirmLoadingDialog.OK(() =>
                {
                    UNDLTool.getInstance().CancelDownload();
                    isDownLoad = false;
                    setDownMode(false);
                }), new MidConfirmLoadingDialog.OK(() => { }));
    }

    /// <summary>
    /// Passing false clears the download flag on each selected file and empties both selections;
    /// the list is redrawn either way.
    /// </summary>
    public void setDownMode(bool b)
    {
        Debug.Log("setDownMode() isEdit == " + b);
        if (!b)
        {
            if (selectDownLoadFiles != null && selectDownLoadFiles.Count > 0)
            {
                int tmpSize = selectDownLoadFiles.Count;
                for (int i = 0; i < tmpSize; i++)
                {
                    selectDownLoadFiles[i].setDownLoad(false);
                }
                selectDownLoadFiles.Clear();
                selectedFiles.Clear();//避免在审看模式下长按回退键后，把列表里“是否被选中”的状态错误显示给用户
            }
        }
        refreshList();
    }
    #endregion
    private void sendCmdStopPreVIew()
    {
        handleSendIOCtrlMsgToDevs(IOTYPE.NAT_CMD_STOP_NET_RECORD_PREVIEW, 1);
    }
    #region 删除操作

    /// <summary>
    /// Deletion runs as a coroutine so the delays between files do not block the frame.
    /// </summary>
    private void deleteOpt()
    {
        if (selectedFiles != null && selectedFiles.Count > 0)
        {
            UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("file_deleting"), 10);
            StartCoroutine(handleDeleteFiles());
        }
    }

    /// <summary>
    /// Sends one delete command per selected file, 50 ms apart. A local copy is removed only from
    /// DOWNLOAD_DIR, and only when no MEDIA_DIR copy exists, so media copies are kept. The count is
    /// captured at the start, so selectedFiles must not shrink while this runs.
    /// </summary>
    private IEnumerator handleDeleteFiles()
    {
        int size = selectedFiles.Count;
        Debug.LogFormat("File dev handleDeleteFiles() size={0:D}", size);
        for (int i = 0; i < size; i++)
        {
            X1File tmpFile = selectedFiles[i];
            byte[] fileName = System.Text.Encoding.UTF8.GetBytes(tmpFile.getLocation());
            IOCtrlMessage ioMsg = new IOCtrlMessage(CCGlobal.device.getSid(), IOTYPE.NAT_CMD_DELETE_FILE,
              UNIOCtrlDefs.AW_cdr_handle_file.combindContent(fileName),
              UNIOCtrlDefs.AW_cdr_handle_file.getTotalSize());
            handleSendIOCtrlMsgToDevs(ioMsg);
            yield return new WaitForSeconds(0.05f);
            string mediaPath = CCGlobal.MEDIA_DIR + "/" + getLocalName(tmpFile);
            FileInfo file = new FileInfo(mediaPath);
            if (!file.Exists)//本地不存在
            {
                string downloadPath = CCGlobal.DOWNLOAD_DIR + "/" + getLocalName(tmpFile);
                file = new FileInfo(downloadPath);
                if (file.Exists)
                {
                    file.Delete();
                }
            }
        }
        Invoke("deleteOptEnd", 1);
    }
    /// <summary>
    /// Clears the selection after the last command, then re-queries capacity a second later so the
    /// list reloads.
    /// </summary>
    private void deleteOptEnd()
    {
        UIController.GetInstance().mMidDialog.Close();
        if (selectedFiles != null && selectedFiles.Count > 0)
        {
            selectedFiles.Clear();
        }
        Toast.getInstance().Show(StringRes.GetStringByName("file_delete_ok"));
        Invoke("refreshValues", 1);
    }
    /// <summary>
    /// First totals the selected sizes and aborts the whole operation if the running total reaches
    /// the available size minus a fixed margin. Then each file is handled in turn: a MEDIA_DIR copy
    /// is reported as already downloaded, a DOWNLOAD_DIR copy is copied into MEDIA_DIR, and any
    /// other file is queued for download into MEDIA_DIR.
    /// </summary>
    private void downloadOpt()
    {
        files_size = 0;
        Debug.Log("downloadOpt()");
        if (selectedFiles == null || 0 >= selectedFiles.Count)
        {
            return;
        }

        for (int i = 0; i < selectedFiles.Count; i++)
        {
            files_size += selectedFiles[i].getSize();
            long sdSize = getSDAvailableSize();
            if (this.files_size >= sdSize - 204857600L)
            {
                Debug.LogError("no more localsize");
                Toast.getInstance().Show(StringRes.GetStringByName("big_file_storage_notenougth_download_fail"));
                setEditMode(false);
                setDownMode(false);
                return;
            }
        }
        int size = selectedFiles.Count;
        X1File tmpFile;
        UNDLFile dlFile;
        string downPath;
        string mediaPath;
        bool isFirstDownload = false;
        long local_size_left = FileLocalFragment.size_left;
        for (int i = 0; i < size; i++)
        {
            tmpFile = selectedFiles[i];
            tmpFile.setEditing(false);
            tmpFile.setDownLoad(true);
            downPath = CCGlobal.DOWNLOAD_DIR + "/" + getLocalName(tmpFile);
            mediaPath = CCGlobal.MEDIA_DIR + "/" + getLocalName(tmpFile);
            if (File.Exists(mediaPath))//媒体目录存在
            {
                Debug.Log(tmpFile.getName() + " has downloaded in media path!");
                tmpFile.setEditing(false);
                Toast.getInstance().Show(tmpFile.getName() + StringRes.GetStringByName("file_has_download"));
                tmpFile.setDownLoad(false);
                continue;
            }
            else if (File.Exists(downPath))//下载目录存在
            {
                Debug.Log(tmpFile.getName() + " has downloaded in download path!");
                bool isCopyRightly = false;
                if (CCGlobal.copyFile(downPath, mediaPath))//从下载目录copy到媒体目录成功
                {
                    isCopyRightly = true;
                }
                else
                {
                    Debug.LogError(tmpFile.getName() + " copy to media path fail!");
                    isCopyRightly = false;
                }
                string downLogTip = string.Empty;
                if (!isCopyRightly)
                {
                    downLogTip = tmpFile.getName() + StringRes.GetStringByName("file_download_fail");
                }
                else
                {
                    downLogTip = tmpFile.getName() + StringRes.GetStringByName("file_download_success");
                }
                Toast.getInstance().Show(downLogTip);
                refreshList();
                UIController.GetInstance().mMainView.mGalleryView.handleRefreshLocalList();
                tmpFile.setDownLoad(false);
                continue;
            }
            else//未下载
            {
                // Free space is tracked locally and reduced for each queued file, so later files
                // see the space claimed by earlier ones. With 1000 MB free, a 950 MB file is
                // skipped because 1000 - 950 = 50 is at most 100; a 500 MB file is queued and
                // leaves 500 MB for the next file.
                long left = local_size_left / 1024 / 1024;
                long curFileSize = tmpFile.getSize() / 1024 / 1024;
                if (left - curFileSize <= SIZE_LIMIT_LEFT)
                {
                    Debug.LogError("downloadfile:" + tmpFile.getName() + " TOO BIG!");
                    Toast.getInstance().Show(StringRes.GetStringByName("big_file_storage_notenougth_download_fail"));
                    tmpFile.setEditing(false);
                    tmpFile.setDownLoad(false);
                    continue;
                }
                else
                {
                    local_size_left -= tmpFile.getSize();
                    dlFile = new UNDLFile(getLocalName(tmpFile), tmpFile.getUrl(), CCGlobal.MEDIA_DIR, tmpFile.getSize());
                    Debug.Log("specified DLFile ->" + tmpFile.toString());
                    UNDLTool.getInstance().downloadFile(dlFile);

                    // The preview is stopped once, before the first queued download; if no file is
                    // queued, it keeps running.
                    if (!isFirstDownload)
                    {
                        sendCmdStopPreVIew();
                        isFirstDownload = true;
                    }
                }
            }
        }
        refreshList();
    }
    #endregion
}
