using UnityEngine;

/**
 * One of ThreeDView's projections: how its camera looks at it and how it may be turned, dragged and scaled.
 */
public class ShowMode : MonoBehaviour
{
    public float mAspectRatio;
    public bool mIsOrthographic;
    public float mMaxScaleSize;
    public float mMinScaleSize;
    public bool mCanRotate;
    public bool mCanDrag;
    public bool mCanScale;
    public float mSpeed;
    public float mMaxY;
    public float mMinY;
    public Quaternion mOrgQuaternion;
    public Quaternion mFlipOrgQuaternion;

    public void Init()
    {
        mOrgQuaternion = transform.localRotation;
        // a camera mounted upside down: the same view rolled half a turn
        mFlipOrgQuaternion = mOrgQuaternion * Quaternion.Euler(0f, 0f, 180f);
    }
}
