/*
 * Holds a camera shake setting and a coroutine that shakes the camera, once or repeatedly over
 * _time, through the Game_CamMgr instance from Glb; Start does nothing.
 */
using System.Collections;
using JalmeDex;
using UnityEngine;

namespace CommonCode
{
    public class Ex_Start_CamShake : MonoBehaviour
    {
        [SerializeField]
        Game_RoleSkillEvt_CamShakeCfg _shakeCfg;
        
        [SerializeField]
        float _time;

        [SerializeField]
        float _inv;
        
        void Start()
        {
            
        }

        IEnumerator coShake()
        {
            if (_time > 0.1f)
            {
                float timeStamp = 0f;
                // Only the shake length is added to timeStamp, not the wait. With _time 1, shake
                // time 0.3 and _inv 0.2, four shakes run, 0.5 seconds apart.
                while (timeStamp < _time)
                {
                    Glb<Game_CamMgr>.Inst.hitShake(_shakeCfg._time, _shakeCfg._power, _shakeCfg._shakeRate, null, true);
                    yield return new WaitForSeconds(_shakeCfg._time+_inv);
                    timeStamp += _shakeCfg._time;
                }
                yield break;
            }
            
            Glb<Game_CamMgr>.Inst.hitShake(_shakeCfg._time, _shakeCfg._power, _shakeCfg._shakeRate, null, true);
        }
    }
}
