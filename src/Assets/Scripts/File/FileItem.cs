/*
 * Fills one row of a recycled file list from its parent fragment's combined video-then-photo
 * lists, and draws that row's thumbnail through a texture cache that every row shares. Refresh
 * maps the row's position to a file, sets its labels, toggle and buttons from the edit and
 * download state, then picks the image path. SetPosition repeats Refresh once a parent is known,
 * so a row rebinds whenever the scroller moves it. Clicks hand the bound file back to the parent
 * fragment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class FileItem : ListItem
{
    /// <summary>
    /// The file this row currently shows. It is null when the position is past the end of both
    /// lists, and the click handlers then do nothing.
    /// </summary>
    private X1File mData;

    private FileFragmentBase mParent;

    public Text mTitle;
    public Text mDesc;
    public RawImage mImage;
    public GameObject mVideoTag;
    public GameObject mDownloadImage;
    public Toggle mSelectToggle;
    public GameObject mDownLoadButton;
    private bool mIsDownload = false;



    /// <summary>
    /// Rebinding here needs a parent set by an earlier Refresh. Before that only the position is
    /// stored, and later calls reuse the last download flag.
    /// </summary>
    public override void SetPosition(int pos)
    {
        base.SetPosition(pos);
        if (mParent)
        {
            Refresh(mParent,mIsDownload);
        }
    }

    public override void Refresh(ListAdapter parent, bool isDownload)
    {
        mParent = parent as FileFragmentBase;
        mIsDownload = isDownload;
        mData = null;
        // Positions index videos first, then photos. With 3 videos and 2 photos, position 4 gives
        // photoFiles[1], while position 5 leaves mData null and the widgets keep whatever they
        // showed before.
        if (mPosition >= 0)
        {
            if (mPosition < mParent.videoFiles.Count)
            {
                mData = mParent.videoFiles[mPosition];
            }
            else if (mPosition < mParent.videoFiles.Count + mParent.photoFiles.Count)
            {
                mData = mParent.photoFiles[mPosition - mParent.videoFiles.Count];
            }
        }

        if (mData != null)
        {
            mTitle.text = mData.getName();
            mDesc.text = CCGlobal.getFileSizeInByte2M(mData.getSize());
            mVideoTag.SetActive(mData.getType() != 0);
            mSelectToggle.gameObject.SetActive(mParent.isEditMode);
            if (mParent.isEditMode)
            {
                mSelectToggle.isOn = mData.getEditing();
            }
            mDownloadImage.SetActive(isDownload && mData.getDownLoad());
            // The download button shows only outside download view and edit mode, and only while
            // no copy exists in the media folder.
            mDownLoadButton.SetActive(!isDownload && !File.Exists(CCGlobal.MEDIA_DIR + "/" + mData.getName()) && !mParent.isEditMode);
            int loadWay = 0;
            string path = String.Empty;
            string mediaPath = CCGlobal.MEDIA_DIR + Path.DirectorySeparatorChar + mData.getName();
            string cachePath = CCGlobal.DOWNLOAD_DIR + Path.DirectorySeparatorChar + mData.getName();
            
            // A copy in the media folder overrides one in the download cache, so when both exist
            // loadWay ends at 2. With neither, 0 leaves the row pointing at the remote URL.
            if (File.Exists(cachePath))
            {
                loadWay = 1;
            }

            if (File.Exists(mediaPath))
            {
                loadWay = 2;
            }


            if (loadWay == 2)
            {
                mDesc.text += StringRes.GetStringByName("file_has_downloaded");
                path = mediaPath;
                if (mData.getName() == FileDevFragment.dlName)
                {
                    // Progress is a fraction scaled to a whole percent, so 0.456 shows as 45.
                    mDesc.text += string.Format(StringRes.GetStringByName("file_downloading_in_progress"), (int)(FileDevFragment.dlProgress * 100));
                }
            }
            else if (loadWay == 0)
            {
                if (mData.getName() == FileDevFragment.dlName)
                {
                    mDesc.text += string.Format(StringRes.GetStringByName("file_downloading_in_progress"), (int)(FileDevFragment.dlProgress*100));
                }
                path = mData.getUrl();

            }
            else if (loadWay == 1)
            {
                mDesc.text += StringRes.GetStringByName("file_has_cached");
                path = cachePath;
            }

            // The texture is cleared first so a recycled row never keeps the previous file's
            // picture. Photos use their own file and videos switch to their local thumbnail path.
            // Any miss leaves the texture null and falls through to the default icon.
            mImage.texture = null;
            if (!string.IsNullOrEmpty(path) && mData.getType() == 0 && File.Exists(path))
            {
                mImage.texture = GetTextureFormName(path);
            }
            if (!string.IsNullOrEmpty(path) && mData.getType() == 1)
            {
                path = mData.getThumbLocal();
                if (File.Exists(path))
                {
                    mImage.texture = GetTextureFormName(path);
                }
            }

            if (mImage.texture == null)
                mImage.texture = UIController.GetInstance().mMainView.mGalleryView.default_icon;

        }
    }
    static Dictionary<string, Texture2D> mNameToTexture = new Dictionary<string, Texture2D>();
    static List<string> mTextureNames = new List<string>(); // the cached ones, the least recently shown first
    /// <summary>
    /// A cached texture is returned and its name moved to the end of the recency list; otherwise
    /// the file is decoded from disk. Only names containing ".bmp" are decoded, so any other
    /// existing file yields null, nothing is cached, and Refresh shows the default icon. Early
    /// exits return the default icon without caching it.
    /// </summary>
    private Texture2D GetTextureFormName(string name)
    {
        Texture2D tmp;
        if (mNameToTexture.TryGetValue(name, out tmp))
        {
            mTextureNames.Remove(name);
            mTextureNames.Add(name);
            return tmp;
        }

        if (!File.Exists(name))
        {
           return UIController.GetInstance().mMainView.mGalleryView.default_icon;
        }

        // Once more than 50 textures are held, one is evicted and destroyed before the new one is
        // added, so the cache tops out at 51 entries. The destroyed texture is shared by every row
        // that showed it.
        if (mNameToTexture.Count > 50)
        {
            if (mTextureNames.Count > 0)
            {
                var oldest = mTextureNames[0];
                Destroy(mNameToTexture[oldest]);
                mNameToTexture.Remove(oldest);
                mTextureNames.Remove(oldest);
            }
        }

        

        if (name.ToLower().Contains(".bmp"))
        {
            using (FileStream fileStream = File.OpenRead(name))
            {

                // A fixed 54-byte header is assumed, and every byte after it is fed as raw pixel
                // data to an RGB24 texture. The first two header bytes must match fixed values, or
                // the default icon is returned.
                if (fileStream.Length < 54)
                {
                    return UIController.GetInstance().mMainView.mGalleryView.default_icon;
                }
                byte[] header = new byte[54];
                byte[] pixels = new byte[fileStream.Length - 54];
                fileStream.Read(header, 0, 54);
                fileStream.Read(pixels, 0, pixels.Length);

                if (header[0] != 66 || header[1] != 77)
                {
                    return UIController.GetInstance().mMainView.mGalleryView.default_icon;
                }

                try
                {
                    int width = 0;
                    int height = 0;
                    // Width and height are read as 32-bit little-endian integers at offsets 18 and
                    // 22. They are assembled by hand on little-endian hosts and through
                    // BitConverter otherwise.
                    if (BitConverter.IsLittleEndian)
                    {
                        width = ((int)header[18] | ((int)header[19] << 8) | ((int)header[20] << 16) | ((int)header[21] << 24));
                        height = ((int)header[22] | ((int)header[23] << 8) | ((int)header[24] << 16) | ((int)header[25] << 24));
                    }
                    else
                    {
                        width = BitConverter.ToInt32(header, 18);
                        height = BitConverter.ToInt32(header, 22);
                    }
                    Debug.LogFormat("wid:{0}, height:{1}",width,height);
                    Debug.LogError(BitConverter.IsLittleEndian);
                    tmp = new Texture2D(width,height,TextureFormat.RGB24,false);
                    // Any exception while creating or filling the texture returns the default
                    // icon, uncached.
                    tmp.LoadRawTextureData(pixels);
                }
                catch (Exception)
                {
                    return UIController.GetInstance().mMainView.mGalleryView.default_icon;
                }
                tmp.Apply();
            }
        }

        // Only a decoded texture is cached; a null result is returned uncached.
        if(tmp)
        {
            mNameToTexture.Add(name,tmp);
            mTextureNames.Add(name);
        }

        return tmp;
    }

    /// <summary>
    /// The file is marked for direct download before it is passed to the parent, and then the
    /// gallery view is signalled with option 2.
    /// </summary>
    public void OnClickDownloadButton()
    {
        Debug.LogError("**** OnClickDownloadButton ****");
         if (mData != null)
         {
             mData.isDirectDownload = true;
             mParent.onChildClickOpt(mData);
            UIController.GetInstance().mMainView.mGalleryView.confirmClickReturn(2);
         }
    }

    public void OnClickItem()
    {
         if (mData != null)
         {
             mParent.onChildClickOpt(mData);
         }
    }
}
