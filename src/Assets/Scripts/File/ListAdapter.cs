using UnityEngine;

/**
 * A list's data: how many rows it has; refreshing shows them through the FileItemMover under it.
 */
public abstract class ListAdapter : MonoBehaviour
{
    /// <summary>
    /// Row count; FileItemMover makes the content 120 units high per row.
    /// </summary>
    public abstract int getCount();

    public void refreshList(bool isDownload = false)
    {
        // a hidden list has no active mover; it refreshes when it shows again (OnEnable)
        FileItemMover mover = GetComponentInChildren<FileItemMover>();
        if (mover)
        {
            mover.Refresh(this, isDownload);
        }
    }
}
