// Stand-in for the Java bindings of Mono.Android (Java.Lang, Java.IO): the base object of every Android
// class, Java strings as char sequences, and files as the Android stand-in hands them out.
namespace Java.Lang
{
    /// <summary>Base of every Android object (system services, contexts, intents).</summary>
    public class Object
    {
    }

    public interface ICharSequence
    {
        int Length();

        string ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string m_value;

        public String(string value)
        {
            m_value = value ?? string.Empty;
        }

        public int Length() => m_value.Length;

        public override string ToString() => m_value;
    }
}

namespace Java.IO
{
    /// <summary>A path on the phone's storage (Context.FilesDir).</summary>
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public File(File parent, string child)
            : this(System.IO.Path.Combine(parent.AbsolutePath, child))
        {
        }

        public string AbsolutePath { get; }

        public string Path => AbsolutePath;

        public bool Exists() => System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath);

        public bool Mkdirs()
        {
            if (System.IO.Directory.Exists(AbsolutePath)) return false;
            System.IO.Directory.CreateDirectory(AbsolutePath);
            return true;
        }

        public override string ToString() => AbsolutePath;
    }
}
