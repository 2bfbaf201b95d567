/*
 * Base component for affixes that gives each one a name key, a description key and a numeric value
 * that subclasses may override. Both keys fall back to the GameObject's name when their serialized
 * field is empty.
 */
using UnityEngine;

namespace SCompet
{
    public abstract class ASCAffix : MonoBehaviour
    {
        /// <summary>
        /// 词条内部名称
        /// </summary>
        [SerializeField]
        private string _gameName;
        public string rGameName
        {
            get
            {
                if (string.IsNullOrEmpty(_gameName))
                {
                    return name;
                }
                 return _gameName;
            }
        }

        [SerializeField,Multiline]
        private string _desc;
        public string rDesc
        {
            get
            {
                if (string.IsNullOrEmpty(_desc))
                {
                    // For an object named "Spike" this yields "Spike_des".
                    return name+"_des";
                }
                return _desc;
            }
        }

        public virtual float GetValue()
        {
            return 0.0f;
        }
    }
}
