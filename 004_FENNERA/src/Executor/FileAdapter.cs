/*
 * Maps file operations from the file executor onto System.IO, resolving every path under Unity's
 * persistentDataPath. Directory and file deletes and the listings tolerate missing targets. Reads,
 * writes and appends leave System.IO's exceptions to the caller.
 */
using System;
using UnityEngine;
using System.IO;
using System.Linq;

namespace FENNERA.Executor
{
    class FileAdapter : FileExecutor.Handle
    {
        public string persistentDataPath = UnityEngine.Application.persistentDataPath;
        public string ModuleName
        {
            get
            {
                return GetType().Name;
            }
        }
        public int Priority
        {
            get
            {
                return 1;
            }
        }
        /// <summary>
        /// Strips leading slashes and backslashes so the path stays relative; Path.Combine would
        /// otherwise return a rooted argument and drop persistentDataPath. For example,
        /// "/saves/a.dat" becomes "saves/a.dat" under the data folder.
        /// </summary>
        private string GetFullPath(string path)
        {
            var relative = System.Text.RegularExpressions.Regex.Replace(path, @"^[/\\]+", "");
            return Path.Combine(persistentDataPath, relative);
        }

        public bool IsExistsDirectory(string path)
        {

            return Directory.Exists(GetFullPath(path));
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(GetFullPath(path));
        }

        public void DeleteDirectory(string path)
        {
            var fullPath = GetFullPath(path);
            if (Directory.Exists(fullPath))
            {
                // The recursive flag removes the contents along with the directory.
                Directory.Delete(fullPath, true);
            }
        }

        public string[] FilesOfDirectory(string path)
        {
            var fullPath = GetFullPath(path);
            if (!Directory.Exists(fullPath))
            {
                return new string[0];
            }
            // Returns bare file names, e.g. "a.dat", not the absolute locations.
            return Directory.GetFiles(fullPath).Select(filePath => Path.GetFileName(filePath)).ToArray();
        }

        public string[] DirsOfDirectory(string path)
        {
            var fullPath = GetFullPath(path);
            if (!Directory.Exists(fullPath))
            {
                return new string[0];
            }
            return Directory.GetDirectories(fullPath).Select(filePath => Path.GetFileName(filePath)).ToArray();
        }

        public bool IsExistsFile(string path)
        {
            return File.Exists(GetFullPath(path));
        }

        public byte[] GetFile(string path)
        {
            return File.ReadAllBytes(GetFullPath(path));
        }

        public void SetFile(string path, byte[] data)
        {
            File.WriteAllBytes(GetFullPath(path), data);
        }

        public void AppendFile(string path, byte[] data)
        {
            // FileMode.Append creates a missing file and writes at its end. The using block closes
            // the stream even if Write throws.
            using (FileStream fs = new FileStream(GetFullPath(path), FileMode.Append, FileAccess.Write))
            {
                fs.Write(data, 0, data.Length);
            }
        }

        public void DeleteFile(string path)
        {
            var fullPath = GetFullPath(path);
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }
        }
    }
}
