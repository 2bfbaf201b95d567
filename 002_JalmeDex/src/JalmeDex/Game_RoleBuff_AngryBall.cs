/*
 * Shows one particle effect per overlap level plus one. Awake jitters each effect's parent by up
 * to ±_randOffset in position and ±_randAngles in rotation, then hides it. Update compares the
 * active parent count with rOverlapLv + 1 and shows one hidden effect per frame while they differ.
 */
using UnityEngine;
using CommonCode;
namespace JalmeDex
{
    public class Game_RoleBuff_AngryBall : MonoBehaviour
    {
        [SerializeField]
        ParticleSystem[] _parList;
        [SerializeField]
        Vector3 _randOffset;
        [SerializeField]
        Vector3 _randAngles;
        Game_RoleBuff _buff;

        void Awake()
        {
            _buff = GetComponent<Game_RoleBuff>();
            for (int i = 0; i < _parList.Length; ++i)
            {
                ParticleSystem par = _parList[i];
                Transform trans = par.transform;
                // The parent transform, not the particle's own, is moved, rotated and toggled, and
                // getActiveCount counts those parents.
                Vector3 curPos = trans.parent.localPosition;
                curPos.x += UnityEngine.Random.Range(-_randOffset.x, _randOffset.x);
                curPos.y += UnityEngine.Random.Range(-_randOffset.y, _randOffset.y);
                curPos.z += UnityEngine.Random.Range(-_randOffset.z, _randOffset.z);
                trans.parent.localPosition = curPos;

                Vector3 curAngles = trans.parent.localEulerAngles;
                curAngles.x += UnityEngine.Random.Range(-_randAngles.x, _randAngles.x);
                curAngles.y += UnityEngine.Random.Range(-_randAngles.y, _randAngles.y);
                curAngles.z += UnityEngine.Random.Range(-_randAngles.z, _randAngles.z);
                trans.parent.localEulerAngles = curAngles;

                trans.parent.gameObject.to(false);
            }
        }

        private int getActiveCount()
        {
            int val = 0;
            for (int i = 0; i < _parList.Length; ++i)
            {
                if (_parList[i].transform.parent.gameObject.activeSelf)
                {
                    ++val;
                }
            }
            return val;
        }

        void Update()
        {
            // Effects are only ever shown here, one per frame; e.g. level 2 needs 3 active, so
            // starting from 0 it takes three frames. The null check covers the case where no
            // hidden effect is found.
            if (_buff.rOverlapLv + 1 != getActiveCount())
            {
                ParticleSystem par = _parList.find(val => !val.transform.parent.gameObject.activeSelf);
                if (par != null)
                {
                    par.transform.parent.gameObject.to(true);
                }
            }
        }
    }
}
