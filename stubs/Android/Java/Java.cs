// Stand-in for the Java bindings of Mono.Android (Java.Lang.Object, Java.IO.File, Java.Interop.ExportAttribute), over the .NET file system.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Dispose does nothing in this stub, whereas Mono.Android's Dispose releases the object's
        /// reference to its Java peer.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);

        public bool Mkdirs()
        {
            if (Exists())
                return false;
            System.IO.Directory.CreateDirectory(Path);
            return true;
        }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
