/*
 * Wraps a file path so the file can be deleted on disposal or finalization, but only after
 * SetDeleteOnDispose(true) has been called; by default, disposal leaves the file in place. The
 * parameterless constructor creates an empty file with a GUID name in a VideoMixTmp folder under
 * the roaming application data folder, while a supplied path is used as given. Disposal clears
 * Path, so later calls and the finalizer do nothing once the file has been handled.
 */
using System;
using System.IO;

namespace VideoMix.Domain
{
    /// <summary>
    /// We need a way to create and manipulate temp files that are guaranteed
    /// to be cleaned up once we're done with them, eg. after we're done with
    /// the operation for which we're using the temp file. We do NOT subscribe
    /// to approaches that would delete all files in a directory, or use semi-
    /// predictable file names to overwrite the same file over and over. We've
    /// got more important things to do. This class provides a way to get a new
    /// temp file with a known filename, and a lifetime hook that deletes it when
    /// the object wrapper goes out of scope.
    /// </summary>
    public class TempFile : IDisposable
    {
        private bool _deleteOnDispose;

        /// <summary>
        /// The path to the temp file.
        /// </summary>
        public string Path { get; private set; }

        public TempFile() : this(null) { }

        public TempFile(string path)
        {
            var dir = System.IO.Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData), "VideoMixTmp");
            // The folder is created even when the caller supplies its own path, so every
            // constructor call makes sure it exists.
            if (!Directory.Exists(dir)) { Directory.CreateDirectory(dir); }

            if (string.IsNullOrEmpty(path))
            {
                path = System.IO.Path.Combine(dir, Guid.NewGuid().ToString());
                using (var file = File.Create(path)) { }
            }

            Path = path;
            _deleteOnDispose = false;
        }

        public static TempFile WithExtension(string ext)
        {
            var file = new TempFile();
            File.Delete(file.Path);
            file.Path = System.IO.Path.ChangeExtension(file.Path, ext);
            return file;
        }

        public TempFile CopyWithExtension(string ext)
        {
            var file = WithExtension(ext);
            // Copies this file's current contents to a new GUID-named path with the given
            // extension and leaves the source as it is.
            File.Copy(Path, file.Path);
            return file;
        }

        ~TempFile()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Returns early when deletion was never requested or the file was already handled, so
            // a second Dispose call or the later finalizer does nothing.
            if (!_deleteOnDispose || Path == null) { return; }
            try
            {
                File.Delete(Path);
            }
            catch
            {
                // ignore exceptions on delete
            }
            finally
            {
                // Path is cleared even when the delete throws, so a failed delete is never
                // retried.
                Path = null;
            }
        }

        public void SetDeleteOnDispose(bool deleteOnDispose)
        {
            _deleteOnDispose = deleteOnDispose;
        }
    }
}
