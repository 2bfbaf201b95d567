/*
 * A user's comment on an item. It is keyed by the item's string id and carries the author's name
 * and id, the content text, the like count and the creation time.
 */
using UnityEngine;
using JsonFx.Json;
using DataNet;

namespace DataNet
{
    [System.Serializable]
    public class ItemViewEntity
    {
        public int id;
        /// <summary>
        /// 物品id
        /// </summary>
        public string itemId;
        public string userName;
        public int userId;
        
        /// <summary>
        /// 内容
        /// </summary>
        public string content;
        /// <summary>
        /// 点赞数
        /// </summary>
        public int thumbCount;
        public string createTime;

    }
}
