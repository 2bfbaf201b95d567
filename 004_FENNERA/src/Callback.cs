/*
 * Success-or-failure callback holders for zero to three result values. Callers assign the success
 * and fail delegates, and the async code reports back through Success or one of the Fail
 * overloads. Each of these does nothing when the matching delegate is unset. Failures always reach
 * the fail delegate as an SGError; the exception overload unwraps it from SGException.Error.
 */
using System;
using UnityEngine; 

namespace FENNERA {
    public class Callback {
        public Action success;
        public Action<SGError> fail;

        public void Success () {
            if (success != null) {
                success ();
            }
        }

        public void Fail (SGError err) {
            if (fail != null) {
                fail (err);
            }
        }

        /// <summary>
        /// Passes exception.Error through. A null exception throws NullReferenceException only when
        /// a fail delegate is set, since the delegate check comes first.
        /// </summary>
        public void Fail (SGException exception) {
            if (fail != null) {
                fail (exception.Error);
            }
        }
    }

    /// <summary>
    /// Same contract as the non-generic Callback, with one result value handed to success.
    /// </summary>
    public class Callback<T> {
        public Action<T> success;
        public Action<SGError> fail;

        public void Success (T result) {
            if (success != null) {
                success (result);
            }
        }

        public void Fail (SGError err) {
            if (fail != null) {
                fail (err);
            }
        }

        public void Fail (SGException exception) {
            if (fail != null) {
                fail (exception.Error);
            }
        }
    }

    public class Callback<T1, T2> {
        public Action<T1, T2> success;
        public Action<SGError> fail;

        public void Success (T1 t1, T2 t2) {
            if (success != null) {
                success (t1, t2);
            }
        }

        public void Fail (SGError err) {
            if (fail != null) {
                fail (err);
            }
        }

        public void Fail (SGException exception) {
            if (fail != null) {
                fail (exception.Error);
            }
        }
    }

     

    public class Callback<T1, T2, T3> {
        public Action<T1, T2, T3> success;
        public Action<SGError> fail;

        public void Success (T1 t1, T2 t2, T3 t3) {
            if (success != null) {
                success (t1, t2, t3);
            }
        }

        public void Fail (SGError err) {
            if (fail != null) {
                fail (err);
            }
        }

        public void Fail (SGException exception) {
            if (fail != null) {
                fail (exception.Error);
            }
        }
    }
}
