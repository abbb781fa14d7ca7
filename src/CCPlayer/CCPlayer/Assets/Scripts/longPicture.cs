/*
 * Scales this object and its PicturePanel child with a two-finger pinch, checked every frame. The
 * finger distance is recorded when a touch begins and compared again on each move. Pinching in
 * shrinks both objects while the x scale is at least 1, and spreading the fingers grows them while
 * the x scale is below 5.
 */
using UnityEngine;
using UnityEngine.UI;

public class longPicture : MonoBehaviour {
    private float olddis;
    private float newdis;
    private Vector3 thisScale;
    private Vector3 panleScale;
    private void Start()
    {
        thisScale = transform.localScale;
        panleScale = transform.Find("PicturePanel").localScale;
    }
    private void Update()
    {
        changeImageScale();
    }
    private void changeImageScale()
    {
        if (Input.touchCount < 2)
            return;

        // The baseline distance is reset whenever either finger lands, so the first move is
        // measured from that point.
        if ((Input.GetTouch(0).phase == TouchPhase.Began) || (Input.GetTouch(1).phase == TouchPhase.Began))
            olddis = Vector2.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);

        if ((Input.GetTouch(0).phase == TouchPhase.Moved) || (Input.GetTouch(1).phase == TouchPhase.Moved))
        {
            Debug.LogError("touching");
            Vector2 pos0 = Input.GetTouch(0).position;
            Vector2 pos1 = Input.GetTouch(1).position;
            newdis = Vector2.Distance(pos0, pos1);
            Debug.LogError("touching1");
            if (newdis < olddis)
            {
                if (transform.localScale.x >= 1)
                {
                    // The object's scale changes linearly, by twice its starting scale per second.
                    // The panel's scale compounds instead: with deltaTime 0.02 it is multiplied by
                    // 0.96 here or by 1.04 below. The limits are checked before each step, so the
                    // scale can overshoot slightly, for example from 1.0 down to 0.96.
                    transform.localScale -= thisScale * Time.deltaTime * 2;
                    Debug.LogError("touching2");
                    panleScale -= panleScale * Time.deltaTime * 2;
                    transform.Find("PicturePanel").localScale = panleScale;
                }
            }
            if (newdis > olddis)
            {
                if (transform.localScale.x < 5)
                {
                    transform.localScale += thisScale * Time.deltaTime * 2;
                    panleScale += panleScale * Time.deltaTime * 2;
                    transform.Find("PicturePanel").localScale = panleScale;
                    Debug.LogError("touching3");
                }
            }
            // Each move is compared with the previous move, not with the distance when the fingers
            // first touched.
            olddis = newdis;
            Debug.LogError("touching4");
        }
    }
}
