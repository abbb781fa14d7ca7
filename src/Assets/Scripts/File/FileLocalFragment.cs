/*
 * Lists the local media folder as video and photo entries for the shared file list, shows disk
 * usage, and runs delete and open actions on the files the user picks. refreshValues rescans the
 * folder whenever the fragment is enabled, the path input names an existing folder, or a delete
 * finishes, then rebuilds the list. Edit actions come in through onChildClickConfirm, which leaves
 * edit mode before acting on selectedFiles. BrowserFile hands the viewer every file of the chosen
 * kind along with the chosen one's index.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;

public class FileLocalFragment : FileFragmentBase
{
    /// <summary>
    /// Static and public, so other code can read the free space measured by the last size refresh.
    /// Both sizes start at long.MaxValue until they are measured.
    /// </summary>
    public static long size_left = long.MaxValue;
    private long size_total = long.MaxValue;

    public GameObject mCapacityPanelObj;
    public GameObject mDirBrowserPanelObj;

    public InputField mDirPathInput;
    public Text mEmptyText;

    void Awake()
    {
        mCapacityPanelObj.SetActive(false);
        mDirBrowserPanelObj.SetActive(false);
        mEmptyText.text = StringRes.GetStringByName("empty");
        mCapacityPanelObj.SetActive(true);
        // The first persistent listener is switched off while the default path is written, so
        // setting the text does not fire OnDirPathInputValueChanged and trigger a rescan. It is
        // then restored for runtime edits.
        mDirPathInput.onValueChanged.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.Off);
        mDirPathInput.text = CCGlobal.MEDIA_DIR;
        mDirPathInput.onValueChanged.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.RuntimeOnly);

    }

    public void OnDirPathInputValueChanged(string path)
    {
        // Partial or mistyped paths are ignored; only an existing folder replaces the media
        // directory and triggers a rescan.
        if (Directory.Exists(path))
        {
            CCGlobal.MEDIA_DIR = path;
            refreshValues();
        }
    }
    void OnEnable()
    {
        refreshValues();
    }

    public void refreshValues()
    {
        UnityEngine.Debug.Log("FileLocal refreshListView()");
        initFileList();
        refreshSizeBar();
        // The empty view is shown up front and is hidden only once at least one file is counted
        // below.
        cdr_empty_view.SetActive(true);
        countAllFiles = 0;
        CCGlobal.checkDir(CCGlobal.MEDIA_DIR);
        DirectoryInfo dirInfo = new DirectoryInfo(CCGlobal.MEDIA_DIR);
        if (dirInfo.Exists)
        {
            // Only .mp4 and .jpg files are listed. Names with an underscore, a single digit from 1
            // to 9 and a dot are then removed, so clip_2.mp4 is dropped while clip_10.mp4 stays.
            List<FileInfo> fileList = new List<FileInfo>(dirInfo.GetFiles("*.mp4"));
            fileList.AddRange(dirInfo.GetFiles("*.jpg"));
            //过滤VR视频信息文件
            fileList.RemoveAll((f) => { return f.Name.Contains("VR_"); });

            for (int i = 1; i < 10; i++)
            {
                fileList.RemoveAll((f) => { return f.Name.Contains("_" + i + "."); });
            }


            int fileCount = fileList.Count;

            if (fileCount > 0)
            {
                fileList.Sort((FileInfo x, FileInfo y) => { return x.Name.CompareTo(y.Name); });
                for (int i = 0; i < fileList.Count; i++)
                {
                    // Temporary download files are skipped and not counted. They are deleted only
                    // while no download is running, so an active transfer keeps its partial file.
                    if (fileList[i].FullName.Contains("_DLTMP"))
                    {
                        if (!FileDevFragment.isDownLoad)
                        {
                            fileList[i].Delete();
                        }
                        UnityEngine.Debug.Log("Find Tmp File in local!");
                        continue;
                    }
                    X1File obj = new X1File(fileList[i].FullName);
                    obj.setSize(fileList[i].Length);
                    obj.setEditing(false);
                    //对视频文件个封面图片
                    if (obj.getType() == 1)
                    {

                        // Video thumbnails are expected as .bmp files in the thumbnail folder,
                        // named after the video without its extension, which is the format
                        // FileItem decodes.
                        obj.setThumbLocal(CCGlobal.THUMB_DIR + Path.DirectorySeparatorChar + CCGlobal.getFileNameNoEx(obj.getName()) + ".bmp");
                        videoFiles.Add(obj);
                    }
                    else if (obj.getType() == 0)
                    {
                        photoFiles.Add(obj);
                    }
                    // Files of neither type still count toward countAllFiles, which here decides
                    // whether the empty view is hidden.
                    countAllFiles++;
                }
            }
        }

        if (countAllFiles > 0)
        {
            cdr_empty_view.SetActive(false);
        }
        UnityEngine.Debug.Log(" videoFiles:" + videoFiles.Count + " photoFiles:" + photoFiles.Count);
        refreshList();
    }

    protected override void refreshList()
    {
        refreshList(false);
    }

    private void refreshSizeBar()
    {
        // Available size is appended first, so getSDAvailableSize refreshes size_left before
        // getSDTotalSize refreshes size_total, and both are current when the bar value is computed
        // as used over total. For example, 64 GB total with 16 GB left gives 0.75.
        mCapacityText.text = new StringBuilder(StringRes.GetStringByName("mmsize_left"))
                                   .Append(getSDAvailableSize())
                                   .Append(" ")
                                   .Append(StringRes.GetStringByName("mmsize_total"))
                                   .Append(getSDTotalSize()).ToString();
        local_size_progress.value = (float)(size_total - size_left) / (float)size_total;
    }

    /// <summary>
    /// On Android the byte count is formatted by the platform's Formatter through JNI, and on iOS
    /// by CCGlobal. Elsewhere the text is the fixed "0G", though size_total is still updated.
    /// </summary>
    private string getSDTotalSize()
    {
        size_total = PiMessage.GetTotalDiskSpace();

        if (UnityEngine.Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass cls = new AndroidJavaClass("android.text.format.Formatter"))
            {
                string msg = cls.CallStatic<string>("formatFileSize", new object[] { PiMessage.mCurrentActivity, size_total });
                return msg;
            }
        }
        else if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return CCGlobal.FormatFileSize(size_total);
        }
        return "0G";
    }

    public string getSDAvailableSize()
    {
        size_left = PiMessage.GetFreeDiskSpace();

        if (UnityEngine.Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass cls = new AndroidJavaClass("android.text.format.Formatter"))
            {
                string msg = cls.CallStatic<string>("formatFileSize", new object[] { PiMessage.mCurrentActivity, size_left });
                return msg;
            }
        }

        else if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer)
        {
            return CCGlobal.FormatFileSize(size_left);
        }
        return "0G";
    }

    //包含删除，创建文件夹，删除文件夹，分享，移动等功能
    public void onChildClickConfirm(int optIndex)
    {
        UnityEngine.Debug.Log("onChildClickConfirm(" + optIndex + ")");
        // Edit mode is left and the list redrawn before the action runs. 0 deletes, 1 shares, and
        // any other value does nothing.
        isEditMode = false;
        refreshList();
        switch (optIndex)
        {
            case 0:
                deleteOpt();
                break;
            case 1:
                shareOpt();
                break;
            default:
                break;
        }
    }

    private void deleteOpt()
    {
        if (null != selectedFiles && 0 < selectedFiles.Count)
        {
            UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("file_deleting"), 10);
            handleDeleteFiles();
        }
    }
    /// <summary>
    /// 删除文件
    /// </summary>
    private void handleDeleteFiles()
    {
        // Each selected file is deleted by its location. A missing file is logged and the loop
        // continues, so one stale entry does not stop the rest.
        int count = selectedFiles.Count;
        UnityEngine.Debug.Log("handleDeleteFiles() size = " + count);
        for (int i = 0; i < count; i++)
        {
            FileInfo file = new FileInfo(selectedFiles[i].getLocation());
            if (file.Exists)
            {
                file.Delete();
            }
            else
            {
                UnityEngine.Debug.LogError(file.FullName + " file not exist!");
            }
        }
        deleteOptEnd();
    }

    private void deleteOptEnd()
    {
        selectedFiles.Clear();
        UIController.GetInstance().mMidDialog.Close();
        Toast.getInstance().Show(StringRes.GetStringByName("file_delete_ok"));
        // Invoke looks the method up by its name, so renaming refreshValues breaks this rescan,
        // which runs one second later.
        Invoke("refreshValues", 1);
        UIController.GetInstance().mMainView.mGalleryView.handleRefreshCdrList();
    }

    private void shareOpt()
    {
        UnityEngine.Debug.Log("shareOpt()");
        int count = selectedFiles.Count;
        if (null == selectedFiles || 0 >= count)
        {
            return;
        }
    }

    private void shareOptEnd()
    {
        // The editing flag is cleared on every selected file before the selection is dropped.
        int num = selectedFiles.Count;
        for (int i = 0; i < num; i++)
        {
            selectedFiles[i].setEditing(false);
        }
        selectedFiles.Clear();
    }

    private string getMIMEType(FileInfo f)
    {
        string type = string.Empty;
        string fName = f.Name;
        /* 取得扩展名 */
        string end = fName.Substring(fName.LastIndexOf('.') + 1).ToLower();
        /* 依扩展名的类型决定MimeType */
        if (end.Equals("m4a") || end.Equals("mp3") || end.Equals("mid")
                || end.Equals("xmf") || end.Equals("ogg") || end.Equals("wav"))
        {
            type = "audio";
        }
        else if (end.Equals("3gp") || end.Equals("mp4"))
        {
            type = "video";
        }
        else if (end.Equals("jpg") || end.Equals("gif") || end.Equals("png")
                || end.Equals("jpeg") || end.Equals("bmp"))
        {
            type = "image";
        }
        else if (end.Equals("apk"))
        {
            type = "application/vnd.android.package-archive";
        }
        else
        {
            type = "*";
        }
        if (!end.Equals("apk"))
        {
            type += "/*";
        }
        return type;
    }


    #region 文件浏览器

    protected override void BrowserFile(X1File openFile)
    {
        string[] fileUrl = null;
        string[] fileName = null;
        List<X1File> list = null;
        int index = 0;
        bool isPhoto = false;
        if (openFile.getType() == 0)
        {
            isPhoto = true;
            list = photoFiles;
        }
        else
        {
            isPhoto = false;
            list = videoFiles;
        }
        int listSize = list.Count;
        fileUrl = new string[listSize];
        fileName = new string[listSize];
        for (int i = 0; i < listSize; i++)
        {
            fileName[i] = list[i].getName();
            if (isPhoto)
                fileUrl[i] = "file:///" + list[i].getLocation();
            else
                fileUrl[i] = list[i].getLocation();
            // The match ignores case and keeps the last matching entry; without a match the viewer
            // starts at index 0.
            if (fileName[i].ToLower() == openFile.getName().ToLower())
            {
                index = i;
            }
        }
        if (null == fileUrl || 0 >= fileUrl.Length)
        {
            return;
        }

        UIController.GetInstance().OpenShowPhotoView(isPhoto ?  ThreeDView.ThreeDType.TDT_SHOW_PHOTO : ThreeDView.ThreeDType.TDT_SHOW_VIDEO, fileName, fileUrl, index, false);
    }
    #endregion

    public void OpenSelectDirectoryDialog()
    {
    }
}
