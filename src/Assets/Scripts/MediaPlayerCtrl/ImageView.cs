/*
 * Downloads an image from a URL with WWW inside a coroutine and shows the percent progress on a
 * waiting indicator. It then loads the image into a reused Texture2D and passes it to the panorama
 * plugin. It lowers the global texture limit when the image is wider than the device's maximum
 * texture size.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ImageView : MonoBehaviour
{

    WWW mWWW;
    public GameObject mWaitingObj;
    public Text mWaitingText;

    Texture2D mTexture;
    public int GetTextureWidth()
    {
        if (mTexture)
        {
            return mTexture.width;
        }

        return 0;
    }

    void Clear()
    {
        if (mWWW != null)
        {
            mWWW.Dispose();
            mWWW = null;
        }
    }

    public  IEnumerator  OpenPhoto(string url)
    {
        gameObject.SetActive(true);

        // Disposes any earlier download so that repeated calls do not leave the previous request
        // open.
        Clear();

        mWaitingObj.SetActive(true);

        mWWW = new WWW(url);
        while (!mWWW.isDone)
        {
            mWaitingText.text = (int)(mWWW.progress * 100) + "";
            yield return new WaitForSeconds(0.05f);

        }
        mWaitingObj.SetActive(false);
        if (string.IsNullOrEmpty(mWWW.error))
        {
            // The texture is created once and reused by later calls; the 4x4 size is replaced when
            // the image loads into it.
            if (!mTexture)
                mTexture = new Texture2D(4, 4, TextureFormat.ARGB32, true);


            mWWW.LoadImageIntoTexture(mTexture);

            Debug.LogWarning("maxTextureSize: " + SystemInfo.maxTextureSize + " mTexture.width: " + mTexture.width + " mTexture.height: " + mTexture.height);

            // Example: a maxTextureSize of 8192 with a width of 12000 fails the first check, and
            // since 8192 >= 6000 the limit becomes 1.
            if (SystemInfo.maxTextureSize >= mTexture.width)
            {
                QualitySettings.masterTextureLimit = 0;
            }
            else if (SystemInfo.maxTextureSize >= mTexture.width / 2)
            {
                QualitySettings.masterTextureLimit = 1;
            }
            else if (SystemInfo.maxTextureSize >= mTexture.width / 4)
            {
                QualitySettings.masterTextureLimit = 2;
            }
            else
                QualitySettings.masterTextureLimit = 3;

            UIController.GetInstance().mThreeDView.mPanoHPlugin.SetTexture(mTexture);
        }
        else
        {
            Debug.LogError(url + " error:" + mWWW.error);
        }
    }

    public void DestroyTexture()
    {
        if (mTexture)
        {
            Destroy(mTexture);
        }
    }
}
