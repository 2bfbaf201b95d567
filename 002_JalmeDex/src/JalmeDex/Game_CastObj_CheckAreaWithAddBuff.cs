/*
 * Runs a timed buff zone on top of Game_CastObj_CheckArea. onInit places the zone, reads radius,
 * power and buff time from the skill, and picks _player, the role the checks act on behalf of.
 * Update then runs buffCheck once per interval until the lifetime ends. Each check can buff roles
 * the skill's area query finds, either inside the radius or, with _onlyCheckOut, outside it. It
 * can also buff _player when _player stands on the matching side of the radius. At the end the
 * zone either calls selfEnd under _forceEnd, or fires onEnd and destroys itself.
 */
using CommonCode;
using Sirenix.OdinInspector;
using UnityEngine;

namespace JalmeDex
{
    public class Game_CastObj_CheckAreaWithAddBuff : Game_CastObj_CheckArea
    {
        /// <summary>
        /// When false, buffs are added with power 0.
        /// </summary>
        [SerializeField] bool _usePower = true;
        /// <summary>
        /// Switches every check from the inside of the radius to the area beyond it.
        /// </summary>
        [SerializeField] bool _onlyCheckOut;
        [SerializeField] RefGameObject _buffOnTarget;
        [SerializeField, Tooltip("施法者")] RefGameObject _buffOnPlayer;
        [SerializeField] bool _forceEnd;

        float _radius;
        int _exPower;
        float _exTime;
        Game_Role _player;

        public override void onInit()
        {
            if (_caster == null) { return; }

            // Warping only happens when a target is set; otherwise the zone stays where it is.
            if (_warpToTarget && _target != null) 
            { 
                _trans.position = _target.rTrans.position; 
            }
            // Terrain fitting here flattens y to 0 instead of sampling the terrain.
            if (_fitTerrain) 
            {
				var newPos= _trans.position ;
                newPos.y= 0f;
				_trans.position = newPos;
			}

            _radius = Ex.getProp(_skill.rRunData, eRoleSkillPropType.radius);

            _exPower = 0;
            if (_usePower) {
                _exPower = Ex.getPropInt(_skill.rRunData, eRoleSkillPropType.power);
			}
            _exTime = Ex.getProp(_skill.rRunData, eRoleSkillPropType.buff_time);

            if(_isAOEFx) 
            { 
                _trans.localScale = Vector3.one *_radius; 
            }

            // A non-player caster that has a summoner hands the role over to that summoner, so
            // buffs and area checks are attributed to it. Otherwise _player stays the caster.
            _player = _caster;
            if ((_caster != null) && (_caster.rMisc._roleType != eRoleType.player) && (_caster.rwSummoner != null))
            { 
                _player = _caster.rwSummoner; 
            }
        }

        public void Start()
        {            
            if (_time > 0.001f)
            { 
                _realTime = _time; 
            }
            else if (_time < 0f)
            { 
                _eternity = true; 
            }
            else
            { 
                _realTime = _randomTime.RandVal; 
            }
        }

        /// <summary>
        /// Zeroing both timers restarts the lifetime and makes the next Update run a check
        /// immediately.
        /// </summary>
        public override void ResetCast()
        {
            base.ResetCast();
            _timeStamp = 0f;
            _checkTimeStamp = 0f;
        }

        void Update()
        {
            if (isEnd) { return; }

            if ((_bindCaster && (_caster == null || !_caster.rIsAlive)) || (_bindSkill && _skill == null))
            {
                var fx = gameObject.GetComponent<Game_Fx>();
                if (fx != null) { fx.end(); }
                else { gameObject.safeDestory(); }
                isEnd = true;
                return;
            }

            if ((_timeStamp < _realTime) || _eternity)
            {
                _timeStamp += Glb.rGameDTime;
                // The countdown holds buffCheck to about once per interval while _timeStamp keeps
                // advancing every frame.
                if (_checkTimeStamp > 0f) 
                { 
                    _checkTimeStamp -= Glb.rGameDTime; 
                    return; 
                }
                _checkTimeStamp = Ex.max(_checkInv, 0.1f);
                buffCheck();
            }
            else
            {
				if (_trans != null)
				{
                    // With _forceEnd, teardown is left to selfEnd and onEnd is not fired here.
                    if (_forceEnd)
                    {
                        selfEnd();
					    return;
				    }
					//onhit包含播放fx  在move前先播放fx | 没有命中  也播放 结束fx
					onEnd(this, _trans.position);
                    gameObject.safeDestory();
				}
			}
		}

        void buffCheck()
        {
            // Without a _player there is nothing to attribute buffs to, so both kinds of buff are
            // skipped.
            if(_player == null) { return; }

            if (_buffOnTarget.loaded)
            {
                addBuffOnTaget();
            }

            if (_buffOnPlayer.loaded)
            {
                addBuffOnPlayer();
            }
        }

        

        /// <summary>
        /// Inside mode buffs every role that checkArea returns for _player within _radius of the
        /// zone.
        /// </summary>
        void addBuffOnTaget()
        {
            if (!_onlyCheckOut)
            {
                //判定圆内
                _skill.checkArea(_player, _radius, rTrans.position, null, (hitOne, hitList) =>
                {
                    hitOne.addBuff(_buffOnTarget.loaded, _player, _skill, _exPower, _exTime);
                });
            }
            else
            {
                //因为排除掉了圆内  所以需要指定一个相对较大的缩放不做处理
                //判定圆外
                _skill.checkArea(_player, 1000, rTrans.position, (hitOne) =>
                {
                    var checkDir = hitOne.rTrans.position - _trans.position;
                    checkDir.y = 0f;
                    if (checkDir.sqrMagnitude < _radius * _radius)
                    { return false; }
                    return true;

                }, (hitOne, hitList) =>
                {
                    hitOne.addBuff(_buffOnTarget.loaded, _player, _skill, _exPower, _exTime);
                }
                );
            }

		}

        /// <summary>
        /// Uses the same horizontal test as the targets. Inside mode requires a distance of at most
        /// the radius, and outside mode requires at least the radius. For example, with radius 3 a
        /// player exactly 3 away (squared 9) passes in both modes.
        /// </summary>
        void addBuffOnPlayer()
        {
            if (_player == null || !_player.rIsAlive) { return; }
            var checkDir = _player.rTrans.position - _trans.position;
            checkDir.y = 0f;
            if (!_onlyCheckOut)
            {
                //判定圆内                
                if (checkDir.sqrMagnitude > _radius * _radius)
                { return; }
            }
            else
            {
                //判定圆外
                if (checkDir.sqrMagnitude < _radius * _radius)
                { return; }
            }

            // _player is both the receiver and the source of this buff.
            _player.addBuff(_buffOnPlayer.loaded, _player, _skill, _exPower, _exTime);
        }

	}
}
