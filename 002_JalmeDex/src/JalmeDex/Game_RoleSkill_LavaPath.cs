/*
 * Drops damaging lava cast objects along the path a role walks. The skill cannot be used directly;
 * a msg_on_bossEnter message calls use, which starts coLavaPath unless it is already running. Each
 * time the role has moved _lavaInv from the last recorded spot, coLavaPath spawns an object at
 * that spot. It passes the objects' hit and end events to onHit until the role dies or the
 * component is destroyed.
 */
using System;
using System.Collections;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkill_LavaPath : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField] float _lavaInv;
        [SerializeField] RefGameObject _fxPfb;
        /// <summary>
        /// Random spread on X and Z around each drop; a value of 0 turns the spread off on that
        /// axis.
        /// </summary>
        [SerializeField] Vector2 _offset;

        IEnumerator _coLavaPath;

        public override bool canUse()
        {
            // canUse always refuses; the path is started only through use, as onMsg does.
            return false;
        }

        public override bool isActionSkill()
        {
            return false;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            // A second call is ignored while a path is running.
            if (_coLavaPath != null) return false;
            StartCoroutine(_coLavaPath = coLavaPath());
            return true;
        }

        IEnumerator coStartPath()
        {
            while (true)
            {
                // Polls every frame until the role has an enabled AI, then starts the path if it
                // is not already running.
                if (_role.rAi != null && _role.rAi.enabled)
                {
                    if (_coLavaPath == null) StartCoroutine(_coLavaPath = coLavaPath());
                    yield break;
                }

                yield return null;
            }
        }

        IEnumerator coLavaPath()
        {
            Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> hitFunc =
                (fly, hitPos, hitOne, stackPfb, exDamage) =>
                {
                    // Unity's null check skips hits that arrive after this component is destroyed.
                    if (this != null) Game_RoleSkill.onHit(_role, hitOne, this, exDamage, fly.rTrans.right);
                };
            Vector3 lastPosition = _role.transform.position;
            while (_role != null && _role.rIsAlive)
            {
                // The squared comparison avoids a square root. For example, with _lavaInv 2 a drop
                // happens once the role is at least 2 units from the last spot.
                if ((lastPosition - _role.transform.position).sqrMagnitude >= _lavaInv * _lavaInv)
                {
                    RefGameObject repFx = getRepFx(_fxPfb);
                    if (repFx.loaded != null)
                    {
                        // The object is dropped at the previous spot, not at the role's current
                        // position.
                        Vector3 pos = Game_ExFunc.fitOnTerrain(lastPosition);
                        if (_offset.x > 0) pos += new Vector3(UnityEngine.Random.Range(-_offset.x, _offset.x), 0, 0);
                        if (_offset.y > 0) pos += new Vector3(0, 0, UnityEngine.Random.Range(-_offset.y, _offset.y));
                        Game_CastObj obj = Instantiate(repFx.loaded, pos, Quaternion.identity)
                            .GetComponent<Game_CastObj>();
                        obj._evtHit += hitFunc;
                        obj.init(_role, null, this, Vector3.zero);
                        obj._evtEnd += hitFunc;
                        _role.notify("msg_on_castObj", _role, null, this, obj);
                    }

                    // The spot is reset even when no prefab is loaded, so the spacing between
                    // drops stays the same.
                    lastPosition = _role.transform.position;
                }

                yield return null;
            }
        }

        void OnDestroy()
        {
            // Stops the path together with the component.
            if (_coLavaPath != null) StopCoroutine(_coLavaPath);
        }

        public override object onMsg(params object[] rawData)
        {
            string key = Ex.getVal<string>(rawData, 0, "");
            switch (key)
            {
                case "msg_on_bossEnter":
                    use();
                    return null;
            }

            return null;
        }
    }
}
