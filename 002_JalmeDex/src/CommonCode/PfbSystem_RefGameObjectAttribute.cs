using System;

namespace CommonCode {
    /// <summary>
    /// Marks a RefGameObject field for the prefab system; collect tells whether the referenced
    /// prefab is gathered with the prefab that holds the field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class PfbSystem_RefGameObjectAttribute : Attribute {
        public bool collect;

        public PfbSystem_RefGameObjectAttribute(bool collect) {
            this.collect = collect;
        }
    }
}
