// Stands in for Java.IO of Mono.Android: files on the machine's own file system.
using System;
using System.IO;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path ?? throw new ArgumentNullException(nameof(path));
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public string Name => System.IO.Path.GetFileName(Path.TrimEnd('/'));

        public long Length() => System.IO.File.Exists(Path) ? new FileInfo(Path).Length : 0;

        /// <summary>Null when the path is not a directory, as in Java.</summary>
        public File[] ListFiles() =>
            Directory.Exists(Path) ? Array.ConvertAll(Directory.GetFileSystemEntries(Path), p => new File(p)) : null;

        /// <summary>Sets the read bits for everyone, or for the owner only.</summary>
        public bool SetReadable(bool readable, bool ownerOnly)
        {
            if (!System.IO.File.Exists(Path) && !Directory.Exists(Path) || OperatingSystem.IsWindows())
                return false;
            var bits = ownerOnly ? UnixFileMode.UserRead : UnixFileMode.UserRead | UnixFileMode.GroupRead | UnixFileMode.OtherRead;
            var mode = System.IO.File.GetUnixFileMode(Path);
            System.IO.File.SetUnixFileMode(Path, readable ? mode | bits : mode & ~bits);
            return true;
        }

        public override string ToString() => Path;
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }

    public class FileInputStream : Java.Lang.Object
    {
        private readonly FileStream _stream;

        public FileInputStream(File file)
        {
            if (!System.IO.File.Exists(file.Path))
                throw new FileNotFoundException(file.Path);
            // A file that exists but cannot be read throws .NET's UnauthorizedAccessException
            // here, where Java throws FileNotFoundException.
            _stream = System.IO.File.OpenRead(file.Path);
        }

        /// <summary>The count read, or -1 at the end of the file.</summary>
        public int Read(byte[] buffer)
        {
            var read = _stream.Read(buffer, 0, buffer.Length);
            return read == 0 && buffer.Length > 0 ? -1 : read;
        }

        public void Close() => _stream.Dispose();

        protected override void Dispose(bool disposing)
        {
            if (disposing) _stream.Dispose();
        }
    }

    public class FileOutputStream : Java.Lang.Object
    {
        private readonly FileStream _stream;

        public FileOutputStream(File file, bool append)
        {
            // A path that cannot be opened throws the .NET exception FileStream raises, not Java's
            // FileNotFoundException as on Android.
            _stream = new FileStream(file.Path, append ? FileMode.Append : FileMode.Create, FileAccess.Write);
        }

        public void Write(byte[] buffer) => _stream.Write(buffer, 0, buffer.Length);

        public void Write(byte[] buffer, int offset, int count) => _stream.Write(buffer, offset, count);

        public void Close() => _stream.Dispose();

        protected override void Dispose(bool disposing)
        {
            if (disposing) _stream.Dispose();
        }
    }
}
