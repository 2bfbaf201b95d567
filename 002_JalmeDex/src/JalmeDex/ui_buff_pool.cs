/*
 * Singleton that updates registered buff widgets each frame: active and enabled ones have
 * UpdateState called, and destroyed ones are dropped.
 */
using System.Collections.Generic;
using CommonCode;

namespace JalmeDex
{
    public class ui_buff_pool : SingletonUnity<ui_buff_pool>
    {
        List<Ui_role_buff> _roleBuffs = new List<Ui_role_buff>();

        Ui_role_buff tempBuff;
        public void addBuff(Ui_role_buff buff)
        {
            // Duplicate registrations are ignored, so each buff is updated at most once per frame.
            if (!_roleBuffs.Contains(buff))
            {
                _roleBuffs.Add(buff);
            }
        }

        void Update()
        {
            // Iterates backward so RemoveAt does not skip the element after a removed one.
            for (int i = _roleBuffs.Count - 1; i >= 0; i--)
            {
                tempBuff = _roleBuffs[i];
                // Unity's null check also matches destroyed objects, which removes them from the
                // list.
                if (tempBuff == null)
                {
                    _roleBuffs.RemoveAt(i);
                    continue;
                }

                if (tempBuff.isActiveAndEnabled)
                {
                    tempBuff.UpdateState();
                }
            }
        }
    }
}
