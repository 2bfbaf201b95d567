/*
 * Contract for automatic third-party login; success carries nothing, failure an integer code.
 */
using System;

namespace BRIVERA
{
    public interface Login_AutoLoginThird
    {
        void AutoLoginThird(Action onOk, Action<int> onError);
    }
}
