/*
 * Runs a boss quiz skill. It shows a question picture, scatters correct and wrong item sprites
 * around the player, waits for the number of picks the question needs, then checks whether every
 * pick was a correct item. coAction goes through _testList round by round. Each round,
 * generateQuestion builds the picture and target slots, generateChoice spawns and places the
 * items, openChoice starts them, and each picked item reports back through moveMaterial, which
 * counts it and flies it to a slot. Passing every round runs coPlayerHitBoss, which ends once
 * _isHitBoss is set; failing any round runs coBossHitPlayer, which kills the player and ends the
 * skill.
 */
using CommonCode;
using DG.Tweening;
using DG.Tweening.Core;
using FMODUnity;
using Rewired;
using Spine;
using JalmeDex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Event = Spine.Event;
using Random = UnityEngine.Random;

namespace JalmeDex
{
    /// <summary>
    /// Action skill of the boss role. Per-round counters and object lists live in fields shared by
    /// the coroutine, the pick callback and the cleanup helpers.
    /// </summary>
    public class Game_RoleSkill_MaterialOrder : Game_RoleSkill
    {
        [Header("------")]
        [SerializeField] string _clipAngry;
        [SerializeField] string _clipAngryLoop;
        [SerializeField] string _clipSummon;
        [SerializeField] string _clipReady;
        [SerializeField] string _clipReady2;
        [SerializeField] string _clipLoop;
        [SerializeField] string _clipEnd;
        [SerializeField] string _clipCorrect;
        [SerializeField] string _clipWrong;
        [SerializeField] string _clipFinal;
        [SerializeField] string _clipPlayerReady;
        [SerializeField] string _clipPlayerWait;
        [SerializeField] string _clipPlayerShoot;
        [SerializeField] RefGameObject _appearFx;
        [SerializeField] RefGameObject _disappearFx;
        [SerializeField] RefGameObject _materialStayFx;
        [SerializeField] RefGameObject _materialCheckFx;
        [SerializeField] RefGameObject _materialChooseFx;
        [SerializeField] RefGameObject _materialRotationFx;
        [SerializeField] RefGameObject _playerHitFx;
        [SerializeField] RefGameObject _bossHitFx;
        [SerializeField] RefGameObject _angryFx;
        [SerializeField] RefGameObject _drugBreakFx;
        [SerializeField] RefGameObject _bossBeamReadyFx;
        [SerializeField] RefGameObject _bossBeamFlyFx;
        [SerializeField] RefGameObject _bossBeamFx;
        [SerializeField] RefGameObject _bossBeamHitFx;
        [SerializeField] RefGameObject _lightBallGoFx;
        [SerializeField] RefGameObject _lightBallReadyFx;
        [SerializeField] RefGameObject _lightBallBackFx;
        [SerializeField] RefGameObject _text3DUiPfb;
        [SerializeField] RefGameObject _pfbQuestion;
        [SerializeField] RefGameObject _pfbChoice;
        /// <summary>
        /// Quiz rounds, run in array order; the length of each round's correctMaterialList sets how
        /// many picks that round needs.
        /// </summary>
        [SerializeField] stTest[] _testList;
        [SerializeField] string _questionPosBoneName;
        /// <summary>
        /// Passed to every spawned item's init.
        /// </summary>
        [SerializeField] float _touchTime;
        [SerializeField] float _hpRate;
        [SerializeField] RefGameObject _uiPfb;
        [SerializeField] AnimationCurve _appearAniCurve;
        [SerializeField] AnimationCurve _lightBallWaitCurve;
        [SerializeField] AnimationCurve _flyToBossAniCurve;
        [SerializeField] AnimationCurve _flyToPlayerAniCurve;
        [SerializeField] AnimationCurve _hitSelfShakeCurve;
        [SerializeField] AnimationCurve _hitPlayerShakeCurve;
        [SerializeField] Game_RoleSkillEvt_CamShakeCfg _rotationShake;
        [SerializeField] Game_RoleSkillEvt_CamShakeCfg _lightBallWaitShake;
        [SerializeField] Game_RoleSkillEvt_CamShakeCfg _lightBallWaitShake2;
        [SerializeField] Game_RoleSkillEvt_CamShakeCfg _hitSelfShake;
        [SerializeField] Game_RoleSkillEvt_CamShakeCfg _hitPlayerShake;

		[Header("-audio-")]
		[SerializeField] Game_RoleAudio _sndMaterialFly;	
		[SerializeField] Game_RoleAudio _sndCorrect;		
		[SerializeField] Game_RoleAudio _sndIncorrect;		
		[SerializeField] Game_RoleAudio _sndShowQuestion;
		[SerializeField] Game_RoleAudio _sndGetPowerPlayer;
		[SerializeField] Game_RoleAudio _sndGetPowerBoss;


