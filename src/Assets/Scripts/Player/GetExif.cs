using System;
using System.IO;
using System.Text;
using UnityEngine;

/**
 * Reads the lens UV string a photo carries in its EXIF UserComment (the text the camera answers to the
 * IQ-parameter request); CCGlobal.DefaultUV where the photo has none or is not on the phone.
 */
public class GetExif : MonoBehaviour {
    private const int TAG_EXIF_IFD = 0x8769;
    private const int TAG_USER_COMMENT = 0x9286;

    public string GetUVInfo(string path) {
        string uv = null;
        if (path.StartsWith("file://")) {
            path = path.Substring("file://".Length);
        }
        if (!path.Contains("://")) {
            try {
                path = FindIgnoringCase(path);
                if (path != null) {
                    uv = ReadUserComment(ReadExifSegment(path));
                }
            } catch (Exception e) {
                Debug.LogError("GetExif " + path + ": " + e.Message);
            }
        }
        Debug.Log("GetExif uv:" + uv);
        return string.IsNullOrEmpty(uv) ? CCGlobal.DefaultUV : uv;
    }

    // The caller lower-cases the path; the phone's card, like Android's, ignores case.
    private static string FindIgnoringCase(string path) {
        if (File.Exists(path) || Directory.Exists(path)) {
            return path;
        }
        string parent = Path.GetDirectoryName(path);
        if (string.IsNullOrEmpty(parent) || (parent = FindIgnoringCase(parent)) == null || !Directory.Exists(parent)) {
            return null;
        }
        string name = Path.GetFileName(path);
        foreach (string entry in Directory.EnumerateFileSystemEntries(parent)) {
            if (string.Equals(Path.GetFileName(entry), name, StringComparison.OrdinalIgnoreCase)) {
                return entry;
            }
        }
        return null;
    }

    // The TIFF data of the JPEG's Exif APP1 segment, or null.
    private static byte[] ReadExifSegment(string path) {
        using (FileStream fs = File.OpenRead(path)) {
            if (fs.ReadByte() != 0xFF || fs.ReadByte() != 0xD8) {
                return null;
            }
            while (fs.ReadByte() == 0xFF) {
                int marker = fs.ReadByte();
                while (marker == 0xFF) {
                    marker = fs.ReadByte();
                }
                if (marker < 0 || marker == 0xDA || marker == 0xD9) {
                    return null;
                }
                byte[] data = new byte[(fs.ReadByte() << 8 | fs.ReadByte()) - 2];
                fs.ReadExactly(data);
                if (marker == 0xE1 && data.Length > 6 && Encoding.ASCII.GetString(data, 0, 6) == "Exif\0\0") {
                    return data[6..];
                }
            }
            return null;
        }
    }

    // UserComment of the Exif sub-IFD: an 8-byte character code, then the text.
    private static string ReadUserComment(byte[] tiff) {
        if (tiff == null) {
            return null;
        }
        bool le = tiff[0] == 'I';
        int exif = FindEntry(tiff, le, U32(tiff, 4, le), TAG_EXIF_IFD);
        int entry = exif < 0 ? -1 : FindEntry(tiff, le, U32(tiff, exif + 8, le), TAG_USER_COMMENT);
        if (entry < 0 || U32(tiff, entry + 4, le) <= 8) {
            return null;
        }
        int count = U32(tiff, entry + 4, le);
        int at = U32(tiff, entry + 8, le);
        string code = Encoding.ASCII.GetString(tiff, at, 8).TrimEnd('\0');
        Encoding encoding = code != "UNICODE" ? Encoding.UTF8 : le ? Encoding.Unicode : Encoding.BigEndianUnicode;
        return encoding.GetString(tiff, at + 8, count - 8).Trim('\0', ' ');
    }

    // Offset of the 12-byte entry of the tag in the IFD at ifd, or -1.
    private static int FindEntry(byte[] tiff, bool le, int ifd, int tag) {
        int count = U16(tiff, ifd, le);
        for (int i = 0; i < count; i++) {
            if (U16(tiff, ifd + 2 + 12 * i, le) == tag) {
                return ifd + 2 + 12 * i;
            }
        }
        return -1;
    }

    private static int U16(byte[] b, int i, bool le) {
        return le ? b[i] | b[i + 1] << 8 : b[i] << 8 | b[i + 1];
    }

    private static int U32(byte[] b, int i, bool le) {
        return le ? U16(b, i, le) | U16(b, i + 2, le) << 16 : U16(b, i, le) << 16 | U16(b, i + 2, le);
    }
}
