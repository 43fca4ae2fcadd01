// Stand-in for Mono.Android's Java.IO.File: a path on the device, whose folders are folders of
// the device's storage folder on this machine.
namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname) { Path = pathname; }

        public File(Java.Net.URI uri) { Path = uri.Path; }

        public File(File parent, string child) { Path = System.IO.Path.Combine(parent.Path, child); }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string CanonicalPath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path);

        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);

        /// <summary>Creates the folder and its missing parents; false when it already exists or cannot be made.</summary>
        public bool Mkdirs()
        {
            if (Exists())
                return false;
            try
            {
                System.IO.Directory.CreateDirectory(Path);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>Deletes the file, or the folder when it is empty; false when nothing was deleted.</summary>
        public bool Delete()
        {
            try
            {
                if (System.IO.File.Exists(Path))
                    System.IO.File.Delete(Path);
                else if (System.IO.Directory.Exists(Path))
                    System.IO.Directory.Delete(Path);
                else
                    return false;
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
