/*
 * A notice with its text content and its creation time string.
 */
using UnityEngine;

namespace DataNet
{
    [System.Serializable]
    public class NoticeEntity
    {
        public string content;
        public string createTime;
    }
}
