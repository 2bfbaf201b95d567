/*
 * One monster row. Init writes the localized name followed by the rich-text description, grows the
 * row to fit the text, and wires press and release on the info button to show and hide the
 * property popup on SALvInfoCanvas.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;
using JalmeDex;
using UnityEngine.EventSystems;
using Ex = CommonCode.Ex;

namespace SeasonActivity
{
    public class SALvInfoMonItem : MonoBehaviour
    {
        public Text _textMsg;
        public Button _btnInfo;

        private SALvInfoMonData _data;

        public void Init(SALvInfoMonData data)
        {
            this._data = data;
            var name = data.name;
            var desc = data.desc;
            
            var text = Ex.local(name) + Ex.rich(Ex.local(desc),"524646");
            Ex.textSet(_textMsg,text,LangPack.rFontS);
            var rect = transform as RectTransform;
            // The row height is the text's preferred height plus 20, so 100 becomes 120.
            // SALvInfoMonRoot adds these heights up to size its content.
            rect.sizeDelta = new Vector2(rect.sizeDelta.x,_textMsg.preferredHeight + 20);
            gameObject.SetActive(true);
            
            Ex_GameObject.AddListener(_btnInfo,EventTriggerType.PointerDown,() =>
            {
                BtnShowMonInfo(true);
            });
            Ex_GameObject.AddListener(_btnInfo,EventTriggerType.PointerUp,() =>
            {
                BtnShowMonInfo(false);
            });
        }

        public void BtnShowMonInfo(bool isShow)
        {
            if (isShow)
            {
                // The popup is placed at the button's world position with orientation id 1.
                SALvInfoCanvas.instance.ShowMonType(_data.roleData,_data.name,_btnInfo.transform.position,1);
            }
            else
            {
                SALvInfoCanvas.instance.HideMonType();
            }
        }
    }
}
