/*
 * Immutable generic pair and triple. Their fields are readonly and set only in the constructors.
 * Triple extends Tuple, so a Triple can be passed wherever a Tuple<X, Y> is expected.
 */
using UnityEngine.Scripting; 

namespace FENNERA {
    public class Tuple<X, Y> {
        [Preserve]
        public readonly X x;

        [Preserve]
        public readonly Y y;

        public Tuple (X x, Y y) {
            this.x = x;
            this.y = y;
        }
    }

    public class Triple<X, Y, Z> : Tuple<X, Y> {
        [Preserve]
        public readonly Z z;

        public Triple (X x, Y y, Z z) : base (x, y) {
            this.z = z;
        }
    }
}
