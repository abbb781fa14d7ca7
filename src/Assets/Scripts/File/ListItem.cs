using UnityEngine;

/**
 * A row of a list, showing the adapter's entry at its position.
 */
public class ListItem : MonoBehaviour
{
    public int mPosition;

    /// <summary>
    /// Virtual so a row can redraw here, since scrolling changes positions without calling Refresh.
    /// </summary>
    public virtual void SetPosition(int pos)
    {
        mPosition = pos;
    }

    public int GetPosition()
    {
        return mPosition;
    }

    public virtual void Refresh(ListAdapter parent, bool isDownload)
    {
    }
}
