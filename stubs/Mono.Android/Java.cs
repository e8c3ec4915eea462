// Stand-in for the Java classes that the Droid parts call (java.util.UUID, java.io.File,
// java.lang.Thread), on top of .NET.
using System;

namespace Java.Util
{
    public sealed class UUID : IComparable<UUID>
    {
        readonly Guid value;

        UUID(Guid value)
        {
            this.value = value;
        }

        public static UUID FromString(string name) => new UUID(Guid.Parse(name));

        public int CompareTo(UUID other) => other == null ? 1 : value.CompareTo(other.value);

        public override string ToString() => value.ToString();
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}

namespace Java.Lang
{
    /// <summary>A java.lang.Thread on a .NET thread: Start runs Run on it.</summary>
    public class Thread
    {
        public const int MaxPriority = 10;

        System.Threading.Thread thread;
        volatile bool interrupted;

        public int Priority { get; set; }

        public bool IsAlive => thread != null && thread.IsAlive;

        public bool IsInterrupted => interrupted;

        public void Start()
        {
            thread = new System.Threading.Thread(Run) { IsBackground = true };
            thread.Start();
        }

        public virtual void Run()
        {
        }

        public void Interrupt()
        {
            interrupted = true;
        }
    }
}
