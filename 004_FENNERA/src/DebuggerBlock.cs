/*
 * Named group of Debugger items. The params constructor accepts the items inline or as an array,
 * and SetDebuggerItems replaces the array and returns the block for chaining.
 */
using System; 
using UnityEngine; 
using UnityEngine.Scripting; 

namespace FENNERA {
    [System.Serializable]
    public class DebuggerBlock {
        [Preserve]
        public string name;

        [Preserve]
        public Debugger.Item[] items;

        public DebuggerBlock (string name, params Debugger.Item[] items) {
            this.name = name;
            this.items = items;
        }

        public DebuggerBlock SetDebuggerItems (Debugger.Item[] items) {
            this.items = items;
            return this;
        }
    }
}
