/*
 * Holds one photo or video file and how it is marked in the list. The constructor derives the file
 * name and the photo/video type from the path's extension. Size, URLs, thumbnail and marks are
 * filled in afterwards through the setters.
 */
using System.IO;

/**
 * A photo or video, on the camera's card or on the phone: where it is, its type and size, and its marks in the list.
 */
public class X1File
{
    public bool isDirectDownload = false;
    private string location;
    private string name;
    /// <summary>
    /// The value stays -1 for any extension other than the five recognised ones.
    /// </summary>
    private int type = -1;    // 0 photo, 1 video
    private long size;
    private string url;
    private string thumbLocal;
    private string thumbUrl;
    private bool editing = false;
    private bool downLoad = false;

    public X1File(string location)
    {
        this.location = location;
        name = Path.GetFileName(location);
        // Lower-casing lets ".JPG" match. For example, "DCIM/A.MOV" gives the name "A.MOV" and
        // type 1.
        string ext = Path.GetExtension(location).ToLower();
        if (ext == ".jpg" || ext == ".jpeg" || ext == ".png")
        {
            type = 0;
        }
        else if (ext == ".mp4" || ext == ".mov")
        {
            type = 1;
        }
    }

    public string getLocation() { return location; }
    public string getName() { return name; }
    public int getType() { return type; }
    public long getSize() { return size; }
    public void setSize(long size) { this.size = size; }
    public string getUrl() { return url; }
    public void setUrl(string url) { this.url = url; }
    public string getThumbLocal() { return thumbLocal; }
    public void setThumbLocal(string path) { thumbLocal = path; }
    public void setThumbUrl(string url) { thumbUrl = url; }
    public bool getEditing() { return editing; }
    public void setEditing(bool b) { editing = b; }
    public bool getDownLoad() { return downLoad; }
    public void setDownLoad(bool b) { downLoad = b; }

    /// <summary>
    /// This is not an override of object.ToString, so string concatenation and interpolation won't
    /// call it. It must be called by name.
    /// </summary>
    public string toString()
    {
        return "X1File [name=" + name + ", location=" + location + ", type=" + type + ", size=" + size
            + ", url=" + url + ", thumbLocal=" + thumbLocal + ", thumbUrl=" + thumbUrl + "]";
    }
}
