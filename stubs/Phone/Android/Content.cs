// Stand-in for Mono.Android's Android.Content (Context, Intent, BroadcastReceiver, ContentResolver) and
// Android.Content.PM / Android.Content.Res (package info, assets, resources): the contexts hand out the
// phone's system services, its data folder and the app's assets; intents start the app's activities or
// the phone's own apps (dialler, SMS, settings) through the phone (Android.Runtime.AndroidPhone).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using PhoneStandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AlarmService = "alarm";
        public const string PowerService = "power";
        public const string NotificationService = "notification";
        public const string TelephonyService = "phone";
        public const string ConnectivityService = "connectivity";

        public abstract string PackageName { get; }

        public abstract AssetManager Assets { get; }

        public abstract PackageManager PackageManager { get; }

        public abstract Resources Resources { get; }

        public abstract ContentResolver ContentResolver { get; }

        public abstract Context ApplicationContext { get; }

        /// <summary>The app's private data folder.</summary>
        public abstract Java.IO.File FilesDir { get; }

        public abstract Java.Lang.Object GetSystemService(string name);

        public abstract void StartActivity(Intent intent);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public abstract void SendBroadcast(Intent intent);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper(Context baseContext)
        {
            BaseContext = baseContext;
        }

        public Context BaseContext { get; private set; }

        /// <summary>
        /// A second attach silently replaces the base here, while Android's ContextWrapper throws
        /// IllegalStateException when a base context is already set.
        /// </summary>
        protected void AttachBaseContext(Context baseContext) => BaseContext = baseContext;

        private Context Base => BaseContext ?? throw new InvalidOperationException("The context is not attached to the phone yet");

        public override string PackageName => Base.PackageName;
        public override AssetManager Assets => Base.Assets;
        public override PackageManager PackageManager => Base.PackageManager;
        public override Resources Resources => Base.Resources;
        public override ContentResolver ContentResolver => Base.ContentResolver;
        public override Context ApplicationContext => Base.ApplicationContext;
        public override Java.IO.File FilesDir => Base.FilesDir;
        public override Java.Lang.Object GetSystemService(string name) => Base.GetSystemService(name);
        public override void StartActivity(Intent intent) => Base.StartActivity(intent);
        public override void SendBroadcast(Intent intent) => Base.SendBroadcast(intent);
    }

    [Flags]
    public enum ActivityFlags
    {
        NoHistory = 0x40000000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        ReorderToFront = 0x00020000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        private readonly Dictionary<string, object> m_extras = new Dictionary<string, object>();
        private readonly List<string> m_categories = new List<string>();

        public Intent()
        {
        }

        /// <summary>
        /// The context argument is ignored, and the component is a .NET Type rather than a
        /// ComponentName as in Mono.Android.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>Copy of another intent (what the phone hands to the component).</summary>
        public Intent(Intent other)
        {
            Component = other.Component;
            Action = other.Action;
            Data = other.Data;
            Flags = other.Flags;
            m_categories.AddRange(other.m_categories);
            foreach (var pair in other.m_extras) m_extras[pair.Key] = pair.Value;
        }

        /// <summary>The class the intent is addressed to (explicit intent), or null (implicit intent).</summary>
        public Type Component { get; set; }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public ActivityFlags Flags { get; set; }

        public IReadOnlyList<string> Categories => m_categories;

        public IEnumerable<string> ExtraKeys => m_extras.Keys;

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent AddCategory(string category)
        {
            if (!m_categories.Contains(category)) m_categories.Add(category);
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent SetClass(Context packageContext, Type type)
        {
            Component = type;
            return this;
        }

        public Intent PutExtra(string name, byte[] value) => Put(name, value);
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);

        private Intent Put(string name, object value)
        {
            m_extras[name] = value;
            return this;
        }

        public bool HasExtra(string name) => m_extras.ContainsKey(name);

        public void RemoveExtra(string name) => m_extras.Remove(name);

        public byte[] GetByteArrayExtra(string name) => m_extras.TryGetValue(name, out var v) ? v as byte[] : null;

        public string GetStringExtra(string name) => m_extras.TryGetValue(name, out var v) ? v as string : null;

        public int GetIntExtra(string name, int defaultValue) => m_extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;

        public long GetLongExtra(string name, long defaultValue) => m_extras.TryGetValue(name, out var v) && v is long l ? l : defaultValue;

        public bool GetBooleanExtra(string name, bool defaultValue) => m_extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;

        /// <summary>Android's Intent.filterEquals: same action, data, component and categories (extras do not count).</summary>
        public bool FilterEquals(Intent other)
        {
            return other != null
                && Action == other.Action
                && Component == other.Component
                && Equals(Data?.ToString(), other.Data?.ToString())
                && m_categories.OrderBy(c => c).SequenceEqual(other.m_categories.OrderBy(c => c));
        }

        /// <summary>
        /// Categories do not enter this hash, unlike Android's filterHashCode, so intents that
        /// differ only in categories get the same value. FilterEquals still tells them apart.
        /// </summary>
        internal int FilterHashCode()
        {
            return (Action?.GetHashCode() ?? 0) ^ (Component?.GetHashCode() ?? 0) ^ (Data?.ToString().GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (Data != null) parts.Add("dat=" + Data);
            if (Component != null) parts.Add("cmp=" + Component.Name);
            if (m_extras.Count > 0) parts.Add("extras=" + string.Join(",", m_extras.Keys));
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
        public string Name { get; set; }
        public string Permission { get; set; }
    }

    public class ContentResolver : Java.Lang.Object
    {
        public const string SchemeAndroidResource = "android.resource";
        public const string SchemeContent = "content";
        public const string SchemeFile = "file";

        private readonly Resources m_resources;

        internal ContentResolver(Resources resources)
        {
            m_resources = resources;
        }

        /// <summary>
        /// Opens android.resource://package/id (a resource of the app) and file:// URIs; anything else is not
        /// found, as on a phone without that provider.
        /// </summary>
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            if (uri.Scheme == SchemeAndroidResource)
            {
                var last = uri.LastPathSegment;
                if (int.TryParse(last, out var id)) return m_resources.OpenRawResource(id);
                throw new Java.IO.FileNotFoundException("No resource " + uri);
            }
            if (uri.Scheme == SchemeFile)
            {
                // A missing file raises System.IO.FileNotFoundException, not the Java.IO type that
                // Android's resolver throws.
                return File.OpenRead(uri.Path);
            }
            throw new Java.IO.FileNotFoundException("No content provider for " + uri);
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        Receivers = 2,
        Services = 4,
        MetaData = 128,
    }

    public enum Permission
    {
        Granted = 0,
        Denied = -1,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public long LongVersionCode { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        private readonly AndroidPhone m_phone;

        internal PackageManager(AndroidPhone phone)
        {
            m_phone = phone;
        }

        /// <summary>Version of the installed app: the informational version / version of its assembly.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            // The version comes from the app assembly rather than a manifest, and the flags are
            // ignored. For example, assembly version 2.3.4 gives VersionName "2.3.4" and
            // LongVersionCode 2*10000 + 3*100 + 4 = 20304; an undefined build part (-1) counts as
            // 0.
            if (packageName != m_phone.PackageName)
                throw new NameNotFoundException(packageName);
            var version = m_phone.AppAssembly.GetName().Version ?? new Version(1, 0);
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = $"{version.Major}.{version.Minor}.{Math.Max(version.Build, 0)}",
                LongVersionCode = version.Major * 10000L + version.Minor * 100L + Math.Max(version.Build, 0),
            };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name)
                : base("Package not installed: " + name)
            {
            }
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's assets (the Droid project's Assets folder, copied beside the program).</summary>
    public class AssetManager : Java.Lang.Object
    {
        private readonly string m_root;

        internal AssetManager(string root)
        {
            m_root = root;
        }

        public Stream Open(string fileName)
        {
            var path = Path.Combine(m_root, fileName.Replace('/', Path.DirectorySeparatorChar));
            if (!File.Exists(path)) throw new Java.IO.FileNotFoundException(fileName);
            return File.OpenRead(path);
        }

        public string[] List(string path)
        {
            var dir = Path.Combine(m_root, path ?? string.Empty);
            if (!Directory.Exists(dir)) return new string[0];
            return Directory.EnumerateFileSystemEntries(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }
    }

    /// <summary>
    /// The app's resources: ids are the constants of its Resource class (Resource.Raw, Resource.Drawable),
    /// files come from the Droid project's Resources folder copied beside the program as res/&lt;type&gt;/&lt;name&gt;.*.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        private readonly string m_root;
        private readonly Dictionary<int, (string Type, string Name)> m_ids;

        internal Resources(string root, System.Reflection.Assembly app)
        {
            m_root = root;
            m_ids = new Dictionary<int, (string Type, string Name)>();
            ReadIds(app);
        }

        /// <summary>The app's resource ids: the int constants of the classes nested in its Resource classes (Raw, Drawable ...).</summary>
        internal void ReadIds(System.Reflection.Assembly app)
        {
            var ids = new Dictionary<int, (string Type, string Name)>();
            foreach (var resource in app.GetTypes().Where(t => t.Name == "Resource" && !t.IsNested))
            {
                foreach (var kind in resource.GetNestedTypes())
                {
                    foreach (var field in kind.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                    {
                        ids[(int)field.GetRawConstantValue()] = (kind.Name.ToLowerInvariant(), field.Name);
                    }
                }
            }
            lock (m_ids)
            {
                m_ids.Clear();
                foreach (var pair in ids) m_ids[pair.Key] = pair.Value;
            }
        }

        public string GetResourceName(int id)
        {
            (string Type, string Name) entry;
            lock (m_ids)
            {
                if (!m_ids.TryGetValue(id, out entry)) throw new NotFoundException(id);
            }
            // Android's GetResourceName returns "package:type/name", while this stub leaves the
            // package out and gives only "type/name".
            return entry.Type + "/" + entry.Name;
        }

        public Stream OpenRawResource(int id)
        {
            return File.OpenRead(GetResourcePath(id));
        }

        internal string GetResourcePath(int id)
        {
            (string Type, string Name) entry;
            lock (m_ids)
            {
                if (!m_ids.TryGetValue(id, out entry)) throw new NotFoundException(id);
            }
            var dir = Path.Combine(m_root, entry.Type);
            var file = Directory.Exists(dir)
                ? Directory.EnumerateFiles(dir, entry.Name + ".*").FirstOrDefault()
                : null;
            if (file == null) throw new NotFoundException(id);
            return file;
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(int id)
                : base($"Resource ID #0x{id:x}")
            {
            }
        }
    }
}

namespace Java.IO
{
    public class FileNotFoundException : System.IO.IOException
    {
        public FileNotFoundException(string message)
            : base(message)
        {
        }
    }
}
