// Stand-in for Spine's Unity runtime: the inspector attributes that mark a field as naming an animation, a slot or a bone; they do nothing here.
using System;
using UnityEngine;

namespace Spine.Unity
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public abstract class SpineAttributeBase : PropertyAttribute
    {
        public string dataField = "";
        public string startsWith = "";
        public bool includeNone = true;
        public bool fallbackToTextField = false;
    }

    public class SpineAnimation : SpineAttributeBase
    {
        public SpineAnimation(string startsWith = "", string dataField = "", bool includeNone = true, bool fallbackToTextField = false)
        {
            this.startsWith = startsWith;
            this.dataField = dataField;
            this.includeNone = includeNone;
            this.fallbackToTextField = fallbackToTextField;
        }
    }

    public class SpineSlot : SpineAttributeBase
    {
        public bool containsBoundingBoxes;

        public SpineSlot(string startsWith = "", string dataField = "", bool containsBoundingBoxes = false, bool includeNone = true, bool fallbackToTextField = false)
        {
            this.startsWith = startsWith;
            this.dataField = dataField;
            this.containsBoundingBoxes = containsBoundingBoxes;
            this.includeNone = includeNone;
            this.fallbackToTextField = fallbackToTextField;
        }
    }

    public class SpineBone : SpineAttributeBase
    {
        public SpineBone(string startsWith = "", string dataField = "", bool includeNone = true, bool fallbackToTextField = false)
        {
            this.startsWith = startsWith;
            this.dataField = dataField;
            this.includeNone = includeNone;
            this.fallbackToTextField = fallbackToTextField;
        }
    }
}
