/*
 * Copies a directory's files into a destination, creating the destination if needed, and recurses
 * into subdirectories when asked, rebuilding the tree by name. Existing target files are not
 * overwritten, because CopyTo with false throws.
 */
using System;
using System.IO;

namespace Infra.Resource
{
    public static class Diretorio
    {
        public static void Copiar(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            // The subdirectory list is taken before the destination is created, so a destination
            // nested inside the source is not in the list.
            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, false);
            }

            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    Copiar(subdir.FullName, temppath, copySubDirs);
                }
            }
        }
    }
}
