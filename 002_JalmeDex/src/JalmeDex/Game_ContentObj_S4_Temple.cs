/*
 * Runs the temple's one-shot ghost-clearing pulse. ActiveTemple reads the shared ghost list from
 * Game_RoleSkill_S4_SumEnemy, raises its rwTempleActive flag and starts coRun. coRun plays the
 * sound and trigger clip, invokes _active and spawns the cover effect. It then grows a radius
 * along _radiuEnterCurve, strips ghost buffs, and shrinks the radius back down. In every frame of
 * both phases, checkGhost stops and pushes away each ghost inside the radius. The flag is cleared
 * when the run ends or the object is destroyed, and a pointer press only forwards to onClickEvent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using CommonCode;
using JalmeDex;

namespace JalmeDex{
    public class Game_ContentObj_S4_Temple : MonoBehaviour,IGuiHandler,IPointerDownHandler,IPointerUpHandler,IPointerClickHandler {

        public System.Action onClickEvent;

        [SerializeField]private string _gameName;
        [SerializeField, Multiline]private string _desc;
        [SerializeField]private Animator _ani;
        [SerializeField]private string _triggerClip = "shendian_jihuo";
        [SerializeField]private float _triggerAniTime = 0.8f;
        [SerializeField]private AnimationCurve _radiuEnterCurve;
        [SerializeField]private string _endClip = "shendian_tc";
        [SerializeField]public float _maxRadius;
        [SerializeField]public float _minRadius;
        [SerializeField]public float _zoomSpeed;
        [SerializeField]private RefGameObject _coverFxPfb;
        [SerializeField]private RefGameObject[] _addBuffs;
        [SerializeField]private RefGameObject[] _delGhostBuffs;
        
	    [FMODUnity.EventRef]
        [Header("音效")]
	    public string _sndActive;
	    
        Game_Fx _coverFx;
        public System.Action _active;
        List<Game_Role> _ghostList;
        Vector3 _hitVec;
        void Awake(){
            Glb.gcReg(this.gameObject);
        }
        /// <summary>
        /// Clearing the shared flag here keeps it from staying raised if the temple is destroyed
        /// while coRun is still running.
        /// </summary>
        void OnDestroy(){
            Glb.gcRemove(this.gameObject);
            if(_coverFx){
                _coverFx.selfEnd();
            }
            Game_RoleSkill_S4_SumEnemy.rwTempleActive=false;
        }
        
        IEnumerator coRun(){
            Ex.fmod_play("", _sndActive, Vector3.zero);
            _ani.Play(_triggerClip);
            if(_active!=null)_active();
            if(_coverFxPfb.loaded!=null){
                _coverFx=Game_ExFunc.instFxAOE(_coverFxPfb.loaded
                    ,0
                    ,transform.position, null);
            }
            float timeStamp = 0;
            float curRadius = 0;
            //八边形扩大
            while (timeStamp < _triggerAniTime){
                timeStamp += Glb.rGameDTime;
                // The curve maps the elapsed fraction to a share of _maxRadius; for example, with
                // _maxRadius 10 and a linear curve, 0.4 s into a 0.8 s trigger gives a radius of
                // 5.
                curRadius = _maxRadius * _radiuEnterCurve.Evaluate(timeStamp / _triggerAniTime);
                // _coverFx is only created when _coverFxPfb is loaded, so scaling is skipped
                // without that prefab.
                if(_coverFx)_coverFx.rTrans.localScale = Vector3.one * curRadius;
                checkGhost(curRadius);
                yield return null;
            }
            //移除幽灵BUFF
            foreach(var ghost in _ghostList){
                delBuff(ghost);
            }
            //八边形缩小
            curRadius = _maxRadius;
            while (curRadius > _minRadius){
                // The radius shrinks linearly; for example, from 10 down to 2 at a _zoomSpeed of
                // 16 takes about 0.5 s of game time.
                curRadius -= _zoomSpeed * Glb.rGameDTime;
                if(_coverFx)_coverFx.rTrans.localScale = Vector3.one * curRadius;
                checkGhost(curRadius);
                yield return null;
            }
            // The last shrink step can overshoot below _minRadius, so the scale is snapped to the
            // exact minimum.
            if(_coverFx)_coverFx.rTrans.localScale = Vector3.one * _minRadius;
            //八卦阵结束
            if(_coverFx)_coverFx.selfEnd();
            _ani.Play(_endClip);

            // The flag is cleared one frame after the end clip starts.
            yield return null;

            Game_RoleSkill_S4_SumEnemy.rwTempleActive=false;
        }
        void checkGhost(float curRadius){
            // Destroyed ghosts are pruned from the shared list before the distance test.
            Game_ExFunc.removeNull(_ghostList);
            if(_ghostList==null||_ghostList.Count==0){
                return;
            }
            foreach (var ghost in _ghostList){
                if(ghost==null){
                    continue;
                }
                // The distance is a full 3D distance, and the ghost's collision size is added so
                // that the ghost is caught when its edge enters the radius. A ghost that stays in
                // range is stopped and pushed again on every frame.
                if(Vector3.Distance(ghost.rTrans.position,transform.position)<curRadius+ghost.rMisc._colSize){
                    ghost.actionStop();
                    pushRole(ghost);
                }
            }
        }
        /// <summary>
        /// Applies each loaded buff in _addBuffs, with the target as its own source; entries that
        /// have not loaded are skipped.
        /// </summary>
        void addBuff(Game_Role target){
            if(target==null){
                return;
            }
            foreach(var buff in _addBuffs){
                if(buff.loaded){
                    target.addBuff(buff.loaded,target,null);
                }
            }
        }
        /// <summary>
        /// Removes a listed buff by resource name only if it is loaded and the target currently has
        /// it.
        /// </summary>
        void delBuff(Game_Role target){
            if(target==null){
                return;
            }
            foreach(var buff in _delGhostBuffs){
                if(buff.loaded&&target.hasBuff(buff.rResName)){
                    target.delBuff(buff.rResName);
                }
            }
        }
        /// <summary>
        /// The push direction is the flat, unit-length vector from the temple to the ghost. The
        /// ghost is turned to face the temple and is pushed 30 units' worth of vector over 0.3 s.
        /// </summary>
        void pushRole(Game_Role target){
            _hitVec = target.rTrans.position-transform.position;
            _hitVec.y=0;
            _hitVec.Normalize();
            target.rwDir=-_hitVec.normalized;
            _hitVec*=30;
            StartCoroutine(target.coFreezePush(_hitVec,0.3f));
        }
        public void OnPointerDown(PointerEventData eventData)
        {
            if (onClickEvent != null) onClickEvent();
        }
        /// <summary>
        /// The ghost list must be captured before coRun starts, because both loops and the buff
        /// removal read _ghostList.
        /// </summary>
        public void ActiveTemple(){
            _ghostList=Game_RoleSkill_S4_SumEnemy.rwGhostList;
            Game_RoleSkill_S4_SumEnemy.rwTempleActive=true;
            StartCoroutine(coRun());
        }
        public void OnPointerUp(PointerEventData eventData)
        {
        
        }
        
        public void OnPointerClick(PointerEventData eventData)
        {
        
        }
    }
}
