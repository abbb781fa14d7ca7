/*
 * Abstract base for a paged list of video and photo files that tracks which files are selected
 * while editing. Subclasses supply refreshList to redraw and BrowserFile to open a file. Each
 * selection change here follows the same path: set the file's editing flag, update the shared
 * selectedFiles list, update the editor dialog's bottom tip, then call refreshList. Leaving edit
 * mode through setEditMode(false) clears the flags on the selected files and empties the list.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

public abstract class FileFragmentBase : ListAdapter
{
    public List<X1File> videoFiles = new List<X1File>();
    public List<X1File> photoFiles = new List<X1File>();
    public bool isEditMode = false;
    protected List<X1File> selectedFiles = new List<X1File>();                       //选中的文件
    public GameObject cdr_empty_view;
    public Text mCapacityText;
    public Slider local_size_progress;
    /// <summary>
    /// onChildClickOpt compares this count with selectedFiles.Count to tell the dialog whether
    /// every file is selected.
    /// </summary>
    protected int countAllFiles;

    protected abstract void refreshList();

    protected void initFileList()
    {
        videoFiles.Clear();
        photoFiles.Clear();
    }

    //全选
    public void chooseAllRtn()
    {
        // Cleared first because setListChoose appends every file when selecting, so repeated
        // select-all calls would otherwise add duplicates.
        selectedFiles.Clear();
        setAllFileListChoose(true);
        UIController.GetInstance().mEditorDialog.setTapBottomTips(selectedFiles.Count);
        refreshList();
    }

    private void setAllFileListChoose(bool isAllChoose)
    {
        setListChoose(isAllChoose, videoFiles);
        setListChoose(isAllChoose, photoFiles);
    }


    //全不选
    public void disChooseAllRtn()
    {
        selectedFiles.Clear();
        setAllFileListChoose(false);
        UIController.GetInstance().mEditorDialog.setTapBottomTips(0);
        refreshList();
    }

    private void setListChoose(bool isAllChoose, List<X1File> list)
    {
        if (null == list || 0 >= list.Count)
        {
            return;
        }
        int num = list.Count;
        for (int i = 0; i < num; i++)
        {
            list[i].setEditing(isAllChoose);
            // Only selecting adds to selectedFiles; deselecting relies on the caller having
            // cleared the list beforehand.
            if (isAllChoose == true)
            {
                selectedFiles.Add(list[i]);
            }
        }
    }

    public void setEditMode(bool isEdit)
    {
        isEditMode = isEdit;
        // Only files in selectedFiles get their editing flag reset, so a file flagged but not in
        // the list keeps its flag.
        if (false == isEdit)
        {
            if (null != selectedFiles && 0 < selectedFiles.Count)
            {
                int num = selectedFiles.Count;
                for (int i = 0; i < num; i++)
                {
                    selectedFiles[i].setEditing(false);
                }
                selectedFiles.Clear();
            }
        }
        refreshList();
    }

    public virtual void onChildClickOpt(X1File clickedFile)
    {
        // Outside edit mode a click opens the file, but a file with isDirectDownload always takes
        // the selection-toggle branch.
        if (false == isEditMode && false == clickedFile.isDirectDownload)
        {
            BrowserFile(clickedFile);
        }
        else
        {
            if (clickedFile.getEditing() == true)
            {
                clickedFile.setEditing(false);
                clickedFile.setDownLoad(false);
                selectedFiles.Remove(clickedFile);
            }
            else
            {
                clickedFile.setEditing(true);
                clickedFile.setDownLoad(true);
                // A direct-download file replaces the whole selection list rather than joining it.
                if (clickedFile.isDirectDownload)
                {
                    selectedFiles.Clear();
                }
                selectedFiles.Add(clickedFile);
            }
            // E.g. countAllFiles 5 with 5 selected passes true; with 4 selected it passes false.
            if (countAllFiles == selectedFiles.Count)
            {
                UIController.GetInstance().mEditorDialog.setTapBottomTips(selectedFiles.Count, true);
            }
            else
            {
                UIController.GetInstance().mEditorDialog.setTapBottomTips(selectedFiles.Count, false);
            }
            refreshList();
        }
    }

    public override int getCount()
    {
        // E.g. 3 videos and 2 photos give 5 rows.
        return videoFiles.Count + photoFiles.Count;
    }

    protected abstract void BrowserFile(X1File openFile);

}
