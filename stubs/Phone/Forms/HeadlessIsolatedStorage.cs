// Stand-in for a Xamarin.Forms platform's application store (IIsolatedStorageFile, e.g. for cached
// images): a folder in the phone's data folder (under HOME).
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    /// <summary>
    /// Maps every store path into a folder under LocalApplicationData, created on construction, and
    /// answers directory, file and timestamp calls synchronously behind completed tasks; paths that
    /// resolve outside the folder throw UnauthorizedAccessException.
    /// </summary>
    internal class HeadlessIsolatedStorage : IIsolatedStorageFile
    {
        private readonly string m_root;

        public HeadlessIsolatedStorage()
        {
            m_root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "xamarin-forms-store");
            Directory.CreateDirectory(m_root);
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(FullPath(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path)
        {
            return Task.FromResult(Directory.Exists(FullPath(path)));
        }

        public Task<bool> GetFileExistsAsync(string path)
        {
            return Task.FromResult(File.Exists(FullPath(path)));
        }

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
        {
            return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(FullPath(path)), TimeSpan.Zero));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return Task.FromResult<Stream>(new FileStream(FullPath(path), mode, access));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(new FileStream(FullPath(path), mode, access, share));
        }

        /// <summary>
        /// Paths stay inside the store.
        /// </summary>
        private string FullPath(string path)
        {
            var full = Path.GetFullPath(Path.Combine(m_root, path ?? string.Empty));
            if (!full.StartsWith(m_root, StringComparison.Ordinal))
            {
                throw new UnauthorizedAccessException($"{path} is outside the application store");
            }
            return full;
        }
    }
}