		/// <summary>
		/// Items whose flight to a slot has finished, in arrival order; checkAnswer reads only this
		/// list.
		/// </summary>
		private List<GameObject> _chooseObjList = new List<GameObject>(5);
        /// <summary>
        /// Correct item instances of the current round, matched by object rather than sprite, so
        /// two items sharing a sprite stay distinct.
        /// </summary>
        private HashSet<GameObject> _answerObjSet = new HashSet<GameObject>();
        /// <summary>
        /// Every item spawned this round, correct and wrong, in shuffled order; positions are
        /// handed out by this order.
        /// </summary>
        private List<GameObject> _materialList = new List<GameObject>(8);
        /// <summary>
        /// Slot positions beside the question picture, one per needed pick, filled by setChoicePos.
        /// </summary>
        private List<Vector3> _choosePosList = new List<Vector3>(5);
        /// <summary>
        /// Picks counted at the moment an item reports; it picks the target slot and triggers the
        /// stop when it reaches _answerNum.
        /// </summary>
        private int _chooseNum;
        /// <summary>
        /// Picks whose fly-to-slot tween has completed; coAction polls this, not _chooseNum, so the
        /// answer is checked only after every item has landed.
        /// </summary>
        private int _finalChooseNum;
        /// <summary>
        /// Number of correct items in the current round, which is also the number of picks allowed.
        /// </summary>
        private int _answerNum;
        private GameObject _question;
        private Ui_Skill_FinalTest _ui;
        private GameObject _text;
        private Game_Fx _questionStayFx;
        private Game_Role _player;
        /// <summary>
        /// Set only by the shot's arrival callback in coPlayerHitBoss; coAction waits on it before
        /// ending the skill.
        /// </summary>
        private bool _isHitBoss;
        /// <summary>
        /// Tile map under the player, used by getPos when no spot near the boss is accepted.
        /// </summary>
        private Game_TileMap _map;

		/// <summary>
		/// Cooldown advances every frame, whether or not the skill is running.
		/// </summary>
		protected void Update()
		{
            updateCd();
		}

		public override bool isActionSkill()
		{
			return true;
		}

        /// <summary>
        /// A form type other than none allows use with no further check. Otherwise the
        /// disableActionSkill property blocks every skill but the role's base skill, with values
        /// above 0.5 counted as set, and then cooldown and mana must both be ready.
        /// </summary>
        public override bool canUse()
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                return true;
			}
            if (_role.rBaseSkill != this && Ex.getProp(_role.getFData(false),eRolePropType.disableActionSkill, _role) > 0.5f)
            {
                return false;
            }
            if (!isCdOK())
            {
                return false;
            }

            if (!isManaOk())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The form path hands the role the skill with no target. The normal path reacts only to
        /// key down, needs the level's player, and passes that player as the target.
        /// </summary>
        public override bool use(bool isKeyDown = true, params object[] msgData)
        {
            if (getFormType() != eRoleSkill_FormType.none)
            {
                if (!_role.action(this))
                {
                    return false;
                }
                return true;
            }

            if (!isKeyDown)
            {
                return false;
            }

            Game_Role player = Game_Level.rwInst.rPlayer;
            if (player == null)
            {
                return false;
            }

            if (!checkUseCondition(player))
            {
                return false;
            }

            if (!_role.action(this, player))
            {
                return false;
            }
			return true;
		}

