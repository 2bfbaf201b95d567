/*
 * Drives the Marksman battle HUD: the wave text, a progress bar, the score with rating pop-ups,
 * the special skill button with its cooldown, the skill intro animation, special wave warnings and
 * the exit confirmation. Init parents the canvas under Ui_Battle and stores the skill callback.
 * OnEnable hooks BtnUpSkill to Ui_Battle's special skill event, so a key press and the button take
 * the same path. The skill can be used only after coShowSkillAni has finished and while the skill
 * state is not "cd". Pressing it moves the state to "cd", and RefreshSkill moves it back to
 * "normal". Every DOTween animation here uses SetUpdate(true), so it keeps running while
 * Time.timeScale is lowered.
 */
using CommonCode;
using DG.Tweening;
using FMOD.Studio;
using Season2;
using JalmeDex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Ex = CommonCode.Ex;

namespace SeasonActivity
{
	[Path("ui/SAMarksmanBattleUI", true, true)]
	public class SAMarksmanBattleUI : AComCanvas<SAMarksmanBattleUI> 
	{
		[SerializeField]
		GameObject _tRoot;
		[SerializeField]
		Text _textWave;
		[SerializeField]
		Image _progressBar;
		[SerializeField]
		GameObject _fxFull;
		[SerializeField]
		Text _textScore;
		[SerializeField]
		Text _textRating;
		[SerializeField]
		RefGameObject _effAddScore;
		[SerializeField]
		GameObject _btnSkill;
		[SerializeField]
		GameObject _skillIcon;
        [SerializeField]
        Image _skillMask;
        [SerializeField]
		CustomUiState _skillIconState;
		[SerializeField]
		CustomUiState _skillState;
		[SerializeField]
		GameObject _skillView;
		[SerializeField]
		Text _textSkillViewName;
		[SerializeField]
		Text _textSkillViewDesc;
		[SerializeField]
        CustomUiState _skillViewIconState;
		[SerializeField]
		Animator _aniSkillView;
		[SerializeField]
		GameObject _effSkillCd;
		[SerializeField]
		Text _textCd;
		[SerializeField]
		GameObject _skillDescView;
		[SerializeField]
        Text _textSkillName;
		[SerializeField]
		Text _textSkillDesc;
		[SerializeField]
		GameObject _hintView;
		[SerializeField]
		Animator _hintAni;
		[SerializeField]
		CustomUiState _hintState;
		[SerializeField]
		GameObject _keyCode;
		[SerializeField]
		Text _txt_keyCode;
		Action _onSkill;
		Tweener _tweenBar;
		int _lastScore;
		string _lastRating;
		ParticleSystem _addScoreObj;
		bool _isSkillInit;

        /// <summary>
        /// Kills the bar tween and any scale tweens on the score, skill button and rating, so none
        /// of them touch destroyed transforms after Release.
        /// </summary>
        public override void ui_destroy()
        {
            if (_tweenBar != null)
            {
                _tweenBar.Kill(false);
            }

            _textScore.transform.DOKill(false);
            _btnSkill.transform.DOKill(false);
            _textRating.transform.DOKill(false);
            Release();
        }

        /// <summary>
        /// Subscribes on enable and unsubscribes on disable, so the handler is never added twice
        /// while the canvas stays alive. It is skipped if Ui_Battle has no instance at that moment.
        /// </summary>
        void OnEnable()
        {
            if (Ui_Battle.hasInst)
            {
                Ui_Battle.Inst.onUseSpecialSkill += BtnUpSkill;
            }
        }

        void OnDisable()
        {
            if (Ui_Battle.hasInst)
            {
                Ui_Battle.Inst.onUseSpecialSkill -= BtnUpSkill;
            }
        }

