/*
 * Rebuilds a Spine character's runtime skin from a list of equipment config ids. The skeleton and
 * the skin-change and play components are fetched once and cached; the latter two are added to the
 * GameObject when missing. RefreshRoleSkin registers each equip's parts and animation data, hides
 * two left-hand slots when a one-handed shield is present, destroys disabled BoneFollower
 * children, then applies the skin, sets the shader and loops the "huxi" animation. SetAbsEnabled
 * toggles the play component.
 */
using System.Collections.Generic;
using JalmeDex;
using Spine.Unity;
using UnityEngine;

namespace SeasonActivity
{
    public class SAUiRoleSkinChange : MonoBehaviour
    {
        /// <summary>
        /// Filled on first access through ani; unlike the other components, it is not added when
        /// missing.
        /// </summary>
        SkeletonAnimation _ani = null;
        SkeletonAnimation ani
        {
            get
            {
                if (_ani == null)
                {
                    _ani = this.GetComponent<SkeletonAnimation>();
                }
                return _ani;
            }
        }

        ExSpine_RtSkinChange _rtSkin = null;
        private ExSpine_RtSkinChange rtSkin
        {
            get
            {
                if (_rtSkin == null)
                {
                    _rtSkin = this.GetComponent<ExSpine_RtSkinChange>();
                    if (_rtSkin == null)
                    {
                        _rtSkin = this.gameObject.AddComponent<ExSpine_RtSkinChange>();
                    }
                }

                return _rtSkin;
            }
        }

        /// <summary>
        /// Creating the play component here lets SetAbsEnabled find it without a lazy lookup in the
        /// usual case.
        /// </summary>
        void Awake()
        {
            InitAbs();
        }

        JalmeDex.Ex_SpinePlayAbs _spineAbs;
        void InitAbs()
        {
            if (_spineAbs == null)
            {
                _spineAbs = GetComponent<JalmeDex.Ex_SpinePlayAbs>();
                if (_spineAbs == null)
                {
                    _spineAbs = this.gameObject.AddComponent<JalmeDex.Ex_SpinePlayAbs>();
                }
            }
        }

        public void RefreshRoleSkin(object[] equips)
        {
            // Empty or null input returns before anything is cleared, so the current skin stays as
            // it was.
            if (equips == null || equips.Length == 0) return;

            rtSkin.ClearProxyDatas();

            bool hasShield = false;
            for (int i = 0; i < equips.Length; i++)
            {
                // Entries that are not strings become null through the cast and are skipped like
                // empty ids.
                string configId = equips[i] as string;
                if (CommonCode.Ex.isNull(configId)) continue;

                // Only the first element of the parsed item data is used to look up the prefab;
                // items that are not equips give null and are skipped.
                Game_ItemEquip itemEquip = Game_Item.getPfb(JalmeDex.Ex.toItemData(configId)[0]) as Game_ItemEquip;
                if (itemEquip == null) continue;
                if (itemEquip != null && itemEquip.rAni != null)
                {
                    rtSkin.setAni(itemEquip.rAni);
                }

                if (itemEquip.rEquipType == JalmeDex.eItemEquipType.hand_two)
                {
                    // A two-handed item at index 0 adds no parts and, because of continue, skips
                    // the shield check; at any other index it is added like other equips. The
                    // array index is passed as the part index, so ["a","b"] registers parts 0 and
                    // 1.
                    if (i == 0)
                    {
                        continue;
                    }
                    rtSkin.addEquipParts(i, itemEquip.rSkSlotSpr);
                }
                else
                {
                    rtSkin.addEquipParts(i, itemEquip.rSkSlotSpr);
                }
                if (itemEquip.rEquipType == JalmeDex.eItemEquipType.hand_one && itemEquip.rSubType.Contains("shield"))
                {
                    hasShield = true;
                }
            }

            // A single one-handed item whose subtype contains "shield" is enough to hide both
            // left-hand slots.
            if (hasShield)
            {
                rtSkin.addHideSlot("shou_zuo");
                rtSkin.addHideSlot("shou_zuo2");
            }
            else
            {
                rtSkin.clearHideSlots();
            }

            // Inactive children are searched too, and a disabled BoneFollower has its whole
            // GameObject destroyed.
            List<BoneFollower> scripts = FindScriptInChilds<BoneFollower>(this.gameObject);
            for (int i = 0; i < scripts.Count;i++)
            {
                if (scripts[i].enabled == false)
                {
                    CommonCode.Ex_GameObject.safeDestory(scripts[i].gameObject);
                }
            }

            // Runs after all parts and hide slots are registered.
            rtSkin.apply();
            rtSkin.setShader("Spine/Skeleton", true);
            ani.PlayAnimation("huxi", true);
        }

        /// <summary>
        /// Returns null for a null object; otherwise it returns every matching component, including
        /// those on inactive children.
        /// </summary>
        public static List<T> FindScriptInChilds<T>(GameObject _go) where T : Component
        {
            if (_go == null)
            {
                return null;
            }

            var list = new List<T>();
            var array = _go.GetComponentsInChildren<T>(true);
            foreach (var item in array)
            {
                list.Add(item);
            }

            return list;
        }

        public void SetAbsEnabled(bool enabled)
        {
            // Covers calls made before Awake has run.
            if (_spineAbs == null)
            {
               InitAbs();
            }
            _spineAbs.enabled = enabled;
        }
    }

}
