/*
 * Renders one chat message as a slightly tilted note. It chooses the self or other layout by
 * comparing the message's member id with the local player's. The chosen layout fills in name,
 * content and formatted time, and its measured height is kept so the chat panel can stack notes.
 */
using Season2;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    public class ClubChatItem : MonoBehaviour
    {
        private const string dateFormate = "yyyy/MM/dd HH:mm:ss";

        public RectTransform root;
        public ClubChatItemShow selfShow;
        public ClubChatItemShow otherShow;

        /// <summary>
        /// Minimum and maximum tilt in degrees around Z; a random value between them is applied on
        /// each Show.
        /// </summary>
        public Vector2 angleRange = new Vector2(-3, 3);

        private float _height;
        public float height { get
            {
                return _height;
            }
        }

        public void Show(DataNet.S4ChatUserDomain chatDomain)
        {
            this.gameObject.SetActive(true);
            root.transform.localEulerAngles = new Vector3(0, 0,Random.Range(angleRange.x, angleRange.y));
            var time = DateUtil.ParseDateTimeOrNow(chatDomain.createTime);
            var timeStr = time.ToString(dateFormate);
            if (chatDomain.memberId == Season4Data.Data.memberId)
            {
                otherShow.gameObject.SetActive(false);
                selfShow.gameObject.SetActive(true);
                selfShow.Show(chatDomain.userName, chatDomain.content, timeStr);
                // Height must be read after Show, because the layout computes it there.
                this._height = selfShow.height;
            }
            else
            {
                otherShow.gameObject.SetActive(true);
                selfShow.gameObject.SetActive(false);
                otherShow.Show(chatDomain.userName, chatDomain.content, timeStr);
                this._height = otherShow.height;
            }
        }
    }
}
