// Engine stand-in: download handlers (DownloadHandler, DownloadHandlerBuffer, DownloadHandlerFile) fed by UnityWebRequest.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        // Fed on the request's background task; read on the main thread, hence the lock and the Interlocked counter.
        protected readonly object gate = new object();
        long expected = -1, received;
        protected bool closed;

        public virtual byte[] data => null;
        public virtual string text { get { var bytes = data; return bytes == null ? null : Encoding.UTF8.GetString(bytes); } }

        internal float Progress { get { long total = Interlocked.Read(ref expected); return total > 0 ? Math.Min(1f, (float)Interlocked.Read(ref received) / total) : 0f; } }

        internal void Begin(long? length) { Interlocked.Exchange(ref expected, length ?? -1); lock (gate) if (!closed) Started(); }
        internal void Receive(byte[] buffer, int count)
        {
            lock (gate) { if (closed) return; Write(buffer, count); }
            Interlocked.Add(ref received, count);
        }
        internal void Close() { lock (gate) { if (closed) return; closed = true; Closed(); } }

        protected virtual void Started() { }
        protected virtual void Write(byte[] buffer, int count) { }
        protected virtual void Closed() { }
        public void Dispose() => Close();
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
        readonly MemoryStream body = new MemoryStream();
        public override byte[] data { get { lock (gate) return body.ToArray(); } }
        protected override void Write(byte[] buffer, int count) => body.Write(buffer, 0, count);
    }

    public class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        FileStream file;
        public DownloadHandlerFile(string path) { this.path = path; }
        // The file is created when the response arrives and closed when the request ends, however it ends.
        protected override void Started() { Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))); file = new FileStream(path, FileMode.Create, FileAccess.Write); }
        protected override void Write(byte[] buffer, int count) => file.Write(buffer, 0, count);
        protected override void Closed() { file?.Dispose(); file = null; }
    }
}
