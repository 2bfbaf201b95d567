/*
 * Shows the player's own build panel. If the shared store has no build for the current user, it
 * asks the server to save one with the Attack AI type and reloads it on success. Meanwhile it
 * inserts a local placeholder made from the current arena role info, so the info panel has data
 * straight away.
 */
using UnityEngine;
using Season2;
using JalmeDex;
using DataNet;

namespace Season7
{
    [Path("Canvas_S7/S7BDSetCanvas", true, true)]
    public class S7BDSetCanvas : AS7ComCanvas<S7BDSetCanvas>
    {
        public S7AITypeGuide guide;
        public S7MemberInfoPanel infoPanel;
        public override void Show()
        {
            base.Show();
            string myGId = S7Dao.myUserGID;
            GangFightBDEntity data = S7Data.Data.GetUserBD(myGId);
            // The local entry is added before the save call answers, so it is already in S7Data
            // when the panel is shown below.
            if (data == null)
            {
                S7Dao.SaveNowBD(JalmeDex.SimulateAIType.Attack,(code =>
                {
                    if (code == 0)
                    {
                        S7Dao.LoadUserBD(myGId, null);
                    }
                }));
                 string bdstr = CommonCode.JsonRW.saveStr(Game_GlbFunc.CreateArenaRoleInfo(),false,-1);
                data = new GangFightBDEntity();
                data.globlId= myGId;
                data.type = 0;
                data.data = bdstr;
                S7Data.Data.AddUserBD(data);
            }
            infoPanel.Show(myGId ,true,false);
            guide.GuidEnter(null);
        }
        public override void Hide()
        {
            base.Hide();
            if (infoPanel.gameObject.activeInHierarchy)
            {
                infoPanel.Hide();
            }
        }
    }
}
