/*
 * Debug driver that asks the camera manager singleton to switch the locked object's camera to the
 * state named by camTag, either every frame while debug is set or once when debugOnce is ticked.
 */
using JalmeDex;
using UnityEngine;

namespace CommonCode
{
    public class CamStateTest : MonoBehaviour
    {
        public string camTag = "s2_high";
        public bool debug = false;
        public bool debugOnce = false;
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            if (debug)
            {
                Game_CamMgr.Inst.changeCamState(Game_CamMgr.Inst.lockedObj, camTag);
            }
            
            if(debugOnce)
            {
                // The flag is cleared before the call so the switch fires only on this frame.
                debugOnce = false;
                Game_CamMgr.Inst.changeCamState(Game_CamMgr.Inst.lockedObj, camTag);
            }
        }

        void DirectMove()
        {
            Game_CamMgr.Inst.DirectMoveToLookTrans();
        }
    }
}
