/*
 * Fills one member view with the name, the score, a localized online status and a title looked up
 * from totalScore.
 */
using DataNet;
using UnityEngine;
using Text = UnityEngine.UI.Text;

namespace Season4
{
    public class ClubMemberInfoShow : MonoBehaviour
    {

        public Text nameTxt;
        public Text titleTxt;
        public Text scoreTxt;
        public Text statusTxt;



        private DataNet.S4ClubUserEntity _user;
        public DataNet.S4ClubUserEntity user { get { return _user; } }

        public void Show(DataNet.S4ClubUserEntity user)
        {
            this._user = user;
            // For the player's own entry the name comes from Season4Data, and it is also written
            // into the user entity that was passed in.
            if (Season4Data.Data.HasClub() && Season4Data.Data.userGId == user.userGId)
            {
                // 显示图可能没及时读取
                user.userName = Season4Data.Data.userName;
            }

            nameTxt.text = user.userName;
            scoreTxt.text = user.score.ToString();
            if (user.onLine)
            {
                statusTxt.text = CommonCode.Ex.local("s4_onLine");
            }
            else
            {
                statusTxt.text = CommonCode.Ex.local("s4_offLine");
            }

            titleTxt.text = SingletonConfig<Season4Config>.instance.data.GetTile(user.totalScore);
        }


    }
}
