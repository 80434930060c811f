using System.IO;
using System.IO.IsolatedStorage;

namespace valritec.Utilities
{
    public static class IsoStorageHelper
    {
        public static void DeleteDirectoryRecursive(this IsolatedStorageFile isf, string dir)
        {
            // delete all files in directory
            string[] files = isf.GetFileNames(Path.Combine(dir, "*.*"));

            foreach (var f in files)
            {
                string path = Path.Combine(dir, f);
                isf.DeleteFile(path);
            }

            // call this function for every directory in the current directory
            string[] subdirs = isf.GetDirectoryNames(Path.Combine(dir, "*"));

            foreach (var subdir in subdirs)
            {
                string path = Path.Combine(dir, subdir);
                // Recursion empties each subdirectory before it is removed.
                DeleteDirectoryRecursive(isf, path);
            }

            // now all the subdirectories have been deleted ... 
            // so this directory is empty, and can be deleted too.
            isf.DeleteDirectory(dir);


        }

       
    }
}
