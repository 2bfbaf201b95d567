/*
 * Performs synchronous file operations through a handle, with FileAdapter registered as the
 * default in Init. Every static call fetches the handle through Item, which throws SGException
 * when there is none. The text methods only add UTF-8 conversion around the byte methods.
 */
using System.Text;
using UnityEngine.Scripting;

namespace FENNERA.Executor
{
    /// <summary>
    /// 文件执行器(路径为应用数据目录下的相对路径)
    /// </summary>
    public class FileExecutor : SingletonExecutor<FileExecutor, FileExecutor.Handle>
    {
        public interface Handle : Priority
        {
            bool IsExistsDirectory(string path);
            void CreateDirectory(string path);
            void DeleteDirectory(string path);
            string[] FilesOfDirectory(string path);
            string[] DirsOfDirectory(string path);
            bool IsExistsFile(string path);
            byte[] GetFile(string path);
            void SetFile(string path, byte[] data);
            void AppendFile(string path, byte[] data);
            void DeleteFile(string path);
        }

        [Preserve]
        protected override void Init()
        {
            // The default handle works on the application's persistent data folder.
            Register(new FileAdapter());
        }

        public static void RegisterHandle(Handle handle)
        {
            Instance.Register(handle);
        }

        public static void RemoveHandle(Handle handle)
        {
            Instance.UnRegister(handle);
        }

        public static bool IsSupport => Instance.IsEffective;

        /// <summary>
        /// Looked up on every call, so registering or removing a handle affects the next call; it
        /// throws instead of returning null.
        /// </summary>
        private static Handle Item
        {
            get
            {
                var item = Instance.GetItem(new GetItemParam(ExecuteType.ChainFlashback));
                if (item == null) throw new SGException("no executable objects");
                return item;
            }
        }

        public static bool IsExistsDirectory(string path) => Item.IsExistsDirectory(path);

        public static void CreateDirectory(string path) => Item.CreateDirectory(path);

        public static void DeleteDirectory(string path) => Item.DeleteDirectory(path);

        /// <summary>
        /// 目录下的文件名(不含路径)
        /// </summary>
        public static string[] FilesOfDirectory(string path) => Item.FilesOfDirectory(path);

        /// <summary>
        /// 目录下的子目录名(不含路径)
        /// </summary>
        public static string[] DirsOfDirectory(string path) => Item.DirsOfDirectory(path);

        public static bool IsExistsFile(string path) => Item.IsExistsFile(path);

        public static byte[] ReadFileByte(string path) => Item.GetFile(path);

        /// <summary>
        /// Decodes the handle's bytes as UTF-8; if the handle returns null, GetString throws
        /// ArgumentNullException.
        /// </summary>
        public static string ReadFileText(string path) => Encoding.UTF8.GetString(Item.GetFile(path));

        public static void WriteFileByte(string path, byte[] data) => Item.SetFile(path, data);

        /// <summary>
        /// A null text writes zero bytes, leaving an empty file.
        /// </summary>
        public static void WriteFileText(string path, string text) => Item.SetFile(path, Encoding.UTF8.GetBytes(text ?? ""));

        public static void AppendFileByte(string path, byte[] data) => Item.AppendFile(path, data);

        /// <summary>
        /// A null text appends an empty array.
        /// </summary>
        public static void AppendFileText(string path, string text) => Item.AppendFile(path, Encoding.UTF8.GetBytes(text ?? ""));

        public static void DeleteFile(string path) => Item.DeleteFile(path);
    }
}