        /// <summary>
        /// Must be called before the skill can be used, because it stores the callback that
        /// BtnUpSkill invokes. It starts with the skill icon hidden, the state "normal", an empty
        /// rating and the cooldown mask shown.
        /// </summary>
        public void Init(Action onSkill)
		{
            if (Ui_Battle.Inst.transform)
            {
				transform.SetParent(Ui_Battle.Inst.transform);
            }
			transform.localScale = Vector3.one;
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;

			RectTransform rect = transform as RectTransform;
			// Zero insets and sizes from the top and left edges, followed by full-stretch anchors,
			// make the rect exactly cover Ui_Battle's transform.
			rect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, 0);
			rect.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, 0);
			rect.anchorMin = Vector2.zero;
			rect.anchorMax = Vector2.one;

			_onSkill = onSkill;
			_fxFull.gameObject.SetActive(false);
			_skillIcon.gameObject.SetActive(false);
			_skillDescView.SetActive(false);
			_skillState.Change("normal");
			Ex.textSet(_textRating, "");
			_skillMask.gameObject.SetActive(true);
			_hintView.gameObject.SetActive(false);
			_tRoot.gameObject.SetActive(true);

			// Shows the name of the key bound to SpecialSkill in the Rewired "Default" map. The
			// key hint is visible only when the current version type is versionType.Steam.
			Rewired.ActionElementMap actionElementMap = PlayerInput.I.Q(EInputAction.SpecialSkill).GetActionElementMap("Default");
			_txt_keyCode.text = actionElementMap.elementIdentifierName;
			_keyCode.gameObject.SetActive(Vals.Inst._versionType._curVersion == versionType.Steam);
		}

		public void SetWave(string msg)
		{
			Ex.textSet(_textWave, msg);
			_textWave.MyBestFit();
		}

		/// <summary>
		/// Positive values tween the fill from its current amount to the target over 0.5 seconds,
		/// killing any tween still running. Zero or negative values kill the tween and snap the
		/// fill straight to 0. Fill is always clamped to the 0..1 range.
		/// </summary>
		public void SetPValue(float value)
		{
			if (value > 0)
			{
                if (_tweenBar != null)
                {
                    _tweenBar.Kill(false);
                }

                float curValue = _progressBar.fillAmount;
                _tweenBar = DOTween.To(() => { return curValue; }, (val) =>
				{
					// Stops the setter writing to the bar after this component has been destroyed
					// while the tween is still running.
					if (this == null)
					{
						return;
					}
					_progressBar.fillAmount = Ex.min(Ex.max(val, 0), 1);
				}, value, 0.5f).SetUpdate(true);
			}
			else
			{
                if (_tweenBar != null)
                {
                    _tweenBar.Kill(false);
                }

                _progressBar.fillAmount = Ex.min(Ex.max(value, 0), 1);
			}
		}

		public void PlayFullEff()
		{
			GameObject go = UnityEngine.Object.Instantiate(_fxFull, _fxFull.transform.parent);
			go.gameObject.SetActive(true);
		}

		/// <summary>
		/// Effects play only when the score rises. The first rise creates the particle object, and
		/// later rises replay it. _lastScore is updated on every call, including a drop, so after a
		/// drop a later rise can cross the same rating again.
		/// </summary>
		public void SetScore(int Score)
		{
			Ex.textSet(_textScore, Score.ToString());
			_textScore.MyBestFit();

			if (_lastScore < Score)
			{
				if (_addScoreObj == null)
				{
					_addScoreObj = UnityEngine.Object.Instantiate(_effAddScore.loaded, _textScore.transform.parent).GetComponent<ParticleSystem>();
					_addScoreObj.transform.position = _textScore.transform.position;
				}
				else
				{
					_addScoreObj.Play();
				}

                _textScore.transform.DOKill(false);
                _textScore.transform.localScale = Vector3.one;
                _textScore.transform.DOScale(Vector3.one * 1.2f, 0.1f).SetUpdate(true).OnComplete(() =>
				{
					_textScore.transform.DOScale(Vector3.one, 0.1f).SetUpdate(true).SetEase(Ease.Linear);
				}).SetEase(Ease.Linear);

				SAAwardInfo_Marksman cfg = SingletonConfig<SAAwardConfig_Marksman>.instance.GetAwardInfo(SABattleManager.Instance.rDifficultyMode);

                // Scans from the last entry down and keeps the highest-indexed threshold that this
                // update crossed. With thresholds 100, 200 and 300: going from 150 to 320 picks
                // 300; going from 250 to 260 crosses none, so the rating text is left as it was.
                int lastRatingIndex = -1;
                for (int i = cfg._data.Length - 1; i >= 0; i--)
                {
                    if (Score >= cfg._data[i]._score && _lastScore < cfg._data[i]._score)
                    {
						lastRatingIndex = i;
                        break;
                    }
                }

                if (lastRatingIndex >= 0 && Score >= cfg._data[lastRatingIndex]._score)
                {
					Ex.textSetLocal(_textRating, cfg._data[lastRatingIndex]._scoreLangId);
					_textRating.transform.DOKill(false);
					_textRating.transform.localScale = Vector3.one;
					_textRating.transform.DOScale(Vector3.one * 1.4f, 0.1f).SetUpdate(true).OnComplete(() =>
					{
						_textRating.transform.DOScale(Vector3.one, 0.1f).SetUpdate(true).SetEase(Ease.Linear);
					}).SetEase(Ease.Linear);
				}
			}

			_lastScore = Score;
		}

		public void SetSkill(SASkillInfo_Marksman skillInfo)
		{
            Ex.textSetLocal(_textSkillName, skillInfo._langName);
            _textSkillName.MyBestFit();
            Ex.textSetLocal(_textSkillDesc, skillInfo._langDesc);
			_textSkillDesc.MyBestFit();
			_skillIconState.Change(skillInfo._skillId);
		}

		/// <summary>
		/// Waits one second, then shows the skill name in brackets with its description. It plays
		/// the "show" animation and waits its length plus 1.5 seconds, then plays "hide" and waits
		/// its length. Only after that does it fill in the skill slot and set _isSkillInit, which
		/// is the flag that unlocks BtnUpSkill and BtnSkillDesc. These waits use scaled time.
		/// </summary>
		public IEnumerator coShowSkillAni(SASkillInfo_Marksman skillInfo)
		{
			yield return new WaitForSeconds(1.0f);
            JalmeDex.Ex.fmod_play("Marksman_Start", "event:/s10/Marksman_Start", default(Vector3), null);
            Ex.textSet(_textSkillViewName, $"[{skillInfo._langName.local()}]");
            _textSkillViewName.MyBestFit();
            Ex.textSetLocal(_textSkillViewDesc, skillInfo._langDesc);
			_textSkillViewDesc.MyBestFit();
			_skillViewIconState.Change(skillInfo._skillId);

			_skillView.SetActive(true);
			_aniSkillView.Play("show", 0);
			AnimatorStateInfo aniState = _aniSkillView.GetCurrentAnimatorStateInfo(0);
			yield return new WaitForSeconds(aniState.length);
			yield return new WaitForSeconds(1.5f);
			_aniSkillView.Play("hide", 0);
			aniState = _aniSkillView.GetCurrentAnimatorStateInfo(0);
			yield return new WaitForSeconds(aniState.length);
			_skillView.SetActive(false);

			SetSkill(skillInfo);
			_skillIcon.SetActive(true);
			_isSkillInit = true;

            JalmeDex.Ex.fmod_play("Marksman_Skill_Shine", "event:/s10/Marksman_Skill_Shine", default(Vector3), null);
        }

		/// <summary>
		/// cdTime is formatted with one decimal, so 0.46 shows as "0.5" and 12.34 as "12.3".
		/// cdAmount is clamped to 0..1 and drives the mask fill.
		/// </summary>
		public void SetSkillCD(float cdTime, float cdAmount)
		{
			Ex.textSet(_textCd, cdTime.ToString("#0.0"));
			_skillMask.fillAmount = Ex.min(Ex.max(cdAmount, 0), 1);
		}

		/// <summary>
		/// Returns the skill to "normal", which lets BtnUpSkill fire again, and turns on the
		/// cooldown-ready effect.
		/// </summary>
		public void RefreshSkill()
		{
			_skillState.Change("normal");

			Ex_GameObject.to(_effSkillCd, true);
		}

		/// <summary>
		/// Chooses the warning look by the enum's name and plays the warning sound. It waits for
		/// the "show" animation plus half a second, then resets the animator to "New State" so the
		/// next hint starts clean, and hides the view.
		/// </summary>
		public IEnumerator coSpecialWaveHint(eSAWavesType_Marksman wavesType)
		{
			SetWavesType(wavesType);
            JalmeDex.Ex.fmod_play("Sumo_Marksman_Warning", "event:/s10/Sumo_Marksman_Warning", default(Vector3), null);

            _hintView.gameObject.SetActive(true);
			_hintAni.Play("show", 0);
			AnimatorStateInfo aniState = _hintAni.GetCurrentAnimatorStateInfo(0);
			yield return new WaitForSeconds(aniState.length);
			yield return new WaitForSeconds(0.5f);
			_hintAni.Play("New State", 0);
			_hintView.gameObject.SetActive(false);
		}

		public void SetWavesType(eSAWavesType_Marksman wavesType)
		{
			_hintState.Change(wavesType.ToString());
		}

		public void showTRoot(bool isShow)
		{
			_tRoot.SetActive(isShow);
		}

		/// <summary>
		/// Shrinks the button to 0.8 scale on press, except while the skill is on cooldown.
		/// </summary>
		public void BtnDownSkill()
		{
			if(_skillState.rCurId == "cd")
			{
				return;
			}

            _btnSkill.transform.DOKill(false);
            _btnSkill.transform.DOScale(Vector3.one * 0.8f, 0.2f).SetUpdate(true);
        }

        /// <summary>
        /// Always restores the button scale, even if the press is then ignored. It fires the skill
        /// callback only once the intro has finished and the state is not "cd". Switching to "cd"
        /// makes every further press be ignored until RefreshSkill.
        /// </summary>
        public void BtnUpSkill()
        {
            _btnSkill.transform.DOKill(false);
            _btnSkill.transform.DOScale(Vector3.one, 0.2f).SetUpdate(true);

            if (!_isSkillInit)
			{
				return;
			}

			if (_skillState.rCurId == "cd")
			{
				return;
			}

            _onSkill?.Invoke();
			_skillState.Change("cd");
            JalmeDex.Ex.fmod_play("skill_turnOn", "event:/skill/skill_turnOn", default(Vector3), null);
		}

		public void BtnSkillDesc(bool isShow)
		{
			if (!_isSkillInit)
			{
				return;
			}

			_skillDescView.SetActive(isShow);
		}

        public void BtnExInfo()
		{
			// Works only on a Marksman level. It shows the manager's monster list together with
			// the Marksman rule text.
			if (Game_Level.rwInst as Game_Level_SAMarksman == null)
			{
				return;
			}

			AComCanvas<SALvInfoCanvas>.instance.Show(SABattleManager.Instance.rwMonData, "saMarksman_challengeRuleMsg");
		}

		/// <summary>
		/// Ignored while loading or when the player is missing or dead. It pauses battle input and
		/// drops time scale to 0.0001 while the confirm box is open. Both answers restore input and
		/// a time scale of 1, and only "ok" then calls SABattleManager.Exit.
		/// </summary>
		public void BtnExit()
        {
			if (JalmeDex.Game_Level.isInLoading())
			{
				return;
			}

			if (JalmeDex.Game_Level.rwInst == null || JalmeDex.Game_Level.rwInst.rPlayer == null || !JalmeDex.Game_Level.rwInst.rPlayer.rIsAlive)
			{
				return;
			}

			ComBattleUtil.EnableBattle(false);
			Time.timeScale = 0.0001f;

			JalmeDex.Game_ExFunc.popMsgBox("hint", "saMarksman_exitBattle".local(), "ok", false, () =>
			{
				ComBattleUtil.EnableBattle(true);
				Time.timeScale = 1f;
				SABattleManager.Instance.Exit();
			}, () =>
			{
				ComBattleUtil.EnableBattle(true);
				Time.timeScale = 1f;
			}, 0, TextAnchor.UpperLeft, 1, null, false);
		}
	}
}
