/*
 * Shows a row of per-level effects. On first use it hides every "on" and "end" object. ChangeLevel
 * then switches on the "on" objects below the given level. Each one above the level that was
 * showing is switched off and its matching end object is shown.
 */
using UnityEngine;

namespace JalmeDex
{
    public class Game_Fx_Level : MonoBehaviour
    {
        //on
        [SerializeField] GameObject[] _fxXh;
        //end
        [SerializeField] GameObject[] _fxEnd;
        [SerializeField] int _maxLevel;

        /// <summary>
        /// Lets ChangeLevel run Awake early, so that Unity's own Awake call afterwards does not
        /// hide everything again.
        /// </summary>
        bool isInit;

        void Awake()
        {
            if (isInit)
                return;
            foreach (GameObject item in _fxXh)
            {
                item.SetActive(false);
            }
            foreach (GameObject item in _fxEnd)
            {
                item.SetActive(false);
            }
            isInit = true;
        }

        public void ChangeLevel(int level)
        {
            if (!isInit)
                Awake();
            // Both arrays need at least _maxLevel entries. Example with _maxLevel 3: level 2 turns
            // on indices 0 and 1; dropping from 3 to 1 turns off indices 1 and 2 and shows their
            // end effects.
            for (int i = 0; i < _maxLevel; ++i)
            {
                if(level > i)
                {
                    if(!_fxXh[i].activeSelf)
                    {
                        _fxXh[i].SetActive(true);
                    }
                }
                else
                {
                    if (_fxXh[i].activeSelf)
                    {
                        _fxXh[i].SetActive(false);
                        // End objects are only ever switched on here; nothing but the first Awake
                        // switches them off.
                        _fxEnd[i].SetActive(true);
                    }
                }
            }
        }
    }
}
