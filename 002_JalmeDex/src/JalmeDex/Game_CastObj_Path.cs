/*
 * Leaves a trail of cast objects behind a moving object, dropping one each time it has moved
 * _pathInv since the last drop. The coroutine runs every frame for as long as this component runs
 * it. Each newly instantiated segment shares this object's caster, target, skill, and hit and end
 * handlers.
 */
using System.Collections;
using CommonCode;
using UnityEngine;
namespace JalmeDex
{
    /// <summary>
    /// 路径技能
    /// </summary>
    public class Game_CastObj_Path : Game_CastObj
    {

        [SerializeField] private RefGameObject _pathPfb = null;
        [SerializeField] private float _pathInv;

        public override void onInit()
        {
            StartCoroutine(coMakePath());
        }

        IEnumerator coMakePath()
        {
            Vector3 lastPosition = transform.position;
            while (true)
            {
                // Comparing squared distances avoids a square root; a _pathInv of 0 drops a
                // segment every frame.
                if ((lastPosition - transform.position).sqrMagnitude
                    >= _pathInv * _pathInv
                )
                {
                    // The segment is placed at the previous drop point, behind the object, and
                    // only if that spot is a valid standing position.
                    var tarPos = lastPosition.fitOnTerrain();

                    if (tarPos.checkStandPosValid())
                    {
                        var currPath = SingletonUnity<fx_tool_pool>.Instance.getFx(_pathPfb, tarPos);

                        if (currPath == null)
                        {
                            // A pooled segment is used as returned. Only an instantiated one gets
                            // the handlers, init and the lifetime from _exData index 1, which is
                            // applied when positive and the object is a Game_CastObj_CheckArea.
                            var go = Instantiate(_pathPfb.loaded, tarPos, Quaternion.identity);
                            Game_CastObj newCastObj = go.GetComponent<Game_CastObj>();
                            newCastObj._evtHit += getEvtHit();
                            newCastObj.init(_caster, _target, _skill);
                            newCastObj._evtEnd += getEvtEnd();
                            float lifeTime = _exData.getVal(1, 0f);

                            if (lifeTime > 0)
                            {
                                Game_CastObj_CheckArea area = newCastObj as Game_CastObj_CheckArea;
                                if (area != null)
                                {
                                    area.setRealTime(lifeTime);
                                }
                            }
                        }
                    }

                    // The drop point resets even when the spot was invalid, so no segment is
                    // retried there.
                    lastPosition = transform.position;
                }

                yield return null;
            }
        }
    }
}