		/// <summary>
		/// Entry coroutine of the quiz. It records the target as _player, resolves the map from the
		/// grid under it, and clears _isHitBoss.
		/// </summary>
		public override IEnumerator coAction(Game_Role target)
		{
            _isHitBoss = false;
            _map = Game_TileMap.getStandGrid(target.rTrans.position).rMap;
            _player = target;

            // The result UI is created once and reused on later casts; it stays hidden until
            // coShow displays the verdict.
            if (_ui == null)
            {
                _ui = UnityEngine.Object.Instantiate(_uiPfb.loaded).GetComponent<Ui_Skill_FinalTest>();
            }
            _ui.gameObject.SetActive(false);

            // Rounds are copied into a list and walked in their configured order.
            List<stTest> testTempList = new List<stTest>(_testList.Length);
            foreach (var test in _testList)
            {
                testTempList.Add(test);
            }

            fireEvts("ready", _role, target, this);
            _role.notify("msg_on_skillEvt", _role, target, this, "ready");

            for (int i = 0; i < testTempList.Count; i++)
            {
                // An AI-driven player is sent back to the level start position at the start of
                // every round.
                if(_player.rAi != null)
                {
                    _player.rAi.move(Game_Level.rwInst.getPlayerStartPos());
                }
                // Only the first round plays the intro cinematic. After it, touch input is enabled
                // and the AI of the player and of its living summons is switched on again.
                if (i == 0)
                {
                    yield return coCG();
                    yield return new WaitForSeconds(1);
                    Glb<Ui_Battle>.Inst.wCanTouch = true;
                    if(_player.rAi != null)
                    {
                        _player.rAi.to(true);
                    }
                    foreach (var member in GameRolesManager.rTeam_0)
                    {
                        if (member != null && member.rIsAlive && _player.mySummon(member))
                        {
                            if(member.rAi != null)
                            {
                                member.rAi.to(true);
                            }
                        }
                    }
                }
                else
                {
                    // Later rounds first clear the previous round's items, picture and caption.
                    delAllMaterials();
                    delQuestion();
                    delText();
                }
                stTest test = testTempList[i];
                // _answerNum is set before anything spawns, because the question slots and the
                // pick callback both depend on it.
                _answerNum = test.correctMaterialList.Length;
                // The picture appears 1 s into the ready clip. Picks open only after the clip's
                // duration plus 3 s of waits, so the slots are always built at least 2 s before
                // the first pick can arrive.
                this.delayCall(1f, () =>
                {
                    generateQuestion(test);
                });

                // The first round uses _clipReady and later rounds use _clipReady2. The wait lasts
                // the clip's duration, which playAnimation returns.
                yield return new WaitForSeconds(playAnimation(i == 0 ? _clipReady : _clipReady2));
                _role.changeAni(_clipLoop, true,true);
                yield return new WaitForSeconds(2);

                Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
                Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
                Glb<Game_CamMgr>.Inst.changeCamState("season", 1f);
                Ui_CgMode.showCgMask(false);

                yield return new WaitForSeconds(1);
                generateChoice(test);

                openChoice();
                if(_player.rAi != null)
                {
                    _player.rAi.to(true);
                }
                // The loop leaves once every allowed pick has landed in its slot. If a round has
                // no correct items, _answerNum is 0 and the loop exits at once, and checkAnswer on
                // the empty list returns true.
                while (_finalChooseNum != _answerNum)
                {
                    yield return null;
                }

                yield return new WaitForSeconds(1);
                bool result = checkAnswer();

                if(result)
                {
                    Ex.fmod_play(_sndCorrect, _role);
                }
                else
                {
                    Ex.fmod_play(_sndIncorrect, _role);
                }

                // The UI shows the verdict and the coroutine waits until it has finished.
                yield return _ui.coShow(result);
                // A single wrong round ends the whole skill, and the remaining rounds are skipped.
                if (!result)
                {
                    yield return coBossHitPlayer();

                    stopAction(false);
                    yield break;
                }
            }

            // Reached only when every round passed.
            yield return coPlayerHitBoss();

            // The shot lands inside a tween callback, so the skill ends only after that flag is
            // raised.
            while (!_isHitBoss)
            {
                yield return null;
            }

            stopAction(false);

        }

        /// <summary>
        /// Removes anything still spawned if the skill object goes away in the middle of a round,
        /// including the reused result UI.
        /// </summary>
        private void OnDestroy()
        {
            delAllMaterials();
            delQuestion();
            delText();
            if(_ui != null)
            {
                Ex_GameObject.safeDestory(_ui.gameObject);
            }
            _ui = null;
        }


        private void roleStateTo(bool open)
        {
            _role.rwIgnoreDamage = !open;
            _role.rwStealth = !open;
        }

