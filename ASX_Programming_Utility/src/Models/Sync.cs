using Talrenix;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ASX_Programming_Utility.Models
{
    public static class Sync
    {
        /// <summary>
        /// Copy a folder, subfolders and files asynchronously while keeping everything in sync
        /// </summary>
        /// <param name="src">Source folder path</param>
        /// <param name="dest">Destination folder path to copy to</param>
        /// <param name="move">true to delete source after successful sync</param>
        /// <param name="deleteExtra">true to remove destination files when source is removed, false to keep all destination files</param>
        public static async Task<bool> FolderAsync(string src, string dest, bool move = false, bool deleteExtra = false, params string[] exclude)
        {
            return await Task.Run(() =>
            {
                return Sync.Folder(src, dest, move, deleteExtra, exclude);
            });
        }

        /// <summary>
        /// Copy a folder, subfolders and files while keeping everything in sync
        /// </summary>
        /// <param name="src">Source folder path</param>
        /// <param name="dest">Destination folder path to copy to</param>
        /// <param name="move">true to delete source after successful sync</param>
        /// <param name="deleteExtra">true to remove destination files when source is removed, false to keep all destination files</param>
        public static bool Folder(string src, string dest, bool move = false, bool deleteExtra = false, params string[] exclude)
        {
            return Folder(src, dest, move, deleteExtra, exclude, 0);
        }

        /// <summary>
        /// Depth lets move delete emptied subfolders while the top-level source folder is always
        /// kept.
        /// </summary>
        private static bool Folder(string src, string dest, bool move, bool deleteExtra, string[] exclude, int depth)
        {
            bool success = true;
            try
            {
                if (!Directory.Exists(dest)) { Directory.CreateDirectory(dest); }
                // Taken before copying, since a move empties the source of what it has synced.
                var srcNames = Directory.GetFileSystemEntries(src).Select(Path.GetFileName).ToList();
                foreach (var srcDir in Directory.GetDirectories(src))
                {
                    // Exclusions are matched against full paths, for folders and files alike.
                    if (!srcDir.IsLikeAny(exclude))
                    {
                        var destDir = Path.Combine(dest, Path.GetFileName(srcDir));
                        // Subfolder results are AND-ed in, so any failure below makes the whole
                        // sync return false.
                        success &= Folder(srcDir, destDir, move, deleteExtra, exclude, depth + 1);
                    }
                }
                foreach (var srcFile in Directory.GetFiles(src))
                {
                    if (!srcFile.IsLikeAny(exclude))
                    {
                        var destFile = Path.Combine(dest, Path.GetFileName(srcFile));
                        success &= File(srcFile, destFile, move);
                    }
                }
                // Extra entries are removed only after copying, and only by the names the source held
                // before it, for folders and files.
                if (deleteExtra)  //Remove destination files if folder removed from source
                {
                    foreach (var destDir in Directory.GetDirectories(dest))
                    {
                        if (!srcNames.Contains(Path.GetFileName(destDir), StringComparer.OrdinalIgnoreCase))
                        {
                            Directory.Delete(destDir, true);
                        }
                    }
                    foreach (var destFile in Directory.GetFiles(dest))
                    {
                        if (!srcNames.Contains(Path.GetFileName(destFile), StringComparer.OrdinalIgnoreCase))
                        {
                            System.IO.File.Delete(destFile);
                        }
                    }
                }
                if (move)  //Remove parent folder from source after sync is complete
                {
                    // A folder is deleted only once empty; a file that failed to move keeps it,
                    // and its parents, in place.
                    if ((depth > 0) && (!Directory.EnumerateFileSystemEntries(src).Any()))
                    {
                        Directory.Delete(src);
                    }
                }
            }
            catch   //Return false if anything fails (recursive to ensure source parents are not deleted via move)
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Copy a file asynchronously only if file is different
        /// </summary>
        /// <param name="srcFile">Source file path</param>
        /// <param name="destFile">Destination file path to copy to</param>
        /// <param name="move">true to delete source after successful sync</param>
        public static async Task<bool> FileAsync(string srcFile, string destFile, bool move = false)
        {
            return await Task.Run(() =>
            {
                return Sync.File(srcFile, destFile, move);
            });
        }

        /// <summary>
        /// Copy a file only if different
        /// </summary>
        /// <param name="srcFile">Source file path</param>
        /// <param name="destFile">Destination file path to copy to</param>
        /// <param name="move">true to delete source after successful sync</param>
        public static bool File(string srcFile, string destFile, bool move = false)
        {
            try
            {
                // A size match counts as already synced, so no copy is made and move just deletes
                // the source.
                if (Match(srcFile, destFile))
                {
                    if (move)
                    {
                        System.IO.File.Delete(srcFile);  //Move completes here
                    }
                }
                else  //size match fails
                {
                    System.IO.File.Copy(srcFile, destFile, true);
                    // After a move copy, the source is kept unless the sizes match.
                    if (move && Match(srcFile, destFile))  //Only move (delete) source when copy matches
                    {
                        System.IO.File.Delete(srcFile);  //Move completes here
                    }
                }
            }
            catch   //Return false if anything fails
            {
                return false;
            }
            return true;
        }

        //Match files based on filesize and not LastWriteTime because some files like Asterix firmware don't have date metadata
        private static bool Match(string srcFile, string destFile)
        {
            // FileInfo on a missing file does not throw at construction; the Exists check runs
            // first so Length is never read for it.
            var destInfo = new FileInfo(destFile);
            var srcInfo = new FileInfo(srcFile);
            return System.IO.File.Exists(destFile) && destInfo.Length == srcInfo.Length;
        }
	}
}
