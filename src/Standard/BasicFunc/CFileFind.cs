using System;
using System.IO;

namespace CALROREX.Standard.BasicFunc
{
    /// <summary>
    /// Hilfsfunktionen zum Durchsuchen von Verzeichnissen.
    /// </summary>
    public class CFileFind
    {
        /// <summary>
        /// Sum of the sizes of all files in the folder, and in its subfolders when bInclSubDirs is
        /// set. A missing folder gives 0.
        /// </summary>
        public static long CountFileLength(string path, bool bInclSubDirs)
        {
            if (!Directory.Exists(path))
                return 0;

            long llLength = 0;
            SearchOption option = bInclSubDirs ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            foreach (FileInfo file in new DirectoryInfo(path).GetFiles("*", option))
                llLength += file.Length;
            return llLength;
        }
    }
}
