/*
 * Notice entry with an ID, a start and end time, type and priority codes, and a NoticeContent
 * array whose entries each carry a language tag, title and text.
 */
using UnityEngine.Scripting; 

namespace FENNERA {
    public class NoticeItem {
        [Preserve]
        public uint id;

        [Preserve]
        public long start_at;

        [Preserve]
        public long end_at;

        [Preserve]
        public int notice_type;

        [Preserve]
        public int priority;

        [Preserve]
        public NoticeContent[] contents;
    }

    public class NoticeContent {
        [Preserve]
        public string language;

        [Preserve]
        public string title;

        [Preserve]
        public string content;
    }
}
