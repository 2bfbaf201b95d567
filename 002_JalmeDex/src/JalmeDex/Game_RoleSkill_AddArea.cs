/*
 * Spawns _areaNum cast-object areas around the role, or at the boss grid centre, when the role
 * receives "msg_on_bossEnter". If _randomMoveInv is positive, it keeps tweening the same areas to
 * new random spots at that interval. canUse is always false, so the skill runs through onMsg or a
 * direct use() call. The areas live in _areaList, which rAreaList exposes; OnDestroy kills their
 * tweens and destroys them.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_AddArea : Game_RoleSkill
    {
        public override bool canUse()
        {
            return false;
        }

        public override bool isActionSkill()
        {
            return false;
        }

        [UnityEngine.HeaderAttribute("------")]
        [UnityEngine.SerializeField]
        CommonCode.RefGameObject _areaPfb;
        [UnityEngine.SerializeField]
        int _areaNum = 3;
        [UnityEngine.SerializeField]
        float _moveTime;
        [UnityEngine.SerializeField]
        float _randomMoveInv;
        [UnityEngine.SerializeField]
        DG.Tweening.Ease _moveEase= DG.Tweening.Ease.InSine;
        [UnityEngine.SerializeField]
        bool _useMapCenter;

        /// <summary>
        /// Filled in spawn order on the first pass. Later passes move entry i by index, so the list
        /// order must match the loop.
        /// </summary>
        List<Game_CastObj> _areaList = new List<Game_CastObj>();

        public List<Game_CastObj> rAreaList
        {
            get { return _areaList; }
        }


        /// <summary>
        /// Tweens are killed before the objects are destroyed; null entries are skipped.
        /// </summary>
        void OnDestroy()
        {
            foreach (var area in _areaList)
            {
                if (area != null)
                {
                    area.rTrans.DOKill();
                    area.gameObject.safeDestory();
                }
            }
            _areaList.Clear();
        }

        public override bool use(bool isKeyDown = true,params object[] msgData)
        {
            StartCoroutine(coAddArea());
            return true;
        }

        bool _isInit;
        IEnumerator coAddArea()
        {
            // Each area lands at a random angle and a random distance from 0 to twice this radius;
            // with radius 2, that is up to 4 units from initPos.
            float radius = Ex.getProp(rRunData, eRoleSkillPropType.radius);
            //初始化位置
            Game_TileMap map = Game_Level.rwInst.rEndMap;
            Vector3 initPos = _useMapCenter ? map.getGrid(map.rData._bossGridPos.x, map.rData._bossGridPos.y).rCenterPos :
                _role.rTrans.position;
            // The first pass instantiates the areas; every later pass reuses them and only tweens
            // them to new positions.
            _isInit = true;
            while (true)
            {
                for (int i = 0; i < _areaNum; ++i)
                {
                    Vector3 dir = Ex.rotateY(Vector3.forward, Ex.rand(-180f, 180f));
                    Vector3 centerPos = initPos + dir * Ex.rand(0f, radius * 2);
                    //只有一个boss 直接中心点
                    if (_useMapCenter) centerPos = initPos;
                    centerPos = Game_ExFunc.fitOnTerrain(centerPos);
                    
                    Game_CastObj area = null;
                    if (_isInit)
                    {
                        area = Instantiate(_areaPfb.loaded, centerPos,Quaternion.identity).GetComponent<Game_CastObj>();
                        area.init(_role,_role,this,_role.rwDir);
                        _areaList.Add(area);
                    }
                    else
                    {
                        area = _areaList[i];
                        area.rTrans.DOMove(centerPos, _moveTime).SetEase(_moveEase);
                    }

                    // Areas appear 0.1 s apart, so a pass over 3 areas takes 0.3 s before the
                    // _randomMoveInv wait.
                    yield return new WaitForSeconds(0.1f);
                }
                // An interval of zero or less makes placement one-shot; otherwise the loop runs
                // until the object goes away.
                if (_randomMoveInv <= 0)
                {
                    break;
                }
                else
                { 
                    yield return new WaitForSeconds(_randomMoveInv);
                    _isInit = false;
                    continue;
                }
            }
        }

        public override object onMsg(params object[] rawData)
        {
            string msg = Ex.getVal<string>(rawData, 0, "");
            // Any other message is ignored and returns null.
            if (!msg.Equals("msg_on_bossEnter")) return null;


            use();
            return null;
        }
    }
}
