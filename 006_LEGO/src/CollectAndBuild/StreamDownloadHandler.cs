using System.IO;
using UnityEngine.Networking;

namespace LEGO.CollectAndBuild
{
    /// <summary>
    /// Writes a download to a file as the data arrives, through the buffer it is given, instead
    /// of holding the whole file in memory. The file is created with the first data; Cancel
    /// closes and deletes it.
    /// </summary>
    public class StreamDownloadHandler : DownloadHandlerScript
    {
        private readonly string path;
        private FileStream fileStream;
        private bool cancelled;
        private ulong contentLength;
        private ulong receivedLength;

        public StreamDownloadHandler(byte[] buffer, string path) : base(buffer)
        {
            this.path = path;
        }

        public void Cancel()
        {
            cancelled = true;
            CloseFile();
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            if (cancelled || data == null)
            {
                return false;
            }

            if (fileStream == null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                fileStream = new FileStream(path, FileMode.Create, FileAccess.Write);
            }

            fileStream.Write(data, 0, dataLength);
            receivedLength += (ulong)dataLength;
            return true;
        }

        protected override void ReceiveContentLengthHeader(ulong length)
        {
            contentLength = length;
        }

        protected override float GetProgress()
        {
            return contentLength == 0 ? 0f : (float)receivedLength / contentLength;
        }

        protected override void CompleteContent()
        {
            CloseFile();
        }

        public override void Dispose()
        {
            CloseFile();
        }

        private void CloseFile()
        {
            if (fileStream != null)
            {
                fileStream.Dispose();
                fileStream = null;
            }
        }
    }
}
