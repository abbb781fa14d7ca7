// Stands in for the phone's storage classes: android.os.Build$VERSION, android.os.Environment, java.io.File,
// android.os.StatFs (the real numbers of the phone folder's disk) and android.text.format.Formatter.
using System.Globalization;
using System.IO;

namespace UnityEngine.AndroidJava
{
    [JavaClass("android.os.Build$VERSION")]
    internal class BuildVersion
    {
        public static int SDK_INT = 24;
    }

    [JavaClass("android.os.Environment")]
    internal class AndroidEnvironment
    {
        public static JavaFile getExternalStorageDirectory()
        {
            string dir = Path.Combine(Phone.Root, "sdcard");
            Directory.CreateDirectory(dir);
            return new JavaFile(dir);
        }
    }

    [JavaClass("java.io.File")]
    internal class JavaFile
    {
        readonly string path;

        public JavaFile(string path)
        {
            this.path = path;
        }

        public string getPath()
        {
            return path;
        }
    }

    [JavaClass("android.os.StatFs")]
    internal class StatFs
    {
        /// <summary>
        /// Fixed at 4096 whatever the disk; the real StatFs reports the filesystem's own block
        /// size.
        /// </summary>
        const long BlockSize = 4096;
        readonly DriveInfo drive;

        public StatFs(string path)
        {
            drive = new DriveInfo(path);
        }

        public long getBlockSizeLong()
        {
            return BlockSize;
        }

        public long getBlockCountLong()
        {
            return drive.TotalSize / BlockSize;
        }

        public long getAvailableBlocksLong()
        {
            return drive.AvailableFreeSpace / BlockSize;
        }
    }

    [JavaClass("android.text.format.Formatter")]
    internal class Formatter
    {
        static readonly string[] Units = { "B", "KB", "MB", "GB", "TB", "PB" };

        // Android N's form: steps of 1024 once past 900, two decimals below 100 of a unit, e.g. "1.23 GB".
        public static string formatFileSize(Activity context, long bytes)
        {
            double size = bytes;
            int unit = 0;
            while (size > 900 && unit < Units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            string format = unit == 0 || size >= 100 ? "0" : "0.00";
            // The context is ignored, so a dot always separates decimals; Android formats by the
            // locale of the context's resources.
            return size.ToString(format, CultureInfo.InvariantCulture) + " " + Units[unit];
        }
    }
}
