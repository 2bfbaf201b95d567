/*
 * Component describing a shard group: an icon, name and description keys, and the shard
 * identifiers in its pool.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Season4
{
    public class S4DungeonShardGroup : MonoBehaviour
    {
        public Sprite icon;
        [Header("名字多语言")]
        [TextArea]
        public string nameKey;
        [TextArea]
        public string desKey;
        [Header("碎片池")]
        public List<string> shardPool = new List<string>();
    }
}