        /// <summary>
        /// Intro cinematic: it hides the battle UI, turns the camera on the boss behind the CG
        /// mask, waits 2 s, then plays the angry effects. The angry clips are skipped when their
        /// names are empty, and the coroutine ends on the second camera state.
        /// </summary>
        private IEnumerator coCG()
        { 
            Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, false);
            Glb<Game_CamMgr>.Inst.rwLookTrans = _role.rTrans;
            Glb<Game_CamMgr>.Inst.changeCamState("season_test1", 2);
            Ui_CgMode.showCgMask(true);
            yield return new WaitForSeconds(2);
            angryFx();
            if(CommonCode.Ex.isNotNull(_clipAngry))
            {
                yield return new WaitForSeconds(playAnimation(_clipAngry));
            }
            if (CommonCode.Ex.isNotNull(_clipAngryLoop))
            {
                _role.changeAni(_clipAngryLoop, true, true);
            }
            Glb<Game_CamMgr>.Inst.changeCamState("season_test2", 2);
        }

        /// <summary>
        /// Returns num item positions in front of the boss, each at least 3 units from the player.
        /// It tries up to 7 columns 9 units ahead of the boss, each holding 1 or 2 disks of radius
        /// 3 along the facing direction, and takes the first accepted random point per disk. Any
        /// shortfall is filled from random ground grids of _map.
        /// </summary>
        private Vector3[] getPos(int num)
        {
            Vector3[] posArr = new Vector3[num];
            int curNumOnTrans = 0;

            int maxNumOnTrans = 3;
            int minNumOnTrans = 1;
            float dis2NextAxis = 7.5f;
            float disBetweenMaterial = 2f;
            float disBetweenRadius = 3;


            Vector3 axisNorthPos = _role.rTrans.position + 9 * _role.rwDir;
            Vector3 dirNorth = _role.rwDir;
            dirNorth.y = 0;
            Vector3 dirEast = Quaternion.Euler(new Vector3(0, 90, 0)) * _role.rwDir;

            Vector3 axisPos = axisNorthPos;
            for (int i = 0; i < 7; i++)
            {
                if (i != 0)
                {
                    // Column i sits at offset (i / 2 + 1) * 7.5 along the right axis, with odd i
                    // to the right and even i to the left. For i = 1 to 6 this gives +7.5, -15,
                    // +15, -22.5, +22.5 and -30.
                    Vector3 disDir = (i % 2 == 0 ? -1 : 1) * dirEast;
                    axisPos = axisNorthPos + disDir * (i / 2 + 1) * dis2NextAxis;
                }

                // The integer overload excludes the maximum, so each column holds 1 or 2 disks and
                // the loop yields at most 14 positions.
                int numOnTrans = Random.Range(minNumOnTrans, maxNumOnTrans);
                for (int j = 0; j < numOnTrans; j++)
                {
                    // Disk centres lie along the facing direction. For j = 0 the centre is 3 units
                    // ahead, and for j = 1 it is 2 + 3 * 3 = 11 units ahead, which leaves a 2-unit
                    // gap between disks of radius 3.
                    Vector3 centerPosOfRoundDisk = axisPos + dirNorth * (j * disBetweenMaterial + (1 + 2 * j) * disBetweenRadius);
                    // A disk gets up to 10 random tries, and it is left empty if none is accepted.
                    for (int k = 0; k < 10; k++)
                    {
                        Vector3 dir = Quaternion.Euler(new Vector3(0, Random.Range(0f, 360), 0)) * dirNorth;
                        Vector3 materialPos = Game_ExFunc.fitOnTerrain(centerPosOfRoundDisk + dir * Random.Range(0f, disBetweenRadius));

                        if (checkPos(materialPos, _player.rTrans.position))
                        {
                            // The accepted ground point is lifted by _yOffset before it is stored.
                            posArr[curNumOnTrans] = materialPos + _yOffset;
                            curNumOnTrans++;

                            if (curNumOnTrans == num)
                            {
                                return posArr;
                            }
                            break;
                        }
                    }
                }
            }

            if(curNumOnTrans != num)
            {
                for(; curNumOnTrans < num; curNumOnTrans++)
                {
                    // Fallback: a random ground grid of the map. If that point is not standable,
                    // it is replaced by the blocking point on the line from the player toward it.
                    Vector3 materialPos = _map.randGetGroundGrid().rCenterPos;
                    if(!Game_ExFunc.checkStandPosValid(materialPos))
                    {
                        materialPos = Game_ExFunc.findLineBlockedPos(_player.rTrans.position, materialPos);
                    }
                    posArr[curNumOnTrans] = materialPos + _yOffset;
                }
            }

            return posArr;
        }

        /// <summary>
        /// A position is accepted only if it is standable and more than 3 units from the player; 9
        /// is 3 squared.
        /// </summary>
        private bool checkPos(Vector3 pos, Vector3 playerPos)
        {
            if(!Game_ExFunc.checkStandPosValid(pos))
            {
                return false;
            }
            return (playerPos - pos).sqrMagnitude > 9;
        }

        /// <summary>
        /// Plays the question sound and places the picture 5 units ahead of the configured bone.
        /// The picture grows from zero scale with an elastic ease over 1.3 s, and its caption
        /// appears once that finishes. It also builds one slot for each correct item.
        /// </summary>
        private void generateQuestion(stTest test)
        {
            Ex.fmod_play(_sndShowQuestion, _role);

            Vector3 midPos = _role.getBonePos(_questionPosBoneName);
            midPos += _role.rwDir * 5;
            _question = UnityEngine.Object.Instantiate(_pfbQuestion.loaded, midPos, Quaternion.identity);
            _question.GetComponent<SpriteRenderer>().sprite = test.question;

            Vector3 scale = _question.transform.localScale;
            _question.transform.localScale = Vector3.zero;
            _question.transform.DOScale(scale, 1.3f).SetEase(Ease.OutElastic).OnComplete(() =>
            {
                showText(test.text, midPos);
            });
            setChoicePos(midPos, test.correctMaterialList.Length);
        }

        /// <summary>
        /// Fills the slots that picked items fly to, beside the question picture. Even picks go
        /// right and odd picks go left, and each new pair is one row 4 units higher. The first row
        /// sits 4 units below midPos. For example, with count = 3 the slots are right and left at
        /// -4, then right at 0.
        /// </summary>
        private void setChoicePos(Vector3 midPos, int count)
        {
            _choosePosList.Clear();
            Vector3 startPos = midPos + new Vector3(0, -4, 0);
            Vector3 nextLineOffset = new Vector3(0, 4, 0);
            float disHalfWidth = 5f;

            Vector3 roleAngle30Dir = Quaternion.Euler(0, 90, 0) * _role.rwDir;
            roleAngle30Dir.y = 0;


            // Starting at -1 means the first even index raises the row to 0, so each right-hand
            // slot opens a new row and the following left-hand slot shares it.
            float row = -1;
            for (int i = 0; i < count; i++)
            {
                if(i % 2 == 0)
                {
                    row++;
                    _choosePosList.Add(startPos + roleAngle30Dir * disHalfWidth + row * nextLineOffset);
                    continue;
                }
                _choosePosList.Add(startPos + -roleAngle30Dir * disHalfWidth + row * nextLineOffset);
            }
        }

        /// <summary>
        /// Starts each spawned item so it can be picked; before this the items are only displayed.
        /// </summary>
        private void openChoice()
        {
            foreach (var material in _materialList)
            {
                material.GetComponent<Game_ContentObj_Material>().run();
            }
        }

        /// <summary>
        /// Resets the round's pick state, spawns the correct and then the wrong items, shuffles
        /// them and moves each to a position from getPos. Each item grows from zero scale using
        /// _appearAniCurve over 0.8 s.
        /// </summary>
        private void generateChoice(stTest test)
        {
            _materialList.Clear();
            _chooseObjList.Clear();
            _chooseNum = 0;
            _finalChooseNum = 0;
            _answerObjSet.Clear();
            // One shared callback for every item; whichever item is picked reports itself to
            // moveMaterial.
            Action<Game_ContentObj_Material> subscriber = (Game_ContentObj_Material obj) =>
            {
                moveMaterial(obj);
            };

            foreach (var correctMaterial in test.correctMaterialList)
            {
                // Items spawn at _outScreenPos, far above the scene, and are moved into place only
                // after all positions are computed.
                GameObject correctMat = UnityEngine.Object.Instantiate(_pfbChoice.loaded, _outScreenPos, Quaternion.identity);
                correctMat.GetComponent<SpriteRenderer>().sprite = correctMaterial;
                correctMat.GetComponent<Game_ContentObj_Material>().init(_touchTime, _materialCheckFx, _materialChooseFx, _materialStayFx, subscriber);
                _materialList.Add(correctMat);
                _answerObjSet.Add(correctMat);
            }

            foreach (var wrongMaterial in test.incorrectMaterialList)
            {
                GameObject wrongMat = UnityEngine.Object.Instantiate(_pfbChoice.loaded, _outScreenPos, Quaternion.identity);
                wrongMat.GetComponent<SpriteRenderer>().sprite = wrongMaterial;
                wrongMat.GetComponent<Game_ContentObj_Material>().init(_touchTime, _materialCheckFx, _materialChooseFx, _materialStayFx, subscriber);
                _materialList.Add(wrongMat);
            }
            Game_ExFunc.fitOnTerrain(_role.transform.position + _role.rwDir * 16);
            // Shuffling before positions are assigned keeps correct items from always taking the
            // first columns.
            randMaterial();
            Vector3[] posArr = getPos(_materialList.Count);
            for (int i = 0; i < _materialList.Count; i++)
            {
                Vector3 materialPos = posArr[i];
                if (_appearFx.loaded != null)
                {
                    GameObject.Instantiate(_appearFx.loaded, materialPos, Quaternion.identity);
                }
                GameObject materialObj = _materialList[i];
                materialObj.transform.position = materialPos;
                Vector3 scale = materialObj.transform.localScale;
                materialObj.transform.localScale = Vector3.zero;
                materialObj.transform.DOScale(scale, 0.8f).SetEase(_appearAniCurve);
            }
        }

        /// <summary>
        /// Swaps each index with a random index drawn from the whole list.
        /// </summary>
        private void randMaterial()
        {
            for(int i = 0; i < _materialList.Count; i++)
            {
                var index = Random.Range(0, _materialList.Count);
                var current = _materialList[index];
                _materialList[index] = _materialList[i];
                _materialList[i] = current;
            }
        }

        /// <summary>
        /// Runs once the last allowed pick is made: it stops the player and its AI, clears its
        /// animation, hides the battle UI and turns the camera back to the boss behind the CG mask.
        /// </summary>
        private void moveCamBackBoss()
        {
            if (_player != null)
            {
                _player.actionStop();
                if (_player.rAi != null)
                {
                    _player.rAi.to(false);
                }
                _player.changeAni("", true, true);
            }
            Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, false);
            Glb<Game_CamMgr>.Inst.rwLookTrans = _role.rTrans;
            Glb<Game_CamMgr>.Inst.changeCamState("season_test2", 2f);
            Ui_CgMode.showCgMask(true);
        }

        /// <summary>
        /// Clears _isHitBoss so a later cast starts waiting afresh, then fires the end event,
        /// passing whether the action was cancelled.
        /// </summary>
        public override void stopAction(bool isCancel)
        {
            _isHitBoss = false;
            fireEvts("end", _role, null, this, isCancel);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
		}

		/// <summary>
		/// Win sequence. The question breaks into an effect and a light ball flies 1 s to 3 units
		/// above the player's "tou" bone. The player plays a ready clip and then holds the ball for
		/// 3 s, then fires it back at the boss. startPos is taken from the picture before it is
		/// destroyed, so the ball returns to where the question was.
		/// </summary>
		private IEnumerator coPlayerHitBoss()
        {
            _player.actionStop();
            if (_player.rAi != null)
            {
                _player.rAi.to(false);
            }
            _player.changeAni("", true, true);
            _role.changeAni(_clipEnd);

            Vector3 startPos = _question.transform.position;
            UnityEngine.Object.Instantiate(_drugBreakFx.loaded, startPos, Quaternion.identity);
            Ex_GameObject.safeDestory(_question);

            delAllMaterials();
            delText();

            GameObject ball = UnityEngine.Object.Instantiate(_lightBallGoFx.loaded, startPos, Quaternion.identity);
            Vector3 endPos = _player.getBonePos("tou") + new Vector3(0, 3, 0);

            ball.transform.DOMove(endPos, 1);

            Glb<Game_CamMgr>.Inst.rwLookTrans = _player.transform;
            Glb<Game_CamMgr>.Inst.changeCamState("season");
			yield return new WaitForSeconds(1);
			Ex.fmod_play(_sndGetPowerPlayer, _player);
			TrackEntry track = _player.changeAni(_clipPlayerReady, false, false);

            // The wait lasts the player's ready clip; then the travelling ball is swapped for a
            // ready effect and a held ball at the same point.
            yield return new WaitForSeconds(track.Animation.Duration);
            Glb<Game_CamMgr>.Inst.hitShake(_lightBallWaitShake._time, _lightBallWaitShake._power, _lightBallWaitShake._shakeRate, _lightBallWaitCurve, false);
            Ex_GameObject.safeDestory(ball);
            UnityEngine.Object.Instantiate(_lightBallReadyFx.loaded, endPos, Quaternion.identity);
            GameObject lightBall = UnityEngine.Object.Instantiate(_lightBallBackFx.loaded, endPos, Quaternion.identity);
            track = _player.changeAni(_clipPlayerWait, true);

            yield return new WaitForSeconds(3);

            Action shootBoss = () =>
            {
                Glb<Game_CamMgr>.Inst.rwLookTrans = _role.transform;
                Glb<Game_CamMgr>.Inst.changeCamState("season_angry2", 0.5f);

                // Two-point Catmull-Rom path. It passes through a point halfway from boss to
                // player, raised 1 unit above the question height, and ends at the question's
                // former position, over 0.7 s with an OutCirc ease.
                Vector3[] wayPoints = new Vector3[2];
                wayPoints[1] = startPos;

                Vector3 centerOfPlayerAndBoss = _player.rTrans.position - _role.rTrans.position;
                float length = centerOfPlayerAndBoss.magnitude;

                Vector3 controlPoint = _role.rTrans.position + centerOfPlayerAndBoss.normalized * (length / 2);
                controlPoint.y = startPos.y + 1;

                wayPoints[0] = controlPoint; 
                lightBall.transform.DOPath(wayPoints, 0.7f, PathType.CatmullRom, PathMode.Full3D, 10).SetEase(Ease.OutCirc).OnComplete(() =>
                {
                    Ex_GameObject.safeDestory(lightBall);
                    // On arrival the boss plays its hit clip and loops _clipFinal once that clip
                    // completes. The camera, battle UI and player AI are then restored before
                    // _isHitBoss is set.
                    track = _role.changeAni(_clipCorrect);
                    track.Complete += (TrackEntry e) =>
                    {
                        _role.changeAni(_clipFinal, true);
                    };
                    Glb<Game_CamMgr>.Inst.hitShake(_hitSelfShake._time, _hitSelfShake._power, _hitSelfShake._shakeRate, _hitSelfShakeCurve, true);
                    UnityEngine.Object.Instantiate(_bossHitFx.loaded, startPos, Quaternion.identity);
                    Ex_GameObject.to(Glb<Ui_Battle>.Inst.gameObject, true);
                    Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
                    Glb<Game_CamMgr>.Inst.changeCamState("season");
                    Ui_CgMode.showCgMask(false);

                    if(_player.rAi != null)
                    {
                        _player.rAi.to(true);
                    }
                    _isHitBoss = true;
                });
            };

            track = _player.changeAni(_clipPlayerShoot, false, true);
            // The shot fires on the first clip event whose name before '#' is "da". The clip must
            // carry such an event, or _isHitBoss is never set and coAction keeps waiting.
            track.Event += (TrackEntry trackEntry, Event e) =>
            {
                if(e.Data.Name.Split('#')[0] == "da")
                {
                    shootBoss();
                }
            };

            // The boss's action is stopped after the full shoot clip, independently of the ball's
            // flight.
            yield return new WaitForSeconds(track.Animation.Duration);
            _role.actionStop();
        }

        /// <summary>
        /// Loss sequence. It clears the round objects, charges at the "finaltest" bone while
        /// streaks fly in, and plays _clipWrong. On that clip's "jineng" event it fires a beam at
        /// the player's hit position.
        /// </summary>
        private IEnumerator coBossHitPlayer()
        {
            delAllMaterials();
            delQuestion();
            delText();

            Vector3 startPos = _role.getBonePos("finaltest");
            GameObject readyFx = UnityEngine.Object.Instantiate(_bossBeamReadyFx.loaded, startPos, Quaternion.identity);

            // Streaks run as a separate coroutine alongside the wrong clip and are not awaited.
            StartCoroutine(coFlyBeam());

            Action startBeam = () =>
            {
                Ex_GameObject.safeDestory(readyFx);
                Glb<Game_CamMgr>.Inst.rwLookTrans = _player.rTrans;
                Glb<Game_CamMgr>.Inst.changeCamState("season", 0.5f);
                Game_Fx beamFx = UnityEngine.Object.Instantiate(_bossBeamFx.loaded, startPos, Quaternion.identity).GetComponent<Game_Fx>();
                Vector3 dir = _player.rHitPos - startPos;
                beamFx.setDir(dir.normalized);
                // The impact effect appears 0.2 s after the beam. The kill comes 2 s later: HP is
                // set to 0, revive is disabled, the player is thrown upward with force 20 and the
                // kill is reported with the boss as killer.
                this.delayCall(0.2f, () =>
                {
                    UnityEngine.Object.Instantiate(_bossBeamHitFx.loaded, _player.rHitPos, Quaternion.identity);
                });

                this.delayCall(2, () =>
                {
                    Glb<Game_CamMgr>.Inst.hitShake(_hitPlayerShake._time, _hitPlayerShake._power, _hitPlayerShake._shakeRate, _hitPlayerShakeCurve, true);
                    Ex.setProp(_player.getFData(false), eRolePropType.rtHp, 0, false);
                    _player.isCanRevive = false;
                    _player.kill(Vector3.up * 20, eKillType.normal);
                    Game_Event.onRoleKilled(_role, _player, 0);
                });
            };

            Glb<Game_CamMgr>.Inst.hitShake(_lightBallWaitShake2._time, _lightBallWaitShake2._power, _lightBallWaitShake2._shakeRate, null, true);

			Ex.fmod_play(_sndGetPowerBoss, _role);
			yield return new WaitForSeconds(playAnimation(_clipWrong, null, "jineng", startBeam));
        }

        /// <summary>
        /// For 2.8 s of game time, spawns a streak every 0.2 to 0.5 s. Each starts at a random
        /// point 26 to 36 units from the "finaltest" bone, on a ring around the facing axis, and
        /// curves into the bone over 0.5 s.
        /// </summary>
        private IEnumerator coFlyBeam()
        {
            float time = 2.8f;
            float inv = 0;
            Vector3 roleDir = _role.rwDir;
            roleDir.y = 0;
            Vector3 centerPos = _role.getBonePos("finaltest");
            Vector3 rightDir = Quaternion.Euler(new Vector3(0, 90, 0)) * roleDir;
            Vector3[] wayPoints = new Vector3[2];
            wayPoints[1] = centerPos;
            while (time > 0)
            {
                // inv starts at 0, so the first frame only counts down and the first streak spawns
                // on the second frame. Frames that spawn do not count down time.
                if(inv < 0)
                {
                    inv = Random.Range(0.2f, 0.5f);
                    Vector3 dir = Quaternion.AngleAxis(Random.Range(0f, 360), roleDir) * rightDir;
                    Vector3 startPos = centerPos + dir.normalized * Random.Range(26f, 36f);

                    dir = wayPoints[1] - startPos;
                    float length = dir.magnitude / 2;
                    // The control point sits halfway along the straight line, pushed 10 to 15
                    // units along the facing direction, so streaks bow forward before converging.
                    wayPoints[0] = startPos + dir.normalized * length + roleDir * Random.Range(10f, 15f);
                    Game_Fx flyFx = UnityEngine.Object.Instantiate(_bossBeamFlyFx.loaded, startPos, Quaternion.identity).GetComponent<Game_Fx>();

                    flyFx.transform.DOPath(wayPoints, 0.5f, PathType.CatmullRom, PathMode.Full3D, 10).OnComplete(() =>
                    {
                        flyFx.end();

                    });
                }
                else
                {
                    inv -= Glb.rGameDTime;
                    time -= Glb.rGameDTime;
                }

                yield return null;
            }

        }


        /// <summary>
        /// Plays a boss clip and returns its duration so callers can wait for it. The clip name is
        /// fired as an event first. Each animation event is then split on '#'; the first part is
        /// fired as an event with all parts as arguments, and the full name is sent as
        /// msg_on_skillEvt. For example, "jineng#1" fires "jineng" with ["jineng", "1"].
        /// </summary>
        private float playAnimation(string clipName, Game_Role target  = null, string key = "", Action evt = null)
        {
            fireEvts(clipName, _role, target, this);

            TrackEntry track = _role.changeAni(clipName);

            track.Event += (TrackEntry trackEntry, Event e) =>
            {
                string[] split = e.Data.Name.Split('#');
                // evt runs only when a non-empty key matches the event's first part, so a caller
                // that passes a key must also pass evt.
                if (CommonCode.Ex.isNotNull(key) && split[0] == key)
                {
                    evt();
                }
                fireEvts(split[0], _role, target, this, split);
                _role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
            };
            return track.Animation.Duration;
        }


        /// <summary>
        /// Spawns the floating caption at a world position, passing msg through Ex.local first.
        /// </summary>
        private void showText(string msg, Vector3 pos, Color c = default)
        {
            _text = UnityEngine.Object.Instantiate(_text3DUiPfb.loaded);
            Ui_3dWorld_FloatMsg floatMsg = _text.GetComponent<Ui_3dWorld_FloatMsg>();
            floatMsg.setMsg(CommonCode.Ex.local(msg), c, false);
            floatMsg.rwPos = pos;
        }

        private void delText()
        {
            Ex_GameObject.safeDestory(_text);
            _text = null;
        }

        /// <summary>
        /// Walks backward, spawns the optional disappear effect at each item's position, destroys
        /// the item and then empties the list.
        /// </summary>
        private void delAllMaterials()
        {
            if(_materialList.Count == 0)
            {
                return;
            }
            for(int i = _materialList.Count - 1; i > -1; i--)
            {
                GameObject materialObj = _materialList[i];

                if (_disappearFx.loaded != null)
                {
                    GameObject.Instantiate(_disappearFx.loaded, materialObj.transform.position, Quaternion.identity);
                }
                Ex_GameObject.safeDestory(materialObj.gameObject);
            }
            _materialList.Clear();
        }

        /// <summary>
        /// Destroys the question picture and ends its stay effect if one is set, clearing both
        /// references.
        /// </summary>
        private void delQuestion()
        {
            Ex_GameObject.safeDestory(_question);
            _question = null;
            if(_questionStayFx != null)
            {
                _questionStayFx.end();
            }
            _questionStayFx = null;
        }

        /// <summary>
        /// Pick callback. It counts the pick and, on reaching _answerNum, turns the camera back and
        /// stops every item, so no further picks are taken. The item rises 2 units in 0.1 s, then
        /// after a 0.1 s delay flies to its slot over 1.8 s; only on arrival is it recorded and
        /// _finalChooseNum raised.
        /// </summary>
        private void moveMaterial(Game_ContentObj_Material material)
        {
            _chooseNum++;
            if(_chooseNum == _answerNum)
            {
                moveCamBackBoss();
                foreach(var materialObj in _materialList)
                {
                    materialObj.GetComponent<Game_ContentObj_Material>().stop();
                }
            }

            float height = material.transform.position.y;
            height += 2;
            Ex.fmod_play(_sndMaterialFly, _role);
            material.transform.DOMoveY(height, 0.1f).OnComplete(() =>
            {
                // The slot index is read from _chooseNum when the rise completes; with picks
                // spaced apart, the first pick goes to slot 0 and the second to slot 1.
                material.transform.DOMove(_choosePosList[_chooseNum - 1], 1.8f).SetDelay(0.1f).SetEase(Ease.InExpo).OnComplete(() =>
                {
                    _chooseObjList.Add(material.gameObject);
                    _finalChooseNum++;
                });
            });
        }

        /// <summary>
        /// For each of the three face bones, spawns an angry effect off screen. After a random 0.1
        /// to 0.3 s delay, the effect follows that bone 2 units ahead of the boss for 2.5 to 3 s
        /// and is then destroyed.
        /// </summary>
        private void angryFx()
        {
            foreach(var bone in boneNameList)
            {
                Game_Fx fx = GameObject.Instantiate(Vals_SeasonBoss.Inst._angryFxPfb.loaded, _outScreenPos, Quaternion.identity).GetComponent<Game_Fx>();
                fx.setDir(_role.rwDir);
                fx.delayCall(Random.Range(0.1f, 0.3f), () =>
                {
                    // The tween from 0 to 1 serves only as a per-frame timer; its value is ignored
                    // and the setter repositions the effect.
                    DOGetter<float> getter = () => 0.0f;
                    DOTween.To(getter, (float val) => 
                    {
                        fx.rTrans.position = _role.getBonePos(bone) + _role.rwDir * 2;
                    }, 1, Random.Range(2.5f, 3))
                    .OnComplete(() =>
                    {
                        Ex_GameObject.safeDestory(fx.gameObject);
                    });
                });
			}
        }

        /// <summary>
        /// Passes only if every landed item is one of this round's correct instances. Since picks
        /// stop at _answerNum, this means the picks were exactly the correct items; an empty list
        /// passes.
        /// </summary>
        private bool checkAnswer()
        {
            foreach(var chooseObj in _chooseObjList)
            {
                if(!_answerObjSet.Contains(chooseObj))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Lifts item positions 1.5 units above the terrain point.
        /// </summary>
        static readonly Vector3 _yOffset = new Vector3(0, 1.5f, 0);
        static readonly string[] boneNameList = {"lian_qian2", "lian_qian", "you" };

        /// <summary>
        /// Spawn point far above the scene, so new items and effects stay out of view until moved
        /// into place.
        /// </summary>
        static readonly Vector3 _outScreenPos = new Vector3(0, 1000, 0);
    }
}
