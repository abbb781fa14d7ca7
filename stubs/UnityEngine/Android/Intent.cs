// Stands in for android.content.Intent and android.net.Uri: they keep what they are given; Intent prints as Android's.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.AndroidJava
{
    [JavaClass("android.content.Intent")]
    internal class Intent
    {
        internal const string ACTION_MAIN = "android.intent.action.MAIN";
        string action, type;
        int flags;
        readonly List<string> categories = new List<string>();
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            this.action = action;
        }

        public Intent setAction(string action)
        {
            this.action = action;
            return this;
        }

        public Intent setFlags(int flags)
        {
            this.flags = flags;
            return this;
        }

        public Intent addCategory(string category)
        {
            categories.Add(category);
            return this;
        }

        public Intent putExtra(string name, object value)
        {
            extras[name] = value;
            return this;
        }

        public Intent setType(string type)
        {
            this.type = type;
            return this;
        }

        public static Intent createChooser(Intent target, string title)
        {
            return new Intent("android.intent.action.CHOOSER")
                .putExtra("android.intent.extra.INTENT", target)
                .putExtra("android.intent.extra.TITLE", title);
        }

        internal bool IsHome()
        {
            return action == ACTION_MAIN && categories.Contains("android.intent.category.HOME");
        }

        public override string ToString()
        {
            // Extras are listed as key=value pairs here; Android's Intent.toString prints only
            // "(has extras)" in their place.
            return "Intent { act=" + action
                + (categories.Count > 0 ? " cat=[" + string.Join(",", categories) + "]" : string.Empty)
                + (flags != 0 ? " flg=0x" + flags.ToString("x") : string.Empty)
                + (type != null ? " typ=" + type : string.Empty)
                + (extras.Count > 0 ? " extras={" + string.Join(", ", extras.Select(e => e.Key + "=" + e.Value)) + "}" : string.Empty)
                + " }";
        }
    }

    [JavaClass("android.net.Uri")]
    internal class AndroidUri
    {
        readonly string text;

        AndroidUri(string text)
        {
            this.text = text;
        }

        public static AndroidUri fromFile(JavaFile file)
        {
            // The path goes in as given; Android's fromFile takes the absolute path and
            // percent-encodes it, so a space prints as %20.
            return new AndroidUri("file://" + file.getPath());
        }

        public override string ToString()
        {
            return text;
        }
    }
}
