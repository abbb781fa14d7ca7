/*
 * Shows panoramic photos and videos through one of several child display objects chosen by a mode
 * enum, and turns touch, mouse and wheel input into rotation, panning and zoom of that child and
 * the main camera. Open sets the content type and calls OnShowModeTypeChange, which activates the
 * child at index mode minus one, picks the normal or VR camera and sizes the camera to the child's
 * aspect ratio. Update then applies drag inertia, double-click zoom and pinch or wheel zoom each
 * frame, easing the camera toward mDoubleClickScaleSize. SaveTexture and TranseCode render the
 * current view off-screen at a chosen width: SaveTexture writes one JPEG, while TranseCode renders
 * a frame per decoded video frame and passes the pixels through a two-slot buffer to a native
 * encoder on a worker thread. The static cancelRecord and mLastFileSavePath are shared with dialog
 * callbacks, that thread and other views.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.IO;
using System.Threading;
using System;
using System.Runtime.InteropServices;
using System.Text;
public class ThreeDView : MonoBehaviour
{
    /// <summary>
    /// Values double as child indices: OnShowModeTypeChange picks child (value - 1), so SMT_ONED
    /// uses child 0 and SMT_VR child 8. SMT_NONE selects nothing, SMT_MAX is the excluded upper
    /// bound, and SMT_FISHEYE (12) sits past it, is admitted by an explicit check and maps to child
    /// 11.
    /// </summary>
    public enum ShowModeType
    {
        SMT_NONE = 0,
        SMT_ONED,
        SMT_TWOD,
        SMT_SPHERE_OUT,
        SMT_SPHERE_IN,
        SMT_CYLINDER_OUT,
        SMT_NORMAL,
        SMT_SINGLE_Left,
        SMT_SINGLE_Right,
        SMT_VR,
        SMT_ONE_EYE_PANO,
        SMT_MAX,
        SMT_FISHEYE,
    }
    /// <summary>
    /// Content source chosen in Open; TDT_PREVIEW also gets its own viewport layout in
    /// OnWindowsSizeChanged and its own sphere position in OnShowModeTypeChange.
    /// </summary>
    public enum ThreeDType
    {
        TDT_PREVIEW,
        TDT_SHOW_PHOTO,
        TDT_SHOW_VIDEO,
    }
    public PanoHPlugin mPanoHPlugin;
    public Camera mNormalCamera;
    public GameObject mVRCameraObj;
    public AudioSource audioSourceCapture;

    /// <summary>
    /// When true, non-fisheye children start from mFlipOrgQuaternion instead of mOrgQuaternion and
    /// horizontal drag direction is reversed.
    /// </summary>
    private bool mIsCamDevDirDown = false;

    /// <summary>
    /// Only has an effect in SMT_SPHERE_IN, where it swaps to the VR camera object and turns off
    /// finger rotation.
    /// </summary>
    private bool mIsGravityOn = false;

    /// <summary>
    /// Backing field for mShowModeType; write through the property so the change logic runs.
    /// </summary>
    ShowModeType _mShowModeType = ShowModeType.SMT_NONE;
    /// <summary>
    /// Previous mode, written by the property setter; Close uses it to leave VR mode.
    /// </summary>
    public ShowModeType mLastShowModeType = ShowModeType.SMT_NONE;
    Vector3 mDeltaPos;
    Vector3 mLastMousePos = Vector3.zero;

    /// <summary>
    /// Time of the last single press; a second press within 0.3 s counts as a double click.
    /// </summary>
    float mLastMouseTime = 0.0f;
    /// <summary>
    /// Per-frame drag velocities, decayed each frame to give inertia after release.
    /// </summary>
    float mXSpeed = 0.0f;
    float mYSpeed = 0.0f;
    /// <summary>
    /// Total angles applied on top of the child's base quaternion; reset on every mode change.
    /// </summary>
    float mXRotate = 0.0f;
    float mYRotate = 0.0f;
    // for scale mode
    float mLastScale = 0.0f;
    float mDeltaScale = 0.0f;
    ShowMode mSelectShowMode = null;
    /// <summary>
    /// Last seen camera pixel rect; Update compares it each frame to detect resizes.
    /// </summary>
    Rect mCameraPixelRect = new Rect();
    
    bool mIsCaptureMode;

    ThreeDType mThreeDType;

    /// <summary>
    /// Zoom target that Update eases the camera's field of view or orthographic size toward; double
    /// click, pinch, wheel and layout refits all write it.
    /// </summary>
    float mDoubleClickScaleSize = 0.0f;

    /// <summary>
    /// Shared across instances: path of the most recent saved or transcoded file.
    /// </summary>
    public static string mLastFileSavePath = null;
    /// <summary>
    /// Set by the progress dialog's cancel action and polled by the recording thread and both
    /// coroutine loops.
    /// </summary>
    public static bool cancelRecord = false;
    /// <summary>
    /// Remembered by SaveToGallery for ShowScanMediaSuccess.
    /// </summary>
    bool mShowToGallerySuccToast;
    bool mPhotoToGallery;
    public void PlayCaptureAudio()
    {
        audioSourceCapture.Play();
    }

    public ThreeDType GetthreeDType()
    {
        return mThreeDType;
    }

    /// <summary>
    /// Order matters: the type must be set before OnWindowsSizeChanged picks the viewport, and the
    /// object must be active first because that method does nothing while inactive. Each type
    /// passes a different argument to SetTexture; preview and mode setup run last so the selected
    /// child and camera size match the new layout.
    /// </summary>
    public void Open(ThreeDType t, bool isCaptureMode)
    {
        mThreeDType = t;
        gameObject.SetActive(true);
        OnWindowsSizeChanged();
        switch (mThreeDType)
        {
            case ThreeDType.TDT_PREVIEW:
                mPanoHPlugin.SetTexture(true);
                break;
            case ThreeDType.TDT_SHOW_PHOTO:
                mPanoHPlugin.SetTexture((Texture2D)null);
                break;
            case ThreeDType.TDT_SHOW_VIDEO:
                mPanoHPlugin.SetTexture(false);
                break;
        }
        OnPreviewModeChange(isCaptureMode);
        OnShowModeTypeChange();
    }

    /// <summary>
    /// Calls Init on every direct child that carries a ShowMode.
    /// </summary>
    public void InitMode()
    {
        List<ShowMode> shows = new List<ShowMode>();
        foreach (Transform tf in transform)
        {
            if (tf.GetComponent<ShowMode>() != null)
            {
                shows.Add(tf.GetComponent<ShowMode>());
            }
        }
        shows.ForEach(r => { r.Init(); });
    }

    /// <summary>
    /// Leaving VR assigns the earlier mode through the property setter, which reruns the
    /// mode-change logic before the object is hidden. Example: entering VR from SMT_SPHERE_IN and
    /// closing restores SMT_SPHERE_IN, and mLastShowModeType then becomes SMT_VR; with no earlier
    /// mode recorded, SMT_NORMAL is used.
    /// </summary>
    public void Close()
    {
        if (mShowModeType == ShowModeType.SMT_VR)
        {
            mShowModeType = mLastShowModeType == ShowModeType.SMT_NONE ? ShowModeType.SMT_NORMAL : mLastShowModeType;


            CCGlobal.isLastExitVR = true;
            
   
        }
                
        if (gameObject!=null)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only a real change does anything: the old value goes to mLastShowModeType, the scene is
    /// rebuilt, and the camera-direction flip is reapplied to the newly selected child.
    /// </summary>
    public ShowModeType mShowModeType
    {
        get
        {
            return _mShowModeType;
        }
        set
        {
            if (_mShowModeType != value)
            {
                mLastShowModeType = _mShowModeType;
                _mShowModeType = value;
                OnShowModeTypeChange();        
                SetCamDevDir(mIsCamDevDirDown);
                
            }
        }
    }

    /// <summary>
    /// Cancels any pending SetVRCameraObjActivity poll first, so switching modes during the VR
    /// rotation wait doesn't later turn VR on. Then hides every child whose name lacks "camera"
    /// (case-insensitive), activates the child for the mode and resets the rotation angles.
    /// </summary>
    private void OnShowModeTypeChange()
    {
        CancelInvoke();
        
        foreach (Transform tf in transform)
        {
            if (tf.name.ToLower().Contains("camera"))
            {
                continue;
            }
            tf.gameObject.SetActive(false);
        }

        // Accepts SMT_ONED through SMT_ONE_EYE_PANO plus SMT_FISHEYE; the children under this
        // object must follow the enum order.
        if ((mShowModeType < ShowModeType.SMT_MAX || mShowModeType == ShowModeType.SMT_FISHEYE) && mShowModeType > ShowModeType.SMT_NONE)
        {
            mSelectShowMode = transform.GetChild((int)mShowModeType - 1).GetComponent<ShowMode>();

            if (mShowModeType == ShowModeType.SMT_VR)
            {
                Screen.orientation = ScreenOrientation.LandscapeLeft;
                // VR needs landscape; cameras are switched once the screen reports it. Invoke
                // calls by method name, so renaming SetVRCameraObjActivity breaks this.
                Invoke("SetVRCameraObjActivity", 0.1f);
            }
            else
            {
                Screen.orientation = ScreenOrientation.AutoRotation;
                // Non-VR modes are persisted under "preview_mode" as their integer value.
                PlayerPrefs.SetInt("preview_mode", (int)mShowModeType);

                // With gravity on, the inside-sphere view uses the VR camera object with VR mode
                // disabled and the child's rotation zeroed.
                if (mShowModeType == ShowModeType.SMT_SPHERE_IN && mIsGravityOn)
                {
                    mVRCameraObj.SetActive(true);
                    mNormalCamera.gameObject.SetActive(false);
                    Cardboard.SDK.VRModeEnabled = false;

                    mSelectShowMode.transform.localEulerAngles = new Vector3(0, 0, 0);
                }
                else
                {
                    mNormalCamera.gameObject.SetActive(true);
                    mVRCameraObj.SetActive(false);
                }
                if (mShowModeType == ShowModeType.SMT_SPHERE_OUT)
                {
                    // Outside-sphere placement depends on content type: preview keeps z at 0,
                    // shown photos and videos use z 11.
                    if (mThreeDType == ThreeDType.TDT_PREVIEW)
                    {
                        mSelectShowMode.transform.position = new Vector3(-300, 0f, 0);
                    }
                    else
                    {
                        mSelectShowMode.transform.position = new Vector3(-300, 0f, 11f);
                    }
                }
            }
        }
        mSelectShowMode.gameObject.SetActive(true);
        mXRotate = 0.0f;
        mYRotate = 0.0f;

        // The camera's projection follows the child; the zoom code below uses orthographicSize or
        // fieldOfView to match.
        mNormalCamera.orthographic = mSelectShowMode.mIsOrthographic;

        OnPreviewModeChange(mIsCaptureMode);
        OnCameraPixelRectChange();
        SetCamDevDir(mIsCamDevDirDown);
    }

    /// <summary>
    /// Polls every 0.1 s while the screen is still portrait. Deactivating then reactivating the VR
    /// object gives its components OnDisable and OnEnable after the rotation, before VR mode is
    /// switched on.
    /// </summary>
    void SetVRCameraObjActivity()
    {
        if (Screen.height > Screen.width)
        {
            Invoke("SetVRCameraObjActivity", 0.1f);
        }
        else
        {
            mVRCameraObj.SetActive(false);
            mVRCameraObj.SetActive(true);
            Cardboard.SDK.VRModeEnabled = true;
            mNormalCamera.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Only children with exactly two sub-objects are changed: both are hidden, the first is shown,
    /// the aspect ratio is set to 2.2 and the camera is refitted.
    /// </summary>
    public void OnPreviewModeChange(bool isCaptureMode)
    {
        mIsCaptureMode = isCaptureMode;
        if (mSelectShowMode && mSelectShowMode.transform.childCount == 2)
        {

            foreach (Transform t in mSelectShowMode.transform)
            {
                t.gameObject.SetActive(false);
            }

            if (isCaptureMode)
            {
                mSelectShowMode.mAspectRatio = 2.2f;
                mSelectShowMode.transform.GetChild(0).gameObject.SetActive(true);
            }
            else
            {
                mSelectShowMode.mAspectRatio = 2.2f;
                mSelectShowMode.transform.GetChild(0).gameObject.SetActive(true);
            }
            OnCameraPixelRectChange();
        }
    }

    /// <summary>
    /// Fits the child's content in the view. With an aspect ratio, orthographicSize and fieldOfView
    /// both become 50 scaled by how much wider the content is than the viewport. Example: aspect
    /// 2.2 on a 1920x1080 rect (1.778) gives 50 * 2.2 / 1.778 ≈ 61.9, whose half-width 61.9 * 1.778
    /// = 110 equals 50 * 2.2; on a viewport at least as wide the size stays 50. The result also
    /// becomes mMaxScaleSize and the zoom target.
    /// </summary>
    void OnCameraPixelRectChange()
    {
        if (mSelectShowMode && Camera.main)
        {
            float asp = mSelectShowMode.mAspectRatio;
            if (asp > 0)
            {
                float nowAsp = mCameraPixelRect.width / mCameraPixelRect.height;
                if (asp > nowAsp)
                {
                    Camera.main.orthographicSize = 50 * asp / nowAsp;
                    Camera.main.fieldOfView = 50 * asp / nowAsp;
                    mDoubleClickScaleSize = Camera.main.orthographicSize;
                }
                else
                {
                    Camera.main.orthographicSize = 50;
                    Camera.main.fieldOfView = 50;
                    mDoubleClickScaleSize = Camera.main.orthographicSize;
                }
                mSelectShowMode.mMaxScaleSize = Camera.main.orthographicSize;
            }
            else
            {
                // Without an aspect ratio only perspective children change: the view starts at
                // mMinScaleSize.
                if (!mSelectShowMode.mIsOrthographic)
                {
                    if (Camera.main)
                    {
                        Camera.main.fieldOfView = mSelectShowMode.mMinScaleSize;
                    }
                    mDoubleClickScaleSize = mSelectShowMode.mMinScaleSize;
                }
            }
        }
    }

    /// <summary>
    /// Skipped entirely while a slider is dragged. Handles a viewport resize, then one-finger or
    /// mouse drag with double-click zoom, then pinch or wheel zoom, and finally eases and clamps
    /// the zoom.
    /// </summary>
    void Update()
    {
        if (CCGlobal.isSliderDrag)
        {
            return;
        }

        // Catches viewport changes from orientation or SetFullScreenMode and refits the camera.
        if (mCameraPixelRect != mNormalCamera.pixelRect)
        {
            mCameraPixelRect = mNormalCamera.pixelRect;
            OnCameraPixelRectChange();
        }

        if (mSelectShowMode)
        {
            if (mSelectShowMode.mCanRotate || mSelectShowMode.mCanDrag)
            {
                // On mobile, drag handling runs only with zero or one touch, so a pinch doesn't
                // also rotate.
                if ((Application.isMobilePlatform && Input.touchCount <= 1) || !Application.isMobilePlatform)
                {
                    if (Input.GetMouseButtonDown(0))//Check if the left Mouse button is down
                    {
                        // A second press within 0.3 s and not over UI is a double click; resetting
                        // mLastMouseTime to 0 stops a third press from counting as another.
                        if (Time.time - mLastMouseTime < 0.3f && !EventSystem.current.IsPointerOverGameObject())
                        {
                            mLastMouseTime = 0;
                            // The second press must land within 30 pixels of the first (900 is 30
                            // squared). The zoom target toggles: more than 0.5 away from the
                            // smaller bound goes there, otherwise to the larger one; Min and Max
                            // make the order of mMinScaleSize and mMaxScaleSize irrelevant.
                            if ((Input.mousePosition - mLastMousePos).sqrMagnitude < 900f)
                            {
                                if (!mSelectShowMode.mIsOrthographic)
                                {
                                    if (Mathf.Abs(Camera.main.fieldOfView - Mathf.Min(mSelectShowMode.mMinScaleSize, mSelectShowMode.mMaxScaleSize)) > 0.5f)
                                    {
                                        mDoubleClickScaleSize = Mathf.Min(mSelectShowMode.mMinScaleSize, mSelectShowMode.mMaxScaleSize);
                                    }
                                    else
                                    {
                                        mDoubleClickScaleSize = Mathf.Max(mSelectShowMode.mMinScaleSize, mSelectShowMode.mMaxScaleSize);
                                    }
                                }
                                else
                                {
                                    if (Mathf.Abs(Camera.main.orthographicSize - Mathf.Min(mSelectShowMode.mMinScaleSize, mSelectShowMode.mMaxScaleSize)) > 0.5f)
                                    {
                                        mDoubleClickScaleSize = Mathf.Min(mSelectShowMode.mMinScaleSize, mSelectShowMode.mMaxScaleSize);
                                    }
                                    else
                                    {
                                        mDoubleClickScaleSize = Mathf.Max(mSelectShowMode.mMinScaleSize, mSelectShowMode.mMaxScaleSize);
                                    }
                                }
                            }
                        }
                        else
                        {
                            mLastMouseTime = Time.time;
                        }
                        // Any press stops the current inertia.
                        mLastMousePos = Input.mousePosition;
                        mXSpeed = 0;
                        mYSpeed = 0;
                    }
                    else if (Input.GetMouseButton(0) && !EventSystem.current.IsPointerOverGameObject(0))
                    {
                        // Velocity is the mouse movement since last frame times the child's
                        // mSpeed; screen y is negated, so dragging up gives a negative mYSpeed.
                        mDeltaPos = Input.mousePosition - mLastMousePos;
                        mLastMousePos = Input.mousePosition;
                        if (mDeltaPos != Vector3.zero)
                        {
                            mXSpeed = mDeltaPos.x * mSelectShowMode.mSpeed;
                            mYSpeed = -mDeltaPos.y * mSelectShowMode.mSpeed;
                        }
                    }

                    if (mXSpeed != 0 || mYSpeed != 0)
                    {
                        if (mSelectShowMode.mCanRotate)
                        {
                            // With gravity on in the inside-sphere mode, drag rotation is skipped.
                            if (mShowModeType == ShowModeType.SMT_SPHERE_IN && mIsGravityOn)
                            {
                            }
                            else
                            {

                                // Vertical angle is clamped to the child's mMinY..mMaxY range.
                                mYRotate += mYSpeed;
                                if (mYRotate > mSelectShowMode.mMaxY)
                                {
                                    mYRotate = mSelectShowMode.mMaxY;
                                }
                                if (mYRotate < mSelectShowMode.mMinY)
                                {
                                    mYRotate = mSelectShowMode.mMinY;
                                }
                                // Fisheye rotates only about its local forward axis, so only
                                // horizontal drag has a visible effect.
                                if (mShowModeType == ShowModeType.SMT_FISHEYE)
                                {
                                    mXRotate += -mXSpeed;
                                    // Rotation is rebuilt from the base quaternion each frame with
                                    // the total angles rather than added to the current rotation,
                                    // so the clamp on mYRotate holds.
                                    mSelectShowMode.transform.localRotation = mSelectShowMode.mOrgQuaternion;

                                    mSelectShowMode.transform.Rotate(Vector3.forward, mXRotate, Space.Self);
                                }
                                else
                                {
                                    // Resets this object's scale and the "FbButtom" child's pose
                                    // to the same values SetCamDevDir uses.
                                    transform.localScale = new Vector3(1f, 1f, 1f);
                                    transform.Find("FbButtom").transform.localPosition = new Vector3(0f, -45f, 17f);
                                    transform.Find("FbButtom").transform.localRotation = Quaternion.Euler(90f, 180f, 0f);
                                    
                                    // Yaw about the child's local up, then pitch about world
                                    // right; with the camera-direction flip the yaw sign is
                                    // reversed to match the flipped base.
                                    mXRotate += mIsCamDevDirDown ? -mXSpeed : mXSpeed;
                                    mSelectShowMode.transform.localRotation = mIsCamDevDirDown ? mSelectShowMode.mFlipOrgQuaternion : mSelectShowMode.mOrgQuaternion;

                                    mSelectShowMode.transform.Rotate(Vector3.up, mXRotate, Space.Self);
                                    mSelectShowMode.transform.Rotate(Vector3.right, mYRotate, Space.World);
                                }
                            }
                        }
                        else if (mSelectShowMode.mCanDrag)
                        {
                            // Drag-only children are panned instead, then kept covering the view
                            // by FixPosition.
                            Vector3 vp = mSelectShowMode.transform.localPosition;
                            vp.x += mXSpeed;
                            vp.y -= mYSpeed;
                            mSelectShowMode.transform.localPosition = vp;
                            FixPosition();
                        }

                        // Inertia decays 10% per frame and snaps to zero under 0.001; a speed of 1
                        // reaches zero after 66 frames (0.9^66 ≈ 0.00096).
                        mXSpeed *= 0.9f;
                        mYSpeed *= 0.9f;
                        if (Mathf.Abs(mXSpeed) < 0.001f)
                        {
                            mXSpeed = 0.0f;
                        }
                        if (Mathf.Abs(mYSpeed) < 0.001f)
                        {
                            mYSpeed = 0.0f;
                        }
                    }
                }
            }
        }
        // Zoom runs only for children that allow it and needs a main camera.
        if (mSelectShowMode && mSelectShowMode.mCanScale && Camera.main)
        {
            if (Application.isMobilePlatform)
            {
                // The frame the second finger lands records the start distance; later frames apply
                // the change in distance.
                if (Input.touchCount == 2)
                {
                    if (Input.GetTouch(1).phase == TouchPhase.Began)//当出现多点触摸时， 刚开始的两点距离 
                    {
                        mLastScale = (Input.GetTouch(0).position - Input.GetTouch(1).position).magnitude;

                    }
                    else if (!EventSystem.current.IsPointerOverGameObject(0) && !EventSystem.current.IsPointerOverGameObject(1))
                    {

                        float distance = (Input.GetTouch(0).position - Input.GetTouch(1).position).magnitude; //得到两点距离 
                        mDeltaScale = distance - mLastScale;
                        mLastScale = distance;
                        if (mDeltaScale != 0)
                        {
                            if (!mSelectShowMode.mIsOrthographic)
                            {
                                // Spreading fingers by 20 pixels lowers the value by 10, zooming
                                // in; it also becomes the zoom target so the easing below doesn't
                                // pull it back.
                                Camera.main.fieldOfView -= mDeltaScale * 0.5f;
                                mDoubleClickScaleSize = Camera.main.fieldOfView;
                            }
                            else
                            {
                                Camera.main.orthographicSize -= mDeltaScale * 0.5f;
                                mDoubleClickScaleSize = Camera.main.orthographicSize;
                            }
                        }
                    }
                }
            }
            else
            {
                if (Input.GetAxis("Mouse ScrollWheel") != 0)
                {
                    if (!mSelectShowMode.mIsOrthographic)
                    {
                        // Wheel input is scaled by 30; scrolling forward zooms in.
                        Camera.main.fieldOfView -= Input.GetAxis("Mouse ScrollWheel") * 30;
                        mDoubleClickScaleSize = Camera.main.fieldOfView;
                    }
                    else
                    {
                        Camera.main.orthographicSize -= Input.GetAxis("Mouse ScrollWheel") * 30;
                        mDoubleClickScaleSize = Camera.main.orthographicSize;
                    }
                }
            }

            // Panned children are re-clamped because the visible area changes with zoom.
            if (mSelectShowMode.mCanDrag)
            {
                FixPosition();
            }

            // Eases toward the target at 30 * deltaTime per frame (0.5 at 60 fps), then clamps to
            // the child's bounds; a clamp also moves the target so the easing stops there.
            if (!mSelectShowMode.mIsOrthographic)
            {
                Camera.main.fieldOfView = Mathf.Lerp(Camera.main.fieldOfView, mDoubleClickScaleSize, 30f * Time.deltaTime);
                if (Camera.main.fieldOfView < Mathf.Min(mSelectShowMode.mMinScaleSize, mSelectShowMode.mMaxScaleSize))
                {
                    Camera.main.fieldOfView = Mathf.Min(mSelectShowMode.mMinScaleSize, mSelectShowMode.mMaxScaleSize);
                    mDoubleClickScaleSize = Camera.main.fieldOfView;
                }
                else if (Camera.main.fieldOfView > Mathf.Max(mSelectShowMode.mMinScaleSize, mSelectShowMode.mMaxScaleSize))
                {
                    Camera.main.fieldOfView = Mathf.Max(mSelectShowMode.mMinScaleSize, mSelectShowMode.mMaxScaleSize);
                    mDoubleClickScaleSize = Camera.main.fieldOfView;
                }
            }
            else
            {
                Camera.main.orthographicSize = Mathf.Lerp(Camera.main.orthographicSize, mDoubleClickScaleSize, 30f * Time.deltaTime);
                if (Camera.main.orthographicSize < Mathf.Min(mSelectShowMode.mMinScaleSize, mSelectShowMode.mMaxScaleSize))
                {
                    Camera.main.orthographicSize = Mathf.Min(mSelectShowMode.mMinScaleSize, mSelectShowMode.mMaxScaleSize);
                    mDoubleClickScaleSize = Camera.main.orthographicSize;
                }
                else if (Camera.main.orthographicSize > Mathf.Max(mSelectShowMode.mMinScaleSize, mSelectShowMode.mMaxScaleSize))
                {
                    Camera.main.orthographicSize = Mathf.Max(mSelectShowMode.mMinScaleSize, mSelectShowMode.mMaxScaleSize);
                    mDoubleClickScaleSize = Camera.main.orthographicSize;
                }
            }
        }
    }
    /// <summary>
    /// Keeps a panned child's content covering the view. hOrtho is the view's half-width in world
    /// units and wm the content's half-width, 50 times the aspect ratio, doubled for SMT_ONED and
    /// quadrupled for SMT_TWOD; pp is the slack. Example: aspect 2.2, size 50 and a 16:9 viewport
    /// give hOrtho 88.9, wm 110 and x limited to ±21.1.
    /// </summary>
    void FixPosition()
    {
        Vector3 vp = mSelectShowMode.transform.localPosition;

        float hOrtho = mNormalCamera.orthographicSize * mCameraPixelRect.width / mCameraPixelRect.height;

        float wm = 50f * mSelectShowMode.mAspectRatio;
        if (mShowModeType == ShowModeType.SMT_ONED)
        {
            wm *= 2;
        }
        else if (mShowModeType == ShowModeType.SMT_TWOD)
        {
            wm *= 4;
        }
        float pp = wm - hOrtho;
        if (pp > 0.0f)
        {
            // The one- and two-row strips wrap instead of clamping: with wm 220, x at 140 is past
            // pp 131.1 and jumps to -80.
            if (mShowModeType == ShowModeType.SMT_ONED || mShowModeType == ShowModeType.SMT_TWOD)
            {
                if (vp.x > pp)
                {
                    vp.x -= wm;
                }
                if (vp.x < -pp)
                {
                    vp.x += wm;
                }
            }
            else
            {
                if (vp.x > pp)
                {
                    vp.x = pp;
                }
                if (vp.x < -pp)
                {
                    vp.x = -pp;
                }
            }
        }
        else
        {
            // Content narrower than the view is centered.
            vp.x = 0;
        }

        // Vertically the content's half-height is a fixed 50, so y may move only by what the view
        // leaves uncovered.
        pp = 50f - mNormalCamera.orthographicSize;
        if (pp > 0.0f)
        {
            if (vp.y > pp)
            {
                vp.y = pp;
            }
            if (vp.y < -pp)
            {
                vp.y = -pp;
            }
        }
        else
        {
            vp.y = 0;
        }

        mSelectShowMode.transform.localPosition = vp;
    }

    /// <summary>
    /// Full screen uses the whole viewport on black; otherwise the viewport starts halfway up, is
    /// 0.43 of the screen tall and sits on white.
    /// </summary>
    public void SetFullScreenMode(bool b)
    {
        if (b)
        {
            mNormalCamera.rect = new Rect(0f, 0f, 1f, 1f);
            mNormalCamera.backgroundColor = Color.black;
        }
        else
        {
            mNormalCamera.rect = new Rect(0f, 0.5f, 1f, 0.43f);
            mNormalCamera.backgroundColor = Color.white;
        }
    }

    /// <summary>
    /// Does nothing while inactive. Preview uses the whole viewport in landscape and the upper band
    /// in portrait; shown photos and videos always get the whole viewport.
    /// </summary>
    public void OnWindowsSizeChanged()
    {
    	if (isActiveAndEnabled)
    	{
        switch (mThreeDType)
        {
            case ThreeDType.TDT_PREVIEW:
                if (Screen.height <= Screen.width)
                {
                    mNormalCamera.rect = new Rect(0f, 0f, 1f, 1f);
                    mNormalCamera.backgroundColor = Color.black;

                }
                else
                {
                    mNormalCamera.rect = new Rect(0f, 0.5f, 1f, 0.43f);
                    mNormalCamera.backgroundColor = Color.black;
                }
                break;
            case ThreeDType.TDT_SHOW_PHOTO:
            case ThreeDType.TDT_SHOW_VIDEO:
                mNormalCamera.rect = new Rect(0f, 0f, 1f, 1f);
                mNormalCamera.backgroundColor = Color.black;
                break;
        	}
        }
    }
    
    /// <summary>
    /// The camera-direction toggle is hidden in fisheye and the gravity toggle shown only inside a
    /// sphere. The first persistent listener is muted while isOn is synced, so loading state
    /// doesn't fire the toggle's handler; each toggle needs at least one persistent listener.
    /// </summary>
    public void SetGravityAndCamDirToggle(Toggle gravity, Toggle camDir)
    {
        camDir.gameObject.SetActive(!(mShowModeType == ShowModeType.SMT_FISHEYE));
        gravity.gameObject.SetActive(mShowModeType == ShowModeType.SMT_SPHERE_IN);

        camDir.onValueChanged.SetPersistentListenerState(0, UnityEventCallState.Off);
        camDir.isOn = mIsCamDevDirDown;
        camDir.onValueChanged.SetPersistentListenerState(0, UnityEventCallState.RuntimeOnly);

        gravity.onValueChanged.SetPersistentListenerState(0, UnityEventCallState.Off);
        gravity.isOn = mIsGravityOn;
        gravity.onValueChanged.SetPersistentListenerState(0, UnityEventCallState.RuntimeOnly);
    }

    public bool GetCamDevDirDwon()
    {
        return mIsCamDevDirDown;
    }

    public void OnClickCamDevDirToggle(bool isOn)
    {
        SetCamDevDir(isOn);
    }

    /// <summary>
    /// Stores the flag and, unless in fisheye or with no child selected, resets the base
    /// orientation to the flipped or original quaternion. Only the inside-sphere mode also clears
    /// the angles; elsewhere the old angles are reapplied on the next drag.
    /// </summary>
    private void SetCamDevDir(bool isDown)
    {
        Debug.LogError("SetCamDevDir");
        mIsCamDevDirDown = isDown;
        if (mShowModeType != ShowModeType.SMT_FISHEYE && mSelectShowMode)
        {
            
            transform.localScale = new Vector3(1f, 1f, 1f);
            transform.Find("FbButtom").transform.localPosition = new Vector3(0f, -45f, 17f);
            transform.Find("FbButtom").transform.localRotation = Quaternion.Euler(90f, 180f, 0f);
            
           
            mSelectShowMode.transform.localRotation = mIsCamDevDirDown ? mSelectShowMode.mFlipOrgQuaternion : mSelectShowMode.mOrgQuaternion;

            if (mShowModeType == ThreeDView.ShowModeType.SMT_SPHERE_IN)
            {
                mXRotate = 0f;
                mYRotate = 0f;
                mSelectShowMode.transform.Rotate(Vector3.right, mYRotate, Space.World);
            }
        }
    }

    /// <summary>
    /// Rebuilds the whole mode so the inside-sphere view swaps between the normal and VR camera
    /// objects.
    /// </summary>
    public void OnClickGravityToggle(bool isOn)
    {
        mIsGravityOn = isOn;
        OnShowModeTypeChange();
    }

    /// <summary>
    /// The main thread renders one frame per new decoded frame number into frameBuffers, and a
    /// worker thread passes filled slots to the native encoder. Without cancel, the result is
    /// rewritten with spatial metadata as "VR_" plus the file name and the intermediate file is
    /// deleted.
    /// </summary>
    public IEnumerator TranseCode( ThreeDType type, string name, string path, int width, float frameRate, float TotalFrame )
    {
        // Example: name "Clip.MP4" in SMT_SPHERE_IN (4) gives "clip_3.mp4" under path.
        string videoSavePath = path + "/" + name.ToLower().Replace(".mp4", "_") + ((int)mShowModeType - 1).ToString() + ".mp4";

        ThreeDView.cancelRecord = false;
        float bitRate = 10;
        Debug.LogError("videoSavePath: " + videoSavePath);
        yield return new WaitForFixedUpdate();

        RenderTexture renderTexture = null;

        // Output aspect is 1.333 for the outside cylinder, 1 for the outside sphere, else the
        // child's ratio if positive, else 1; height is width over it, truncated.
        float aspectRatio = 1;
        if (mShowModeType == ShowModeType.SMT_CYLINDER_OUT)
        {
            aspectRatio = 1.333f;
        }
        else if (mShowModeType == ShowModeType.SMT_SPHERE_OUT)
        {
            aspectRatio = 1f;
        }
        else if (mSelectShowMode.mAspectRatio > 0)
        {
            aspectRatio = mSelectShowMode.mAspectRatio;
        }

        int height = (int)(width / aspectRatio);

        if (type == ThreeDType.TDT_SHOW_VIDEO)
        {
            // Odd heights drop one row so video dimensions stay even.
            if (height % 2 == 1)
            {
                height--;
            }
            // Bit rate grows with pixels per second against the fixed constant from a base of 10:
            // 2048x1024 at 30 fps gives about 12.98, sent to StartRecord as roughly 13.6 million
            // after multiplying by 1024 * 1024.
            bitRate *= width * height * frameRate / 4.84704e+07f;
        }

        // The camera is disabled so it renders only on the explicit Render calls, and its
        // orthographic size is forced to 50 to frame the whole content; the previous size is
        // restored afterwards.
        renderTexture = RenderTexture.GetTemporary(width, height, 16, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
        RenderTexture currentActiveRT = RenderTexture.active;
        RenderTexture.active = renderTexture;
        mNormalCamera.targetTexture = renderTexture;

        float lastOrthographicSize = mNormalCamera.orthographicSize;
        mNormalCamera.orthographicSize = 50.0f;

        mNormalCamera.enabled = false;
        Texture2D needEncodeTex = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGB24, false);

        // Old output at the same path is removed first.
        if (File.Exists(videoSavePath))
        {
            File.Delete(videoSavePath);
        }

        string processMessage = string.Format(StringRes.GetStringByName("is_expansionint_video"), 0, (int)TotalFrame);
        // The dialog's cancel action only sets the static flag; both loops and the worker thread
        // poll it.
        UIController.GetInstance().mMidDialog.Show(processMessage, null, delegate
        {
            ThreeDView.cancelRecord = true;
        });
        UIController.GetInstance().mShowPhotosView.mVideoView.ShowProgressGroup(false);
        ShowPhotosView.mMediaPlayerCtrl.Pause();
        // Playback is paused and held for one second before rewinding to the start and resetting
        // the record frame number to 0.
        yield return new WaitForSeconds(1f);

        ShowPhotosView.mMediaPlayerCtrl.SetSeekBarValue(0f);
        int lastFrameNumber = 0;
        UNJni.UnitySetCurrentRecordFrameNumber(0);
        int renderedCount = 0;
        int lastBufferIndex = -1;
        // Two-slot handoff between this coroutine and the thread: a null slot is free, a non-null
        // one waits for encoding. lastBufferIndex marks the slot written most recently.
        byte[][] frameBuffers = new byte[2][];
        // Stays 1 until the thread stores StartRecord's result; the coroutine waits for that
        // change.
        int recordState = 1;

        Thread recordThread = new Thread(() =>
        {
            recordState = UNJni.StartRecord(videoSavePath, width, height, frameRate, (int)(bitRate * 1024f * 1024f));
            ShowPhotosView.mMediaPlayerCtrl.Play();
            // Runs until playback reports the end of recording and both slots are drained, or
            // until cancel.
            while ((!UIController.GetInstance().mShowPhotosView.mVideoView.IsEndOfRecord() || frameBuffers[0] != null || frameBuffers[1] != null) && !ThreeDView.cancelRecord)
            {
                Thread.Sleep(1);
                int bufferIndex = -1;
                if (frameBuffers[0] != null && frameBuffers[1] != null)
                {
                    // When both slots are full the one not written last is the older, so frames
                    // leave in order.
                    bufferIndex = (lastBufferIndex != -1) ? 1 - lastBufferIndex : 0;
                }
                else if (frameBuffers[0] != null)
                {
                    bufferIndex = 0;
                }
                else if (frameBuffers[1] != null)
                {
                    bufferIndex = 1;
                }

                if (bufferIndex != -1)
                {
                    // Pinned so the native side gets a fixed address; freed even if RecordFrame
                    // throws, then the slot is cleared to hand it back.
                    GCHandle handle = GCHandle.Alloc(frameBuffers[bufferIndex], GCHandleType.Pinned);
                    try
                    {
                        UNJni.RecordFrame(handle.AddrOfPinnedObject());
                    }
                    finally
                    {
                        handle.Free();
                    }
                    frameBuffers[bufferIndex] = null;
                }
            }
            UNJni.StopRecord();
            // Canceled output is deleted once the encoder has stopped.
            if (ThreeDView.cancelRecord && File.Exists(videoSavePath))
            {
                File.Delete(videoSavePath);
            }
        });
        Debug.LogError("start record...");
        recordThread.Start();

        while (recordState == 1)
        {
            yield return new WaitForSeconds(0.1f);
        }

        Debug.LogError("end record...");
        int lastTargetFrameRate = Application.targetFrameRate;
        // The frame-rate setting is -1 during the render loop and restored afterwards.
        Application.targetFrameRate = -1;

        while (!UIController.GetInstance().mShowPhotosView.mVideoView.IsEndOfRecord() && !ThreeDView.cancelRecord)
        {
            int currentFrameNumber = UNJni.UnityGetCurrentFrameNumber();
            // Renders only when the decoder has moved past the last rendered frame and a slot is
            // free; otherwise waits for the next fixed update.
            if (lastFrameNumber >= currentFrameNumber || (frameBuffers[0] != null && frameBuffers[1] != null))
            {
                yield return new WaitForFixedUpdate();
                continue;
            }

            try
            {
                RenderTexture.active = renderTexture;
                mNormalCamera.Render();
                // Reads the render into the RGB24 texture, restores the previous active render
                // texture and reports the frame number back to the native side.
                needEncodeTex.ReadPixels(new Rect(0, 0, needEncodeTex.width, needEncodeTex.height), 0, 0);
                RenderTexture.active = currentActiveRT;
                lastFrameNumber = currentFrameNumber;
                UNJni.UnitySetCurrentRecordFrameNumber(lastFrameNumber);
                UIController.GetInstance().mMidDialog.SetTitle(string.Format(StringRes.GetStringByName("is_expansionint_video"), renderedCount, (int)TotalFrame));
                // The first rendered frame is not queued; from the second on, pixels go into a
                // free slot.
                if (renderedCount != 0)
                {
                    if (frameBuffers[0] == null)
                    {
                        frameBuffers[0] = needEncodeTex.GetRawTextureData();
                        lastBufferIndex = 0;
                    }
                    else if (frameBuffers[1] == null)
                    {
                        frameBuffers[1] = needEncodeTex.GetRawTextureData();
                        lastBufferIndex = 1;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            // Counted even if rendering threw, so the dialog's progress keeps advancing.
            renderedCount++;
        }

        // Waits for the worker thread to stop the encoder before the camera and render texture are
        // restored.
        while (recordThread.IsAlive)
        {
            yield return new WaitForSeconds(0.1f);
        }

        Application.targetFrameRate = lastTargetFrameRate;
        ShowPhotosView.mMediaPlayerCtrl.Pause();
        ShowPhotosView.mMediaPlayerCtrl.SetSeekBarValue(0f);
        Debug.LogError("start merge video and audio...");
        // -1 marks that no recording is running; OnApplicationQuit sets the same value.
        UNJni.UnitySetCurrentRecordFrameNumber(-1);
        Debug.LogError("end merge video and audio!");

        mNormalCamera.enabled = true;
        mNormalCamera.orthographicSize = lastOrthographicSize;
        mNormalCamera.targetTexture = null;
        RenderTexture.ReleaseTemporary(renderTexture);

        UIController.GetInstance().mShowPhotosView.mVideoView.ShowProgressGroup(true);
        // The toast reports cancel or success; only success closes the dialog here.
        Toast.getInstance().Show(ThreeDView.cancelRecord ? StringRes.GetStringByName("transcode_canceled") : StringRes.GetStringByName("transcode_succ"));
        if (!ThreeDView.cancelRecord)
        {
            string dirName = Path.GetDirectoryName(videoSavePath);
            string fileName = Path.GetFileName(videoSavePath);
            SpatMetaGenerator metaGenerator = new SpatMetaGenerator();
            metaGenerator.Initialize(videoSavePath, dirName + "/VR_" + fileName, string.Empty, string.Empty, false);
            metaGenerator.Generate();
            File.Delete(videoSavePath);
            mLastFileSavePath = dirName + "/VR_" + fileName;

            Destroy(needEncodeTex);
            Resources.UnloadUnusedAssets();
            GC.Collect();
            UIController.GetInstance().mMidDialog.Close();
        }
        else
        {
            Destroy(needEncodeTex);
        }
    }

    /// <summary>
    /// Renders the current view once into a JPEG for TDT_SHOW_PHOTO. For TDT_SHOW_VIDEO no dialog
    /// is shown and nothing is rendered; only the .mp4 path is recorded in mLastFileSavePath. Ends
    /// early when no child is selected.
    /// </summary>
    public IEnumerator SaveTexture(ThreeDType type, string name, string path, int width, float frameRate)
    {
    	Resources.UnloadUnusedAssets();
        GC.Collect();
        Debug.Log("SaveTexture type:" + type + " path:" + path);

        mLastFileSavePath = path;

        // Media index is the mode value itself, except SMT_ONE_EYE_PANO (10) uses 9.
        int mediaIndex = (int)mShowModeType;
        if (mediaIndex == (int)ShowModeType.SMT_ONE_EYE_PANO)
        {
            mediaIndex--;
        }
       
        string videoSavePath = path + "/" + name.ToLower().Replace(".mp4", "_") + mediaIndex.ToString() + ".mp4";
        if (!mSelectShowMode)
        {
            yield break;
        }
        Debug.Log("name: " + name + " videoSavePath: " + videoSavePath);

        ThreeDView.cancelRecord = false;
        float bitRate = 10;
        if (type == ThreeDType.TDT_SHOW_PHOTO)
        {
            UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("is_expansionint_tex"), 20);
        }
        yield return new WaitForFixedUpdate();
        RenderTexture renderTexture = null;

        // Same size rules as TranseCode.
        float aspectRatio = 1;
        if (mShowModeType == ShowModeType.SMT_CYLINDER_OUT)
        {
            aspectRatio = 1.333f;
        }
        else if (mShowModeType == ShowModeType.SMT_SPHERE_OUT)
        {
            aspectRatio = 1f;
        }
        else if (mSelectShowMode.mAspectRatio > 0)
        {
            aspectRatio = mSelectShowMode.mAspectRatio;
        }

        int height = (int)(width / aspectRatio);

        if (type == ThreeDType.TDT_SHOW_VIDEO)
        {
            if (height % 2 == 1)
            {
                height--;
            }
            bitRate *= width * height * frameRate / 4.84704e+07f;
        }

        renderTexture = RenderTexture.GetTemporary(width, height, 16, RenderTextureFormat.ARGB32,RenderTextureReadWrite.Default);
        RenderTexture currentActiveRT = RenderTexture.active;
        RenderTexture.active = renderTexture;
        mNormalCamera.targetTexture = renderTexture;

        float lastOrthographicSize = mNormalCamera.orthographicSize;
        mNormalCamera.orthographicSize = 50.0f;

        mNormalCamera.enabled = false;
        Texture2D needEncodeTex = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGB24, false);

        mLastFileSavePath = videoSavePath;

        // One explicit render and readback while the camera still targets the texture.
        if (type == ThreeDType.TDT_SHOW_PHOTO)
        {
            RenderTexture.active = renderTexture;
            mNormalCamera.Render();
            needEncodeTex.ReadPixels(new Rect(0, 0, needEncodeTex.width, needEncodeTex.height), 0, 0);
            RenderTexture.active = currentActiveRT;
        }

        // Camera state is restored before encoding so the live view resumes.
        mNormalCamera.enabled = true;
        mNormalCamera.orthographicSize = lastOrthographicSize;
        mNormalCamera.targetTexture = null;
        RenderTexture.ReleaseTemporary(renderTexture);

        if (type == ThreeDType.TDT_SHOW_PHOTO)
        {
            // JPEG quality 50.
            byte[] bytes = needEncodeTex.EncodeToJPG(50);
            Debug.LogWarning("ShareFileSize:" + bytes.Length);
            UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("is_saving_tex"), 20);
            yield return new WaitForFixedUpdate();
            if (mLastFileSavePath != null)
            {
                // Example: "Pic.jpg" in SMT_SPHERE_IN becomes "pic_4.jpg" under path.
                mLastFileSavePath = path + "/" + name.ToLower().Replace(".jpg", "_") + mediaIndex.ToString() + ".jpg";
            }
            else
            {
                mLastFileSavePath = Application.persistentDataPath + "/" + name.ToLower().Replace(".jpg", "_") + mediaIndex.ToString() + ".jpg";
            }
            // Panorama output goes through InsertXMPInfoForJpeg; on failure the texture is
            // destroyed and the coroutine ends, leaving the failure dialog that method shows.
            if (mShowModeType == ShowModeType.SMT_ONE_EYE_PANO)
            {
                Debug.LogError("**** InsertXMPInfoForJpeg START ****");

                if (InsertXMPInfoForJpeg(mLastFileSavePath, width, height, bytes) < 0)
                {
                    Debug.LogError("**** InsertXMPInfoForJpeg ERROR ****");
                    Destroy(needEncodeTex);
                    yield break;
                }
                else
                {
                    Debug.LogError("**** InsertXMPInfoForJpeg END ****");
                }
            }
            else
            {
                File.WriteAllBytes(mLastFileSavePath, bytes);
            }

            // Desktop shows the saved path in a toast.
            if (!Application.isMobilePlatform)
            {
                Toast.getInstance().Show(StringRes.GetStringByName("saved") + mLastFileSavePath);
            }
        }
        Destroy(needEncodeTex);
        Resources.UnloadUnusedAssets();
        GC.Collect();

        UIController.GetInstance().mMidDialog.Close();
    }

    /// <summary>
    /// Android only. Copies filename into the folder formed by appending "../Camera/" to
    /// ExternalStorageDirectory, then asks a Java helper to run DelFilter and Scan on the copy. A
    /// file of the same name already there is kept, not overwritten.
    /// </summary>
    public void SaveToGallery(string filename, bool showSuccToast, bool isPhotoToGallery = false)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            mShowToGallerySuccToast = showSuccToast;
            // Any name containing "jpg" counts as a photo for the later toast text.
            if (filename.Contains("jpg"))
            {
                mPhotoToGallery = true;
            }
            else
            {
                mPhotoToGallery = false;
            }
            Debug.LogError("deviceModel: " + SystemInfo.deviceModel);

            string destDirPath = CCGlobal.ExternalStorageDirectory + "../Camera/";
            string destPath = destDirPath + Path.GetFileName(filename);

            if (!Directory.Exists(destDirPath))
            {
                Directory.CreateDirectory(destDirPath);
            }

            if (!File.Exists(destPath))
            {
                File.Copy(filename, destPath);
            }

            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject unityActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject scanner = new AndroidJavaObject("com.pi.zalratec360.mediascanner.DelNoMediaFilter", unityActivity, Application.bundleIdentifier);
            scanner.Call("DelFilter");
            scanner.Call("Scan", destPath);
        }
    }

    /// <summary>
    /// Picks the toast from the flags SaveToGallery stored; silent when showSuccToast was false.
    /// </summary>
    private void ShowScanMediaSuccess()
    {
        Debug.Log("ZALRATEC -> ShowScanMediaSuccess");
        if (mShowToGallerySuccToast)
        {
            if (mPhotoToGallery)
            {
                Toast.getInstance().Show(StringRes.GetStringByName("picture_save2gallery_succ"));
            }
            else
            {
                Toast.getInstance().Show(StringRes.GetStringByName("video_save2gallery_succ"));
            }
        }
    }

    /// <summary>
    /// Shows the reboot warning text in a dialog with no callback.
    /// </summary>
    private void ShowNoMediaRestartWarning()
    {
        Debug.Log("ZALRATEC -> ShowNoMediaRestartWarning");
        UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("video_save2gallery_need_reboot"), null);
    }

    /// <summary>
    /// Clears the record frame number on quit, as TranseCode does after recording.
    /// </summary>
    private void OnApplicationQuit()
    {
        UNJni.UnitySetCurrentRecordFrameNumber(-1);
    }

    /// <summary>
    /// Writes bytes to filePath with an XMP APP1 segment inserted. Copies the first 20 + w * h
    /// bytes, with w and h read from bytes 18 and 19 (both 0 gives 20); then the marker, a 1024
    /// length and the packet text; then the rest of the JPEG from codeStartIndex + 2 + 1024.
    /// Returns 0 on success, or -1 after showing a failure dialog.
    /// </summary>
    int InsertXMPInfoForJpeg(string filePath, int width, int height, byte[] bytes)
    {
        Debug.LogError("InsertXMPInfoForJpeg width:" + width + " height:" + height);
        Debug.LogError("filePath: " + filePath);
        try
        {
            // File.OpenWrite does not truncate, so the old file is deleted to avoid leftover bytes
            // past the new end.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            using (FileStream fileStream = File.OpenWrite(filePath))
            {
                int thumbnailWidth = bytes[18];
                int thumbnailHeight = bytes[19];
                int codeStartIndex = 20 + thumbnailWidth * thumbnailHeight;
                fileStream.Write(bytes, 0, codeStartIndex);

                string xpacketStr = "http://ns.adobe.com/xap/1.0/\0" + "<?xpacket begin='";
                // Height fills placeholders 0 and 2 and width 1 and 3, so the cropped area equals
                // the full panorama starting at 0, 0.
                string xpacketStrParam = string.Format("' id='W5M0MpCehiHzreSzNTczkc9d'?>\r\n" +
                                    "<x:xmpmeta xmlns:x='adobe:ns:meta/' x:xmptk='Image::ExifTool 10.20'>\r\n" +
                                    "<rdf:RDF xmlns:rdf='http://www.w3.org/1999/02/22-rdf-syntax-ns#'>\r\n\r\n" +
                                    "<rdf:Description rdf:about=''\r\n" +
                                    "xmlns:GPano='http://ns.google.com/photos/1.0/panorama/'>\r\n" +
                                    "<GPano:CroppedAreaImageHeightPixels>{0:D}</GPano:CroppedAreaImageHeightPixels>\r\n" +
                                    "<GPano:CroppedAreaImageWidthPixels>{1:D}</GPano:CroppedAreaImageWidthPixels>\r\n" +
                                    "<GPano:CroppedAreaLeftPixels>0</GPano:CroppedAreaLeftPixels>\r\n" +
                                    "<GPano:CroppedAreaTopPixels>0</GPano:CroppedAreaTopPixels>\r\n" +
                                    "<GPano:FullPanoHeightPixels>{2:D}</GPano:FullPanoHeightPixels>\r\n" +
                                    "<GPano:FullPanoWidthPixels>{3:D}</GPano:FullPanoWidthPixels>\r\n" +
                                    "<GPano:ProjectionType>equirectangular</GPano:ProjectionType>\r\n" +
                                    "<GPano:UsePanoramaViewer>True</GPano:UsePanoramaViewer>\r\n" +
                                    "</rdf:Description>\r\n" +
                                    "</rdf:RDF>\r\n" +
                                    "</x:xmpmeta>\r\n" +
                                    "<?xpacket end='w'?>", height, width, height, width);

                // JPEG APP1 marker, then the big-endian segment length 0x0400 (1024), which counts
                // the two length bytes too.
                fileStream.WriteByte((byte)0xFF);
                fileStream.WriteByte((byte)0xE1);
                fileStream.WriteByte((byte)0x04);
                fileStream.WriteByte((byte)0x00);


                byte[] xmpBytes1 = Encoding.ASCII.GetBytes(xpacketStr);
                fileStream.Write(xmpBytes1, 0, xmpBytes1.Length);
                Debug.LogError("xmpBytes1.Length: " + xmpBytes1.Length);

                foreach (byte b in xmpBytes1)
                {
                    Debug.Log(b);
                }

                // UTF-8 byte order mark placed inside the xpacket begin attribute.
                fileStream.WriteByte((byte)0xEF);
                fileStream.WriteByte((byte)0xBB);
                fileStream.WriteByte((byte)0xBF);

                byte[] xmpBytes2 = Encoding.ASCII.GetBytes(xpacketStrParam);
                fileStream.Write(xmpBytes2, 0, xmpBytes2.Length);
                Debug.LogError("xmpBytes1.Length: " + xmpBytes2.Length);

                foreach (byte b in xmpBytes2)
                {
                    Debug.Log(b);
                }

                // Jumps to the end of the fixed segment: 2 marker bytes plus the 1024-byte length.
                // The XMP text must fit there or the JPEG data overwrites its tail; any gap before
                // that offset becomes padding inside the segment.
                fileStream.Seek(codeStartIndex + 1 + 1 + 1024, SeekOrigin.Begin);
                fileStream.Write(bytes, codeStartIndex, bytes.Length - codeStartIndex);

                fileStream.Close();
                return 0;
            }
        }
        catch (Exception e)
        {
            UIController.GetInstance().mMidDialog.Show(StringRes.GetStringByName("tex_save_fail"), delegate
            {
            });
            Debug.LogException(e);
            return -1;
        }
    }
    
    /// <summary>
    /// Deletes any file at filePath and writes a fixed ASCII header string as its whole content;
    /// returns 0, or -1 after showing a fixed failure message in the dialog.
    /// </summary>
    int InsertPanoInfoForMP4(string filePath, byte[] bytes)
    {
        Debug.LogError("InsertPanoInfoForMP4: " + filePath);
        try
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            using (FileStream fileStream = File.OpenWrite(filePath))
            {
                string panoStr = "    ftypisom  \u0002 isomiso2avc1mp41   \u0008" + "free " +
                                 "\u001D{0}" + "mdat  \u0002" + "{1}" + "x264 - core 148 r2665"+
                                 " a01e339 - H.264/MPEG-4 AVC codec - Copyleft 2003-2016"+
                                 " - http://www.videolan.org/x264.html - options:"+
                                 " cabac=0 ref=1 deblock=0:0:0"+
                                 " analyse=0:0 me=dia subme=0 psy=1 psy_rd=1.00:0.00 mixed_ref=0 me_range=16 chroma_me=1"+
                                 " trellis=0 8x8dct=0 cqm=0 deadzone=21,11 fast_pskip=1 chroma_qp_offset=0 threads=6"+
                                 " lookahead_threads=1 sliced_threads=0 nr=0 decimate=1 interlaced=0 bluray_compat=0"+
                                 " constrained_intra=0 bframes=0 weightp=0 keyint=20 keyint_min=2 scenecut=0"+
                                 " intra_refresh=0 rc_lookahead=0 rc=crf mbtree=0 crf=26.0 qcomp=0.60 qpmin=0"+
                                 " qpmax=69 qpstep=4 vbv_maxrate=15000 vbv_bufsize=15000 crf_max=0.0 nal_hrd=none"+
                                 " filler=0 ip_ratio=1.40 aq=0 ";
                               
                // Both placeholders are filled with empty strings.
                string panoStrParam = string.Format(panoStr, string.Empty, string.Empty);

                byte[] panoBytes = Encoding.ASCII.GetBytes(panoStrParam);
                fileStream.Write(panoBytes, 0, panoBytes.Length);
                Debug.LogError("panoBytes.Length: " + panoBytes.Length);

                foreach (byte b in panoBytes)
                {
                    Debug.Log(b);
                }

                fileStream.Close();
                return 0;
            }
        }
        catch (Exception e)
        {
            UIController.GetInstance().mMidDialog.Show("保存失败，文件可能被占用!", delegate
            {
            });
            Debug.LogException(e);
            return -1;
        }
    }
}
