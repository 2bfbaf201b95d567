/*
 * Version and timing metadata of a cloud save, serialized alongside its content.
 */
namespace FENNERA.Executor
{
    class CloudStorageMeta
    {
        public string path;
        public string summary;
        public string extension;
        public long version;
        public long create_time;
        public long update_time;
    }
}
