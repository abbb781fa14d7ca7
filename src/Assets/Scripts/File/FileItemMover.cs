/*
 * Recycles a fixed pool of 120-unit rows under mAdapterTrans across a scrolled list. The content
 * height is set from the item count. On each scroll the pool is shifted and rotated so that its
 * first child always holds the topmost visible position. Each moved item gets its new position
 * through SetPosition, which lets it rebind its own data.
 */
using UnityEngine;

public class FileItemMover : MonoBehaviour {
   
    public RectTransform mAdapterTrans;
    
    void Awake()
    {
        foreach (Transform child in mAdapterTrans)
        {
            child.GetComponent<ListItem>().SetPosition(child.GetSiblingIndex());
        }
    }
    int mCount = -1;

    /// <summary>
    /// When the count changes, the first position is clamped so the pool ends at the last item.
    /// With 8 items, 5 rows and the first at 6, x becomes 3 and the rows show 3 to 7; with fewer
    /// items than rows, x is 0.
    /// </summary>
    public void Refresh(ListAdapter parent, bool isDownLoad)
    {
        int count = parent.getCount();

        ListItem[] items = mAdapterTrans.GetComponentsInChildren<ListItem>();
        if (mCount != count)
        {
            ((RectTransform)transform).sizeDelta = new Vector2(0, 120 * count);
            int x = items[0].GetPosition();
            if (x > count - mAdapterTrans.childCount)
            {
                x = count - mAdapterTrans.childCount;
                if (x < 0)
                {
                    x = 0;
                }
                foreach (ListItem it in items)
                {
                    it.SetPosition(x + it.transform.GetSiblingIndex());
                }
            }
        }
        mCount = count;
        foreach (ListItem item in items)
        {
            item.Refresh(parent, isDownLoad);
        }
    }

    public void OnScrollRectChange(Vector2 v)
    {
        // The offset is cast to int and then divided, so 250 gives row 2. The pool is snapped to
        // that row, and children are moved one at a time between the ends until the first one
        // holds it.
        int pos = (int)transform.localPosition.y/120 ;
        Vector3 oldPos = mAdapterTrans.localPosition;
        oldPos.y = -pos * 120;
        mAdapterTrans.localPosition = oldPos;
        int p = mAdapterTrans.GetChild(0).GetComponent<ListItem>().GetPosition();
        while (p != pos)
        {
            if (p > pos)
            {
                ListItem last = mAdapterTrans.GetChild(mAdapterTrans.childCount-1).GetComponent<ListItem>();
                last.transform.SetSiblingIndex(0);
                last.SetPosition(p - 1);
            }
            else
            {
                ListItem first = mAdapterTrans.GetChild(0).GetComponent<ListItem>();
                first.transform.SetSiblingIndex(mAdapterTrans.childCount-1);
                first.SetPosition(p + mAdapterTrans.childCount);
            }
            p = mAdapterTrans.GetChild(0).GetComponent<ListItem>().GetPosition();
        }
    }
    
}
