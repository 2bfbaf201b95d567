/*
 * A ScriptableObject holding tuning data for a season boss: death clip names, two monster configs
 * (_seasonBossCfg_shenti and _seasonBossCfg_shou), a lerp speed with two positions, area-skill and
 * effect prefab references, an HP rate, entrance shakes with a curve, sounds and reward drops.
 * Inst loads the asset from the Vals_SeasonBoss_3 resource on first access and caches it in a
 * static field. Apart from the extra configs, positions and prefabs, its fields mirror
 * Vals_SeasonBoss.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	/// <summary>
	/// @Summary: 赛季boss3
	/// className: Vals_SeasonBoss_3
	/// </summary>
	[CreateAssetMenu(menuName = "Data/Vals_SeasonBoss_3")]
	public class Vals_SeasonBoss_3 : ScriptableObject
	{
		private static Vals_SeasonBoss_3 _inst;
		public static Vals_SeasonBoss_3 Inst
		{
			get
			{
				if (_inst == null)
				{
					_inst = ResLoader.Load<Vals_SeasonBoss_3>("Vals_SeasonBoss_3");
				}
				return _inst;
			}
		}
		public string _deadClip;
		public string _deadLoopClip;
		public string _finalDeadLoopClip;
		public Data_Level_MonCfg _seasonBossCfg_shenti;
		public Data_Level_MonCfg _seasonBossCfg_shou;
		public float _lerpSpeed;
		public Vector3 _shentiRelativePlayerPos;
		public Vector3 _shentiSecondPos;
		public RefGameObject _firstAreaSkill;
		public RefGameObject _secondAreaSkill;
		public RefGameObject _bgLoopFxPfb;
		public RefGameObject _finalTestSkill;
		public RefGameObject _shouEnterFxPfb;
		public RefGameObject _secondAreaInitFxPfb;
		public float _HPRate;
		public Game_RoleSkillEvt_CamShakeCfg _enterShake;
		public Game_RoleSkillEvt_CamShakeCfg _enterShake2;
		public Game_RoleSkillEvt_CamShakeCfg _enterShake3;
		public AnimationCurve _enterShakeCurve;
		[Header("——音效——")]
		public Game_RoleAudio _sndOpenEye;
		public Game_RoleAudio _sndHalfHP;
		public Game_RoleAudio _sndDead;

		[Header("——奖励配置——")]
		public RandIntPack _bossItemNum = new RandIntPack();
		public Data_Level_DropItemCfg[] _bossItemCfgs = new Data_Level_DropItemCfg[] { };
		public string _bossLoot;
		public string _bossLootEx;
	}
}
