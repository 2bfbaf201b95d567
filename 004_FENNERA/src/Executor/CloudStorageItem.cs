/*
 * Holds one user's cloud save: a session string, version metadata and a string-to-string content
 * map. It also keeps an isChanged flag that content mutations set, so callers know the record
 * needs saving and uploading.
 */
using System;
using System.Collections.Generic;
using FENNERA.LitJson;

namespace FENNERA.Executor
{
    class CloudStorageItem
    {
        private static string TAG = nameof(CloudStorageItem);
        public string user_session;
        public string userId;
        public CloudStorageMeta meta_data;
        public Dictionary<string, string> content;
        public bool isChanged = false;

        public CloudStorageItem() { }

        /// <summary>
        /// Parses through a temporary instance and copies only user_session, meta_data and content,
        /// so userId and isChanged keep their defaults. Empty input or a parse failure leaves all
        /// fields null, and the manager's loader replaces them with empty values.
        /// </summary>
        public CloudStorageItem(string json)
        {
            CloudStorageItem item = null;
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    item = JsonMapper.ToObject<CloudStorageItem>(json);
                }catch(Exception e)
                {
                    SGLog.Info(TAG, "CloudStorageItem:err\n" + e.StackTrace);
                }
            }

            if(item != null)
            {
                this.user_session = item.user_session;
                this.meta_data = item.meta_data;
                this.content = item.content;
            }
        }

        public void SetContent(Dictionary<string, string> value)
        {
            if(value != null)
            {
                this.content = value;
                this.isChanged = true;
            }
        }

        public string GetContent(string key)
        {
            if (content.ContainsKey(key))
            {
                return content[key];
            }
            return null;
        }

        /// <summary>
        /// Comparing with the current value first means that writing the same string does not mark
        /// the item changed. Removing an absent key doesn't either, since null equals the null
        /// lookup. A null value deletes the key.
        /// </summary>
        public void SetContent(string key, string value)
        {
            var current = GetContent(key);
            if (current == value)
            {
                return;
            }
            this.isChanged = true;
            if (value == null)
            {
                this.content.Remove(key);
            }
            else
            {
                content[key] = value;
            }
        }

        public void ClearContent()
        {
            if (this.content.Count == 0)
            {
                return;
            }
            this.isChanged = true;
            this.content.Clear();
        }
    }
}
