/*
 * A world-space label for a map node. Show fills the name and the optional type text in the given
 * colour, and can also set an affix icon and a buff icon. A nearFound point gets the generic
 * unknown-point name key, and other points get a configured name key; both keys are localized.
 * Every optional field is null-checked, so label prefabs can leave it unassigned.
 */
using CommonCode;
using UnityEngine;
using UnityEngine.UI;

namespace Season4
{
    /// <summary>
    /// 节点名字的样式
    /// </summary>
    public enum PointNameShowType
    {
        NameAndType,
        OnlyName,
        NameGround
    }
    public class PointNameShow : MonoBehaviour
    {
        /// <summary>
        /// PointWorldNameManager compares this with the style it wants, to decide whether an
        /// existing label can be reused.
        /// </summary>
        public PointNameShowType type;
        public Text nameTxt;
        public Text typeTxt;
        public SelfProxyFlag selfProxFlag;
        public GameObject buff;
        public GameObject mulTip;
        public Image affixIcon;
        public Image buffIcon;
        /// <summary>
        /// The node from the last Show call, available to subclasses.
        /// </summary>
        protected AMapNode _node;

        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="node"></param>
        /// <param name="color"></param>
        public virtual void Show(AMapNode node, Color color)
        {
            _node = node;
            int gpIndex = node.gpIndex;
            // The label is activated before it is filled, so it is visible even when a later step
            // returns early.
            gameObject.SetActive(true);
            nameTxt.color = color;
            MapPointData posData = Season4Data.Data.global.mapData.GetPos(gpIndex);
            string nameKey;
            if (posData.nearFound)
            {
                nameKey = "s4_notFoundPoint_name";
            }
            else
            {
                nameKey = SingletonConfig<Season4Config>.instance.nodeNames.GetName(gpIndex, posData.type);
            }
            nameTxt.text = Ex.local(nameKey);
            if(typeTxt != null)
            {
                typeTxt.color = color;
                // Event points (eventIndex 0 or above) show the event type label in parentheses
                // instead of their map point type.
                if (posData.eventIndex >= 0)
                {
                    typeTxt.text = "(" + S4LanguageUtil.GetEventPointTypeLocal() + ")";
                }
                else
                {
                    typeTxt.text = "(" + S4LanguageUtil.GetPointTypeLocal(posData.type) + ")";
                }
            }
            if(selfProxFlag != null)
            {
                selfProxFlag.gameObject.SetActive(true);
            }
            if(mulTip != null)
            {
                mulTip.SetActive(false);
            }

            //影响图标
            if(affixIcon != null)
            {
                // Hidden by default and shown only on the area's zuzhouP point. The sprite comes
                // from the area's affix when the config has one, and the image is resized to fit.
                affixIcon.gameObject.SetActive(false);
                MapAreaData areaData = node.areaRender.areaData;
                if(areaData.zuzhouP == node.posIndex)
                {
                    affixIcon.gameObject.SetActive(true);
                    AS4NodeAffix affix = SingletonConfig<Season4Config>.instance.affixes.GetAffix(areaData.affix);
                    if(affix != null)
                    {
                        affixIcon.sprite = affix.icon;
                        affixIcon.SetNativeSize();
                    }
                }
            }

            if (buff != null)
            {
                // The buff or debuff reference is chosen by towerType. For a buff tower, mulTip is
                // also shown when the area's affix is an S4MolizyAffix.
                if (node.HasBuffTip())
                {
                    buff.SetActive(true);
                    CommonCode.RefGameObject refObj = null;
                    if (posData.towerType == TowerType.Buff)
                    {
                        refObj = SingletonConfig<Season4Config>.instance.GetTowerBuffRef(gpIndex);
                        if(mulTip != null)
                        {
                            MapAreaData areaData = node.areaRender.areaData;
                            AS4NodeAffix affix = SingletonConfig<Season4Config>.instance.affixes.GetAffix(areaData.affix);
                            if(affix != null && affix is S4MolizyAffix)
                            {
                                mulTip.SetActive(true);
                            }
                        }
                    }
                    else
                    {
                        refObj = SingletonConfig<Season4Config>.instance.GetTowerDeBuffRef(gpIndex);
                    }
                    if (refObj != null)
                    {
                        buff.SetActive(true);
                        // The icon comes from the first component found on the loaded object, in
                        // this order: AS4SpecialBuff, Game_RoleBuff, then Game_RoleSkill. Each
                        // earlier match returns early.
                        GameObject loaded = refObj.loaded;
                        AS4SpecialBuff s4Buff = loaded.GetComponent<AS4SpecialBuff>();
                        if (s4Buff != null)
                        {
                            buffIcon.sprite = s4Buff.icon;
                            buffIcon.SetNativeSize();
                            return;
                        }
                        JalmeDex.Game_RoleBuff buffPack = loaded.GetComponent<JalmeDex.Game_RoleBuff>();
                        if (buffPack != null)
                        {
                            buffIcon.sprite = buffPack.uiIcon;
                            buffIcon.SetNativeSize();
                            return;
                        }
                        JalmeDex.Game_RoleSkill skillPack = loaded.GetComponent<JalmeDex.Game_RoleSkill>();
                        // Reached only when the loaded object has neither of the first two
                        // components.
                        buffIcon.sprite = skillPack.rtIcon;
                        buffIcon.SetNativeSize();
                    }
                    else
                    {
                        buff.SetActive(false);
                    }
                }
                else
                {
                    buff.SetActive(false);
                }
            }
        }
        public void ShowBuff(bool value)
        {
            // Toggles only the buff marker, and does nothing if the prefab has none.
            if(buff != null)
                buff.SetActive(value);
        }
    }
}
