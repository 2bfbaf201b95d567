/*
 * Steers the map camera by moving a control point transform. Dragging pans that point inside the
 * map's view rectangle, and the area the camera looks at decides which fog, light, canvas
 * environment and affix display apply. ApplyNowAreaEvn picks the starting area from battle
 * history, and CheckEvnChange keeps it current while dragging. EnterBattle runs a coroutine that
 * animates the field of view, pushes the control point forward along a path, hides the UI and,
 * after a delay, hands off to S4BattleManager. The ban flag blocks drag input during that
 * sequence, and enteringBattle is true while it runs.
 */
using CommonCode;
using DG.Tweening;
using Season2;
using JalmeDex;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Season4
{
    /// <summary>
    /// 地图的滚动控制
    /// </summary>
    public class MapScrollController: MonoBehaviour,IDragHandler, IEndDragHandler, IBeginDragHandler
    {
        /// <summary>
        /// When true, begin-drag and drag return at once; DoEnterBattleCam sets it so the camera
        /// cannot be panned during the battle transition.
        /// </summary>
        public bool ban;
        public S4UIEventsPass eventPass;
        /// <summary>
        /// Drags, MoveToPos, ApplyNowAreaEvn and the battle path all move this transform to steer
        /// the view.
        /// </summary>
        public Transform controlPoint;
        /// <summary>
        /// Added before clamping and removed afterwards, so the view-rect clamp applies to the
        /// control point plus this offset rather than to the control point itself.
        /// </summary>
        public Vector3 pointOff;
        public float camChangeTime = 2;
        public Vector3 lightOffSet = new Vector3(0,1,0);
        /// <summary>
        /// Multiplied with the pointer delta in pixels and the unscaled frame time to give world
        /// units per drag event.
        /// </summary>
        public float speed = 10;
        /// <summary>
        /// Added to the control point's position to give the end of the forward camera path when
        /// entering battle.
        /// </summary>
        public Vector3 forwardDis = new Vector3(0, 10, 0);
        public float forwardTime = 1;
        /// <summary>
        /// 进入战斗时,切换相机
        /// </summary>
        public float switchTime = 1;
        /// <summary>
        /// Target field of view that DoFadeCamField blends toward.
        /// </summary>
        public float camFieldView = 84.3f;
        public float fieldTime = 2;
        public float effectDelayHide = 0.2f;
        public float battleDelay = 1;
        /// <summary>
        /// 过场
        /// </summary>
        public GameObject flashObj;
        //顶部菜单栏
        public RectTransform topRt;
        /// <summary>
        /// 上面显示标记的菜单
        /// </summary>
        public GameObject markBar;
        /// <summary>
        /// 普通的顶部菜单
        /// </summary>
        public GameObject normalBar;

        [Header("战斗相机控制")]
        public GameObject screenEffect;
        public AnimationCurve camFCure;
        public AnimationCurve camFieldCure;
        public bool debugLightOffSet;
        /// <summary>
        /// Index of the area whose environment is applied; ApplyNowAreaEvn and CheckEvnChange write
        /// it, and nowAreaIndex exposes it read-only.
        /// </summary>
        private int _nowAreaIndex;
        public int nowAreaIndex {
            get
            {
                return _nowAreaIndex;
            }
        }
        /// <summary>
        /// True while DoEnterBattleCam runs; OnEnable resets it because a coroutine stopped by
        /// disabling the object never reaches its final line.
        /// </summary>
        public  bool enteringBattle = false; 
        private void Start()
        {
            // Needs a Canvas on the same GameObject; the game starts with the normal top bar
            // showing and the screen effect hidden.
            GetComponent<Canvas>().worldCamera = Camera.main;
            ShowAsMarkTopBar(false);
            screenEffect.SetActive(false);
        }

        /// <summary>
        /// 是否显示标记时顶部菜单条
        /// </summary>
        /// <param name="value"></param>
        private void ShowAsMarkTopBar(bool value)
        {
            // Exactly one of the two bars is active after each call.
            if (value)
            {
                markBar.SetActive(true);
                normalBar.SetActive(false);
            }
            else
            {
                markBar.SetActive(false);
                normalBar.SetActive(true);
            }
        }
        /// <summary>
        /// 应用当前区域的环境
        /// </summary>
        public void ApplyNowAreaEvn()
        {
            // The starting area is the area of the fought point with the largest map y among all
            // points that have a posBattleData entry. Because the comparison is strict, a tie
            // keeps the earlier point.
            MapData mapData = Season4Data.Data.global.mapData;
            var firstArea = mapData.areas[0];
            // The search is seeded with area 0's start point, so if no point has been fought, area
            // 0 and its start position are used.
            var maxVec = firstArea.points[firstArea.startP].pos;
            int maxYAreaIndex = 0;
            for(int i = 0; i < mapData.areas.Count; i++)
            {
                var area = mapData.areas[i];
                foreach(var pos in area.points)
                {
                    // Battle records are keyed by the global position index, built from point
                    // index and area index and turned into a string.
                    int gpIndex = MapData.GetGlobalPosIndex(pos.index, i);
                    if (Season4Data.Data.global.posBattleData.ContainsKey(gpIndex.ToString()))//打过的
                    {
                        if (pos.pos.y > maxVec.y)
                        {
                            maxVec = pos.pos;
                            maxYAreaIndex = i;
                        }
                    }
                }
            }
            _nowAreaIndex = maxYAreaIndex;
            // Map point positions are 2D, so their y becomes the control point's local z, and
            // height is set to 0.
            controlPoint.localPosition = new Vector3(maxVec.x, 0, maxVec.y);
            //应用区域环境
            MapAreaRenderer renderer =  MapRenderer.instance.renders[_nowAreaIndex];
            var lightMgr = JalmeDex.Game_LightMgr.Inst;
            Season3.EnvironmentSetting env = renderer.evSet;
            lightMgr.AddFogState(env.fog);
            lightMgr.AddLightState(env.light);
            MapCanvas.SwitchEnvironment(env, 0);
            //相机
            Game_CamMgr.Inst.DirectMoveToLookTrans();

            S4AreaAffixBtt.instance.ShowAffix(_nowAreaIndex);
        }

        /// <summary>
        /// 显示过场
        /// </summary>
        /// <param name="value"></param>
        public void ShowFlash(bool value)
        {
            // The transition overlay and the marker top bar appear together, and the canvas close
            // button is hidden while they are shown.
            flashObj.SetActive(value);
            MapCanvas.instance.ShowCloseBtt(!value);
            ShowAsMarkTopBar(value);
        }

        /// <summary>
        /// 移动到位置
        /// </summary>
        public void MoveToPos(Vector3 pos)
        {
            // Flattens the target to world y 0; unlike a drag, no view-rect clamp is applied here.
            pos.y = 0;
            controlPoint.position = pos;
        }

        private void OnEnable()
        {
            // Every enable clears enteringBattle and hides the transition overlay, since a
            // sequence interrupted by disabling leaves both as they were.
            enteringBattle = false;
            flashObj.SetActive(false);
        }

        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            if (ban)
            {
                return;
            }
            // Event passing is off and the camera switches to the drag state over camChangeTime;
            // OnEndDrag restores both.
            eventPass.enabled = false;
            Game_CamMgr.Inst.changeCamState(MapCanvas.instance.transform, MapCanvas.instance.dragCamTag, camChangeTime);
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            if (ban)
            {
                return;
            }
            // The main camera's field of view is forced to the canvas value on every drag event,
            // overriding any field change in progress.
            Camera.main.fieldOfView = MapCanvas.instance.camFieldView;
            // Example: a 20-pixel horizontal delta with speed 10 at 0.016 s per frame gives 3.2
            // units. The delta is subtracted, so dragging right moves the control point toward −x.
            Vector2 delta = eventData.delta * speed * Time.unscaledDeltaTime;
            Vector3 controlPos = controlPoint.position;
            controlPos.x -= delta.x;
            // Screen y of the pointer maps to world z.
            controlPos.z -= delta.y;
            
            // The offset point is clamped into the view rectangle and the offset is then removed
            // again.
            controlPos = ClamPosInViewRect(controlPos + pointOff);
            controlPoint.position = controlPos - pointOff;
            // The area is checked after every drag step so the environment follows the camera.
            CheckEvnChange();
        }

        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            // Event passing is re-enabled and the camera returns to its normal state over
            // camChangeTime.
            eventPass.enabled = true;
            Game_CamMgr.Inst.changeCamState(MapCanvas.instance.transform, MapCanvas.instance.normalCamTag, camChangeTime);
        }

        /// <summary>
        /// 把坐标干在幅度范围内
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        private Vector3 ClamPosInViewRect(Vector3 pos)
        {
            // Converts to map-local x/z by subtracting the map root position with y ignored,
            // clamps x to the rect's x range and z to its y range, then converts back. Example:
            // with the map at x 100 and xMin −50, x 20 becomes local −80, is clamped to −50 and
            // returns as 50.
            Vector3 mapPosOff = MapRenderer.instance.transform.position;
            mapPosOff.y = 0;
            pos -= mapPosOff;
            Rect inSet = MapRenderer.instance.viewRect;
            pos.x = Mathf.Max(pos.x, inSet.xMin);
            pos.x = Mathf.Min(pos.x, inSet.xMax);
            pos.z = Mathf.Max(pos.z, inSet.yMin);
            pos.z = Mathf.Min(pos.z, inSet.yMax);
            return pos + mapPosOff;
        }

        /// <summary>
        /// 判断移动到的区域
        /// </summary>
        public void CheckEvnChange()
        {
            // Works from the camera manager's look position relative to the map root, so the area
            // follows where the camera looks rather than the control point.
            Vector3 posOff = Game_CamMgr.Inst.rLookPos - MapRenderer.instance.transform.position;
            int toEnvIndex = 0;
            // Areas are treated in list order as bands along z, using their rect y ranges. The
            // first area whose yMax is above the look z wins; if no area qualifies, the last area
            // is kept.
            for(int i = 0; i < MapRenderer.instance.mapData.areas.Count; i++)
            {
                MapAreaData area = MapRenderer.instance.mapData.areas[i];
                // The first branch fires only when the look z lies in the gap above area i−1 and
                // below area i while area i−1 is current, so the area you came from is kept.
                // Example: area 0 spans 0–10 and area 1 spans 12–20; at z 11, area 0 stays if it
                // was current, while area 1 stays if it was current.
                if(posOff.z < area.rect.yMin && _nowAreaIndex == i - 1)//还在原来的位置
                {
                    toEnvIndex = _nowAreaIndex;
                    break;
                }
                else if(posOff.z < area.rect.yMax)
                { 
                    toEnvIndex = i;
                    break;
                }
                else//最后一个
                {
                    toEnvIndex = i;
                }
            }
            // Fog, light and canvas environment are reapplied only when the area changes; the
            // affix display below is refreshed on every call.
            if(toEnvIndex != _nowAreaIndex)//切换环境
            {
                _nowAreaIndex = toEnvIndex;
                MapAreaRenderer renderer = MapRenderer.instance.renders[_nowAreaIndex];
                Game_LightMgr lightMgr = JalmeDex.Game_LightMgr.Inst;
                Season3.EnvironmentSetting env = renderer.evSet;
                lightMgr.AddFogState(env.fog);
                lightMgr.AddLightState(env.light);
                MapCanvas.SwitchEnvironment(env, -1);
            }
            S4AreaAffixBtt.instance.ShowAffix(_nowAreaIndex);
        }

        /// <summary>
        /// 将坐标钳制
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        private Vector3 ClamPos(Vector3 pos)
        {
            Vector3 mapPos = MapRenderer.instance.transform.position;
            Vector3 offPos = GetOffPos();
            offPos = Vector3.zero;
            Vector3 clamPosInMap = pos + offPos - mapPos;//目标位置相对于map的坐标
            Vector2 clamPosInMap2 = new Vector2(clamPosInMap.x, clamPosInMap.z);
            //找离该点最近的图纸点
            float minDis = float.MaxValue;
            MapPointData nearPos = null;
            var cellSize = MapRenderer.instance.cellSize;
            float maxDis = cellSize.y * cellSize.y * 4;;//最远2格

            foreach (var area in MapRenderer.instance.mapData.areas)
            {
                foreach(var point in area.points)
                {
                    float distance = Vector2.SqrMagnitude(point.pos - clamPosInMap2);
                    if(distance < minDis)
                    {
                        minDis = distance;
                        nearPos = point;
                        if (minDis < maxDis)
                        {
                            break;
                        }
                    }
                }
            }
            //没有找到合适的
            if(minDis >= maxDis)//没找到
            {
                float dis = Mathf.Sqrt(minDis);
                Vector2 off;
                //每次最多修正3格
                if (dis > cellSize.y * 3)
                {
                    off = (clamPosInMap2 - nearPos.pos).normalized * cellSize.y * 3;
                }
                else
                {
                    //修正80%
                    off = (clamPosInMap2 - nearPos.pos).normalized * dis * 0.8f;
                }
                Vector2 toPos2 = nearPos.pos + off;
                Vector3 toPos = new Vector3(mapPos.x + toPos2.x - offPos.x, pos.y, mapPos.z + toPos2.y - offPos.z);
                return toPos;
            }
            return pos;
        }

        /// <summary>
        /// 获得偏移量
        /// </summary>
        /// <returns></returns>
        private Vector3 GetOffPos()
        {
            JalmeDex.Game_CamMgr camMgr = CommonCode.Glb<JalmeDex.Game_CamMgr>.Inst;
            return camMgr.rLookPos - camMgr.rwLookTrans.position;
        }

        private void Update()
        {
            // While debugLightOffSet is on, lightOffSet is written to the light manager every
            // frame, so changes to the field take effect while running.
            if (debugLightOffSet)
            {
                CommonCode.Glb<JalmeDex.Game_LightMgr>.Inst.rwOffset = lightOffSet;
            }
        }


        private void EnterBattleCam()//简单控制
        {
            StopAllCoroutines();
            StartCoroutine(DoEnterBattleCam(0, true, 1));
        }
        /// <summary>
        /// 进入战斗镜头,切换战斗地图,这里延时操作,写大一点的脚本
        /// </summary>
        public void EnterBattle(int gpIndex, int count = 1)
        {
            // StopAllCoroutines also stops a DoFadeCamField left over from an earlier sequence
            // before the new non-test sequence starts.
            StopAllCoroutines();
            StartCoroutine(DoEnterBattleCam(gpIndex, false, count));
        }

        /// <summary>
        /// 真实测试相机和切换战斗场景
        /// </summary>
        /// <param name="gpIndex"></param>
        /// <param name="test"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        private IEnumerator DoEnterBattleCam(int gpIndex,bool test,int count)
        {
            // Set before any other step and cleared at the end on both paths.
            enteringBattle = true;
            //屏幕特效
            try
            {
                // The setup sits in a try because C# does not allow yield return inside a try
                // block that has a catch clause. An exception there is swallowed, and the waits
                // and battle entry below still run. Deactivating and then activating restarts the
                // screen effect even if it was already active.
                screenEffect.SetActive(false);
                screenEffect.SetActive(true);
                // The field of view first jumps to the canvas value, then DoFadeCamField blends
                // from there to camFieldView over fieldTime as a separate coroutine.
                Camera.main.fieldOfView = MapCanvas.instance.camFieldView;
                StartCoroutine(DoFadeCamField());
                Game_CamMgr.Inst.changeCamState(MapCanvas.instance.transform, MapCanvas.instance.enterBattleCamTag, switchTime);
                // Blocks drags for the rest of the sequence; only the test path sets it back to
                // false in this method.
                ban = true;
                //移动相机0,看向战斗区域
                Vector3 startPos = controlPoint.position;//0点
                // Three-point straight path: start, midpoint and start plus forwardDis, tweened
                // over forwardTime with camFCure as the easing curve.
                Vector3 endPos = startPos + forwardDis;//2点
                Vector3 centerPos = (startPos + endPos) * 0.5f;
                Vector3[] path = {startPos, centerPos, endPos };
                HideUI();
                controlPoint.DOPath(path, forwardTime).SetEase(camFCure);
            }
            catch
            {
                //切换失败以后也进入战斗
            }


            //移动相机结束后,显示战斗界面
            if (test)
            {
                // Test path: waits out the forward move, restores dragging and the UI, then hides
                // the screen effect after effectDelayHide.
                yield return new WaitForSeconds(forwardTime);
                ban = false;
                ShowUI();
                yield return new WaitForSeconds(effectDelayHide);
                screenEffect.SetActive(false);
            }
            else
            {
                // Battle path: after battleDelay, the screen effect is handed to S4BattleManager
                // with the position index and count, and ban and the hidden UI are left as they
                // are.
                yield return new WaitForSeconds(battleDelay);
                S4BattleManager.instance.EnterBattle(gpIndex, screenEffect, count);
            }
            // Only reached if the coroutine was not stopped during the waits.
            enteringBattle = false;
        }


        private IEnumerator DoFadeCamField()
        {
            //淡出镜头
            Camera camM = Camera.main;
            // Blends from the starting field of view to camFieldView, with camFieldCure mapping
            // the elapsed fraction to a blend weight. Example: with fieldTime 2, t 0.5 gives
            // fraction 0.25 before the curve. Mathf.Lerp clamps the weight to 0–1.
            float fromF = camM.fieldOfView;
            float t = 0;
            while (true)
            {
                // Uses scaled Time.deltaTime, unlike dragging, so timeScale affects how long this
                // fade takes.
                t += Time.deltaTime;
                if (t > fieldTime)
                {
                    break;
                }
                float pecent = t / fieldTime;
                float percentField = camFieldCure.Evaluate(pecent);
                float field = Mathf.Lerp(fromF, camFieldView, percentField);
                camM.fieldOfView = field;
                yield return null;
            }
            // After the loop, the curve's value at 1 is applied once, so the field of view ends on
            // the curve's final value even though the last frame overshot fieldTime.
            float endPercent = camFieldCure.Evaluate(1);//大于1,使用上一渐变值
            camM.fieldOfView = Mathf.Lerp(fromF, camFieldView, endPercent);
        }

        /// <summary>
        /// 隐藏界面
        /// </summary>
        public void HideUI()
        {
            // Hides the markers, world name, top bar, point info and selection tip, and disables
            // event passing; ShowUI restores everything except the point info and tip.
            MapCanvas.instance.markBtts.gameObject.SetActive(false);
            MapCanvas.instance.worldName.gameObject.SetActive(false);
            eventPass.enabled = false;
            topRt.gameObject.SetActive(false);
            PointInfoCanvasUtil.Hide();
            SelectNodeTip.HideTip();
        }

        /// <summary>
        /// 显示界面
        /// </summary>
        public void ShowUI()
        {
            MapCanvas.instance.markBtts.gameObject.SetActive(true);
            MapCanvas.instance.worldName.gameObject.SetActive(true);
            eventPass.enabled = true;
            topRt.gameObject.SetActive(true);
        }

        private void OnDestroy()
        {
            // Kills tweens targeting the control point, such as the battle path, so none keep
            // running after this controller is destroyed.
            controlPoint.DOKill();
        }
    }
}
