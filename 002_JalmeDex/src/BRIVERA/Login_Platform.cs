/*
 * Contract for platform login; success passes an integer, failure passes nothing.
 */
using System;

namespace BRIVERA
{
    public interface Login_Platform
    {
        void LoginPlatform(Action<int> onOk, Action onFail, bool isSwitch = false);
    }
}
