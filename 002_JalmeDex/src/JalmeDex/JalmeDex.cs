#pragma warning disable CS3003
#pragma warning disable CS0219
#pragma warning disable CS0168
#pragma warning disable CS0414
#pragma warning disable CS1591
#pragma warning disable CS0164
#pragma warning disable CS0162
#pragma warning disable CS0690
#pragma warning disable CA1416
#pragma warning disable CS8509
#pragma warning disable CS8524
#pragma warning disable CS1574
#pragma warning disable CS1584
#pragma warning disable CS1587
#pragma warning disable CS1570
#pragma warning disable CS0419
#pragma warning disable CS8632
#pragma warning disable CS0612
#pragma warning disable CS8120
#pragma warning disable CS0169
namespace JalmeDex
{
	/// <summary>
	/// Values run from 0 to 21 without gaps, so an array of 22 entries can be indexed directly by
	/// the cast value; a new member should take 22 or above so existing numbers stay put.
	/// </summary>
	public enum eMenuFunctionType
	{
		packBack = 0,
		perks = 1,
		forge = 2,
		legendPropForge = 3,
		magicBook = 4,
		ghost = 5,
		gameMode = 6,
		s7 = 7,
		handBook = 8,
		task = 9,
		season = 10,
		shop = 11,
		gameActivity = 12,
		announcement = 13,
		settings = 14,
		account = 15,
		codeGift = 16,
		wareHouse = 17,
		seasonCard = 18,
		bdRecommendation = 19,
		help = 20,
		skin = 21,
	}
	/// <summary>
	/// up through left use 1 to 4, the same numbers eTileEdgeDir gives its directions, and center
	/// at 0 lines up with that enum's none; rand, clif and original carry on past the directions.
	/// </summary>
	public enum eMiscBasePosType
	{
		center = 0,
		up = 1,
		right = 2,
		down = 3,
		left = 4,
		rand = 5,
		clif = 6,
		original = 7,
	}
	[global::UnityEngine.SerializeField]
	public enum eMonMoveType
	{
		none = 0,
		fly = 1,
		cannotMove = 2,
	}
	public enum eOp
	{
		add = 0,
		mul = 1,
		rep = 2,
		bit = 3,
		del = 4,
	}
	public enum eReciveMsgCondition_UseRoleType
	{
		caster = 0,
		target = 1,
		self = 2,
	}
	/// <summary>
	/// Numbers rise in listed order from S at 0 to H at 4, so an ordinal comparison such as mass
	/// &gt;= eRoleBodyMass.L keeps that order and is true for L, XL and H.
	/// </summary>
	public enum eRoleBodyMass
	{
		S = 0,
		M = 1,
		L = 2,
		XL = 3,
		H = 4,
	}
	/// <summary>
	/// Values 3 and 4 each name a pairing of two single checks, but they are plain values, not bit
	/// flags: combining caster_is_self (0) and target_is_enemy (2) with | gives 2, not
	/// casterIsSelf_targetIsEnemy (3).
	/// </summary>
	public enum eRoleCheck
	{
		caster_is_self = 0,
		target_is_self = 1,
		target_is_enemy = 2,
		casterIsSelf_targetIsEnemy = 3,
		casterIsEnemy_targetIsSelf = 4,
	}
	public enum eRoleDropType
	{
		none = 0,
		normal = 1,
		boss = 2,
		elite = 3,
		custom = 4,
	}
	public enum eRoleFreezeBuffType
	{
		none = 0,
		frozen = 1,
		faint = 2,
		daduan = 3,
	}
	/// <summary>
	/// Shares names with eRoleFreezeType and eRoleFreezeBuffType at other numbers: push is 1 here
	/// but 2 in eRoleFreezeType, and frozen is 4 here but 1 in eRoleFreezeBuffType, so an integer
	/// cast between these enums lands on a different member.
	/// </summary>
	public enum eRoleFreezeIgoreType
	{
		none = 0,
		push = 1,
		fly = 2,
		force = 3,
		frozen = 4,
		faint = 5,
		thunder = 6,
	}
	public enum eRoleFreezeType
	{
		none = 0,
		buff = 1,
		push = 2,
		fly = 3,
		forceEx = 4,
		selfFreeeze = 5,
	}
	/// <summary>
	/// Values run from 0 to 35 with no gaps and no count member, so a table keyed by message type
	/// needs 36 slots, and a new message type should take 36.
	/// </summary>
	public enum eRoleMsgType
	{
		msg_on_atk = 0,
		msg_on_miss = 1,
		msg_on_hit = 2,
		msg_on_fatal = 3,
		msg_on_kill = 4,
		msg_on_update = 5,
		msg_on_skillEvt = 6,
		msg_on_castObj = 7,
		msg_on_flyEnd = 8,
		msg_on_castSkill = 9,
		msg_on_resistBuff = 10,
		msg_on_skillCd = 11,
		msg_on_restoreHpEx = 12,
		msg_on_addBuff = 13,
		msg_on_finishSkill = 14,
		msg_on_generateSummon = 15,
		msg_on_checkAoe = 16,
		msg_on_trapTrigger = 17,
		msg_on_generateTrap = 18,
		msg_on_generateTotem = 19,
		msg_on_generateTrapFake = 20,
		msg_on_beamDivision = 21,
		msg_on_manaCost = 22,
		msg_on_iceFrozen = 23,
		msg_on_hitEnd = 24,
		msg_on_controlFaild = 25,
		msg_on_controlSuccess = 26,
		msg_on_del = 27,
		msg_on_hitStart = 28,
		msg_on_teleportEnd = 29,
		msg_on_damageReturn = 30,
		msg_on_pushEnd = 31,
		msg_on_trapHit = 32,
		msg_on_addArrowStack = 33,
		msg_on_overflowHp = 34,
		msg_on_blockSucceed = 35,
	}
	/// <summary>
	/// Each InspectorName attribute replaces the member's label in Unity's Inspector dropdown with
	/// the key and a Chinese description, while the stored value stays the integer. Values run from
	/// 0 to 114 without gaps and there is no count member, so a table indexed by this enum needs
	/// 115 entries, and a new property should take 115.
	/// </summary>
	public enum eRolePropType
	{
		[global::UnityEngine.InspectorName("angry 最大怒气")]
		angry = 0,
		[global::UnityEngine.InspectorName("rtAngry 当前怒气")]
		rtAngry = 1,
		[global::UnityEngine.InspectorName("angryAdd 怒气增长")]
		angryAdd = 2,
		[global::UnityEngine.InspectorName("hp 最大生命")]
		hp = 3,
		[global::UnityEngine.InspectorName("mana 最大法力")]
		mana = 4,
		[global::UnityEngine.InspectorName("shield 最大护盾")]
		shield = 5,
		[global::UnityEngine.InspectorName("hpRestore 回血")]
		hpRestore = 6,
		[global::UnityEngine.InspectorName("manaRestore 回蓝")]
		manaRestore = 7,
		[global::UnityEngine.InspectorName("shieldRestore 回护盾")]
		shieldRestore = 8,
		[global::UnityEngine.InspectorName("atkP 物理攻")]
		atkP = 9,
		[global::UnityEngine.InspectorName("defP 物理防")]
		defP = 10,
		[global::UnityEngine.InspectorName("atkM 魔法攻")]
		atkM = 11,
		[global::UnityEngine.InspectorName("defM 魔法防")]
		defM = 12,
		[global::UnityEngine.InspectorName("atk 混乱攻")]
		atk = 13,
		[global::UnityEngine.InspectorName("atkSpd 攻速")]
		atkSpd = 14,
		[global::UnityEngine.InspectorName("moveSpd 移速")]
		moveSpd = 15,
		[global::UnityEngine.InspectorName("hitRate 命中")]
		hitRate = 16,
		[global::UnityEngine.InspectorName("dodge 闪避")]
		dodge = 17,
		[global::UnityEngine.InspectorName("fatalRate 暴击率")]
		fatalRate = 18,
		[global::UnityEngine.InspectorName("fatalResist 暴击抗性")]
		fatalResist = 19,
		[global::UnityEngine.InspectorName("fatalPower 暴击倍数加值")]
		fatalPower = 20,
		[global::UnityEngine.InspectorName("shieldRestoreWait 护盾启动回复等待时间")]
		shieldRestoreWait = 21,
		[global::UnityEngine.InspectorName("resistHitPush 击退抗")]
		resistHitPush = 22,
		[global::UnityEngine.InspectorName("resistHitFly 击飞抗")]
		resistHitFly = 23,
		[global::UnityEngine.InspectorName("resistFaint 眩晕抗")]
		resistFaint = 24,
		[global::UnityEngine.InspectorName("resistForce 牵引抗")]
		resistForce = 25,
		[global::UnityEngine.InspectorName("aiDis ai发现距离")]
		aiDis = 26,
		[global::UnityEngine.InspectorName("atkDis 攻击距离")]
		atkDis = 27,
		[global::UnityEngine.InspectorName("damageReturn 反伤")]
		damageReturn = 28,
		[global::UnityEngine.InspectorName("passObjBlock 穿越角色阻挡")]
		passObjBlock = 29,
		/// <summary>
		/// The rt members are labelled as current amounts and pair with a maximum elsewhere in this
		/// enum at an unrelated number, for example rtHp at 30 with hp at 3 and rtShield at 32 with
		/// shield at 5, so neither can be derived from the other by arithmetic.
		/// </summary>
		[global::UnityEngine.InspectorName("rtHp 当前生命")]
		rtHp = 30,
		[global::UnityEngine.InspectorName("rtMana 当前魔力")]
		rtMana = 31,
		[global::UnityEngine.InspectorName("rtShield 当前护盾")]
		rtShield = 32,
		[global::UnityEngine.InspectorName("rtBodySize 当前身体大小")]
		rtBodySize = 33,
		[global::UnityEngine.InspectorName("damageReduce 伤害减免")]
		damageReduce = 34,
		[global::UnityEngine.InspectorName("shieldSwitch 护盾代替魔力消耗")]
		shieldSwitch = 35,
		[global::UnityEngine.InspectorName("manaCostSwitch 技能消耗血量")]
		manaCostSwitch = 36,
		[global::UnityEngine.InspectorName("drainHpRate 吸血")]
		drainHpRate = 37,
		[global::UnityEngine.InspectorName("drainManaRate 吸蓝")]
		drainManaRate = 38,
		[global::UnityEngine.InspectorName("manaCost_x 额外魔力消耗（减免）")]
		manaCost_x = 39,
		[global::UnityEngine.InspectorName("damage_x 通用增伤")]
		damage_x = 40,
		[global::UnityEngine.InspectorName("disableBaseAction 禁止普攻")]
		disableBaseAction = 41,
		[global::UnityEngine.InspectorName("disableActionSkill 禁止技能")]
		disableActionSkill = 42,
		[global::UnityEngine.InspectorName("damageAbsorb 伤害吸收")]
		damageAbsorb = 43,
		[global::UnityEngine.InspectorName("damageP_x 物理增伤")]
		damageP_x = 44,
		[global::UnityEngine.InspectorName("damageM_x 魔法增伤")]
		damageM_x = 45,
		[global::UnityEngine.InspectorName("damageFire_x 火焰增伤")]
		damageFire_x = 46,
		[global::UnityEngine.InspectorName("damageIce_x 冰冻增伤")]
		damageIce_x = 47,
		[global::UnityEngine.InspectorName("damageThunder_x 雷电增伤")]
		damageThunder_x = 48,
		[global::UnityEngine.InspectorName("damagePoison_x 毒增伤")]
		damagePoison_x = 49,
		[global::UnityEngine.InspectorName("resistP 物理减伤")]
		resistP = 50,
		[global::UnityEngine.InspectorName("resistM 魔法减伤")]
		resistM = 51,
		[global::UnityEngine.InspectorName("resistFire 火抗")]
		resistFire = 52,
		[global::UnityEngine.InspectorName("resistIce 冰抗")]
		resistIce = 53,
		[global::UnityEngine.InspectorName("resistThunder 电抗")]
		resistThunder = 54,
		[global::UnityEngine.InspectorName("resistPoison 毒抗")]
		resistPoison = 55,
		[global::UnityEngine.InspectorName("hitHpRestore 击中回血")]
		hitHpRestore = 56,
		[global::UnityEngine.InspectorName("hitManaRestore 击中回蓝")]
		hitManaRestore = 57,
		[global::UnityEngine.InspectorName("manaKeep 魔法保留")]
		manaKeep = 58,
		[global::UnityEngine.InspectorName("ignoreDef 穿透目标防御")]
		ignoreDef = 59,
		[global::UnityEngine.InspectorName("drainHpTpShiled 吸血回复护盾")]
		drainHpTpShiled = 60,
		[global::UnityEngine.InspectorName("manaShield 魔力护盾")]
		manaShield = 61,
		[global::UnityEngine.InspectorName("manaShieldRestore 魔力护盾回复")]
		manaShieldRestore = 62,
		[global::UnityEngine.InspectorName("rtManaShield 当前魔力护盾")]
		rtManaShield = 63,
		/// <summary>
		/// ignoreFireResist through ignoreHitFlyResist take 64 to 71 here, 53 to 57 and 66 to 68 in
		/// eRoleSkillPropType, and 11 to 18 in eRoleSpStatusPropType, so matching these across the
		/// three enums must use names.
		/// </summary>
		[global::UnityEngine.InspectorName("ignoreFireResist 穿透目标火抗")]
		ignoreFireResist = 64,
		[global::UnityEngine.InspectorName("ignoreIceResist 穿透目标冰抗")]
		ignoreIceResist = 65,
		[global::UnityEngine.InspectorName("ignoreThunderResist 穿透目标电抗")]
		ignoreThunderResist = 66,
		[global::UnityEngine.InspectorName("ignorePoisonResist 穿透目标毒抗")]
		ignorePoisonResist = 67,
		[global::UnityEngine.InspectorName("ignoreFaintResist 穿透目标眩晕抗性")]
		ignoreFaintResist = 68,
		[global::UnityEngine.InspectorName("ignoreForceResist 穿透目标牵引抗性")]
		ignoreForceResist = 69,
		[global::UnityEngine.InspectorName("ignoreHitPushResist 穿透目标击退抗性")]
		ignoreHitPushResist = 70,
		[global::UnityEngine.InspectorName("ignoreHitFlyResist 穿透目标击飞抗性")]
		ignoreHitFlyResist = 71,
		[global::UnityEngine.InspectorName("manaProtect 魔法保护")]
		manaProtect = 72,
		[global::UnityEngine.InspectorName("healBullet 治疗弹")]
		healBullet = 73,
		[global::UnityEngine.InspectorName("mustHit 必定命中")]
		mustHit = 74,
		[global::UnityEngine.InspectorName("mustFatal必定暴击 ")]
		mustFatal = 75,
		[global::UnityEngine.InspectorName("immuneToFaint 免疫晕眩")]
		immuneToFaint = 76,
		[global::UnityEngine.InspectorName("immuneToPush 免疫击退")]
		immuneToPush = 77,
		[global::UnityEngine.InspectorName("immuneToFly 免疫击飞")]
		immuneToFly = 78,
		[global::UnityEngine.InspectorName("immuneToForce 免疫牵引")]
		immuneToForce = 79,
		[global::UnityEngine.InspectorName("immuneToFireBuff 免疫灼烧buff")]
		immuneToFireBuff = 80,
		[global::UnityEngine.InspectorName("immuneToIceBuff 免疫冰缓buff")]
		immuneToIceBuff = 81,
		[global::UnityEngine.InspectorName("immuneToThunderBuff 免疫雷电buff")]
		immuneToThunderBuff = 82,
		[global::UnityEngine.InspectorName("immuneToPoisonBuff 免疫中毒buff")]
		immuneToPoisonBuff = 83,
		[global::UnityEngine.InspectorName("angryLostWait 怒气损失等待时间")]
		angryLostWait = 84,
		[global::UnityEngine.InspectorName("angryLost 怒气损失速率")]
		angryLost = 85,
		[global::UnityEngine.InspectorName("castSpd 施法速度")]
		castSpd = 86,
		[global::UnityEngine.InspectorName("moveStop 处理定身")]
		moveStop = 87,
		[global::UnityEngine.InspectorName("resistDark 黑暗抗性")]
		resistDark = 88,
		[global::UnityEngine.InspectorName("cantHitHpRestore 无法击回生命")]
		cantHitHpRestore = 89,
		[global::UnityEngine.InspectorName("cantDrainHp 无法偷取生命")]
		cantDrainHp = 90,
		[global::UnityEngine.InspectorName("keepHp 保留生命")]
		keepHp = 91,
		[global::UnityEngine.InspectorName("keepMana 保留魔力")]
		keepMana = 92,
		[global::UnityEngine.InspectorName("keepAngry 保留怒气")]
		keepAngry = 93,
		[global::UnityEngine.InspectorName("keepShield 保留护盾")]
		keepShield = 94,
		[global::UnityEngine.InspectorName("lockHpRate 锁定HP上限")]
		lockHpRate = 95,
		[global::UnityEngine.InspectorName("spellDust 法术浮尘")]
		spellDust = 96,
		[global::UnityEngine.InspectorName("rtGoldenAngry 当前金怒")]
		rtGoldenAngry = 97,
		[global::UnityEngine.InspectorName("goldenAngry 金怒上限")]
		goldenAngry = 98,
		[global::UnityEngine.InspectorName("goldenAngryLost 金怒每秒损耗")]
		goldenAngryLost = 99,
		[global::UnityEngine.InspectorName("rtThunderPower 当前电能")]
		rtThunderPower = 100,
		[global::UnityEngine.InspectorName("thunderPower 电能上限")]
		thunderPower = 101,
		[global::UnityEngine.InspectorName("thunderPowerCharge 电能充能速度")]
		thunderPowerCharge = 102,
		[global::UnityEngine.InspectorName("thunderPowerCost 电能每次消耗")]
		thunderPowerCost = 103,
		[global::UnityEngine.InspectorName("hpShield生命护盾上限")]
		hpShield = 104,
		[global::UnityEngine.InspectorName("rtHpShield 当前生命护盾")]
		rtHpShield = 105,
		[global::UnityEngine.InspectorName("resistDamageReturn 反伤抗性")]
		resistDamageReturn = 106,
		[global::UnityEngine.InspectorName("damageBuffer 伤害缓冲")]
		damageBuffer = 107,
		[global::UnityEngine.InspectorName("damageAugment 伤害增加，仅用于减对方伤害减免")]
		damageAugment = 108,
		[global::UnityEngine.InspectorName("angryProtect 怒气保护")]
		angryProtect = 109,
		[global::UnityEngine.InspectorName("block 格挡值")]
		block = 110,
		[global::UnityEngine.InspectorName("rtBlock 当前格挡值")]
		rtBlock = 111,
		[global::UnityEngine.InspectorName("blockDamage_x 格挡伤害抵扣")]
		blockDamage_x = 112,
		[global::UnityEngine.InspectorName("blockDamageReduce 格挡伤害减免")]
		blockDamageReduce = 113,
		[global::UnityEngine.InspectorName("blockRate 格挡概率")]
		blockRate = 114,
	}
	/// <summary>
	/// Many names repeat eRolePropType members at different numbers: atkP is 1 here and 9 there,
	/// and fatalRate is 41 here and 18 there, so values move between the two enums by name.
	/// </summary>
	public enum eRoleSkillPropType
	{
		power = 0,
		atkP = 1,
		atkM = 2,
		atk = 3,
		atkP_roleRate = 4,
		atkM_roleRate = 5,
		atk_roleRate = 6,
		cd = 7,
		manaCost = 8,
		radius = 9,
		repeat = 10,
		mul_lock = 11,
		mul_lockOther = 12,
		mul_fan = 13,
		mul_spread = 14,
		mul_parallel = 15,
		size = 16,
		pierce = 17,
		reflect = 18,
		mul = 19,
		mul_overlapDamage = 20,
		atkDis = 21,
		damage_x = 22,
		ready_x = 23,
		mul_x = 24,
		speed_x = 25,
		rangeDamage_x = 26,
		summon = 27,
		beamDis = 28,
		actionMove = 29,
		buff_overlapPower = 30,
		buff_time = 31,
		hitPowerType = 32,
		summon_num = 33,
		cast_spd = 34,
		drainHpRate = 35,
		drainManaRate = 36,
		checkInvReduce = 37,
		readyImpulse = 38,
		hitHpRestore = 39,
		hitManaRestore = 40,
		fatalRate = 41,
		fatalPower = 42,
		atkFire = 43,
		atkIce = 44,
		atkThunder = 45,
		atkPoison = 46,
		damageP_x = 47,
		damageM_x = 48,
		damageFire_x = 49,
		damageIce_x = 50,
		damageThunder_x = 51,
		damagePoison_x = 52,
		ignoreFireResist = 53,
		ignoreIceResist = 54,
		ignoreThunderResist = 55,
		ignorePoisonResist = 56,
		ignoreFaintResist = 57,
		summonHp = 58,
		summonAtkP = 59,
		summonDefP = 60,
		summonMoveSpd = 61,
		summonType = 62,
		hitRate = 63,
		cdMin = 64,
		atkSpdMin = 65,
		ignoreForceResist = 66,
		ignoreHitPushResist = 67,
		ignoreHitFlyResist = 68,
		outburst = 69,
		refresh = 70,
		fakeBody = 71,
		divide = 72,
		divideDamage_x = 73,
		hold = 74,
		pull = 75,
		ascend = 76,
		puppet = 77,
		aiAtkDis = 78,
		zFormType = 79,
		zDamageSoulLink = 80,
		zCd = 81,
		damage_ex_p = 82,
		damage_ex_m = 83,
		nearDamage_x = 84,
		chargeUpRate = 85,
		forceDamage_x = 86,
		spellSing = 87,
		spellSingTime = 88,
		specialSummon = 89,
		atk_spd = 90,
		getECFire = 91,
		getECIce = 92,
		getECThunder = 93,
		getECPoison = 94,
		manaKeep = 95,
		equipPowerUpSummon = 96,
		equipPowerUpAtkMRoleRate = 97,
		manaCostToPercent = 98,
		pushDis = 99,
		ignoreDef = 100,
		pressTime = 101,
		autoCast = 102,
		hitGetECFire = 103,
		hitGetECIce = 104,
		hitGetECThunder = 105,
		hitGetECPoison = 106,
		switchGetECFire = 107,
		switchGetECIce = 108,
		switchGetECThunder = 109,
		switchGetECPoison = 110,
		arrowStackRate = 111,
		arrowStackCount = 112,
		arrowStackMax = 113,
		summonHpRestore = 114,
		spellSingSkip = 115,
		/// <summary>
		/// Targeting props from target_zigzag_low to target_onlyHighest form one range that is
		/// copied or skipped as a block. count has to stay one above the highest real value.
		/// </summary>
		target_zigzag_low = 116,
		target_onlyHighest = 117,
		/// <summary>
		/// duration, mul_y and degrees come after target_onlyHighest at 117, so they fall outside
		/// the targeting block described above.
		/// </summary>
		duration = 118,
		mul_y = 119,
		degrees = 120,
		/// <summary>
		/// With degrees at 120, count is 121; adding a member at 121 means count moves to 122.
		/// </summary>
		count = 121,
	}
	public enum eRoleSkillType
	{
		cast = 0,
		passvie = 1,
		sp = 2,
	}
	public enum eRoleSkill_AniScaleType
	{
		use_atkSpd = 0,
		use_castSpd = 1,
	}
	/// <summary>
	/// totem, trap and portal take 1 to 3 here but 5 to 7 in eRoleType, so turning a form into a
	/// role type needs an explicit mapping.
	/// </summary>
	public enum eRoleSkill_FormType
	{
		none = 0,
		totem = 1,
		trap = 2,
		portal = 3,
	}
	[global::System.SerializableAttribute]
	public enum eRoleSkill_SearchRange
	{
		dontNeedTarget = 0,
		allRange = 1,
		skillRange = 2,
		target = 3,
		summon = 4,
		totem = 5,
		ally = 6,
	}
	/// <summary>
	/// count at 46 is one above mustBlock at 45, the highest real status, so an array of count
	/// entries holds one slot per status indexed by the cast value; a new status goes in at 46 and
	/// count moves up by one.
	/// </summary>
	public enum eRoleSpStatusPropType
	{
		canUseSkillTag = 0,
		ignoreSkillTag = 1,
		ignoreBuffTag = 2,
		ignoreDamage_all = 3,
		ignoreDamage_p = 4,
		ignoreDamage_m = 5,
		ignoreDamage_fire = 6,
		ignoreDamage_ice = 7,
		ignoreDamage_thunder = 8,
		ignoreDamage_poison = 9,
		ignoreEnemyRole = 10,
		ignoreFireResist = 11,
		ignoreIceResist = 12,
		ignoreThunderResist = 13,
		ignorePoisonResist = 14,
		ignoreFaintResist = 15,
		ignoreForceResist = 16,
		ignoreHitPushResist = 17,
		ignoreHitFlyResist = 18,
		cannotRestoreHp = 19,
		cannotRestoreMana = 20,
		cannotRestoreShield = 21,
		cannotDrainHP = 22,
		cannotDrainMana = 23,
		cannotHitRestoreHP = 24,
		cannotHitRestoreMana = 25,
		cannotDodge = 26,
		mustHit = 27,
		stateFatal = 28,
		stateGetElementCharges = 29,
		banS2GhostEffect = 30,
		damageReturn_P = 31,
		damageReturn_M = 32,
		ignoreTrapDamage = 33,
		banEquipData = 34,
		banPassiveData = 35,
		bearDmgTurnRandomElem = 36,
		skipHit = 37,
		byHitAddAngry = 38,
		ignoreShield = 39,
		ignoreDamageReturn = 40,
		noAngryLostWait = 41,
		banSuit = 42,
		banSeasonProp = 43,
		banAgentia = 44,
		mustBlock = 45,
		count = 46,
	}
	/// <summary>
	/// none at 0 is what an unassigned field of this type holds; the s6 members take 10 to 15
	/// straight after spellDust without gaps.
	/// </summary>
	public enum eRoleType
	{
		none = 0,
		player = 1,
		boss = 2,
		mon = 3,
		summon = 4,
		totem = 5,
		trap = 6,
		portal = 7,
		treasure = 8,
		spellDust = 9,
		s6Tower = 10,
		s6Ore1 = 11,
		s6Ore2 = 12,
		s6Ore3 = 13,
		s6Ore4 = 14,
		s6Goblin = 15,
	}
	public enum eRoleTypeAllowed
	{
		Normal = 0,
		Strengthen = 1,
		Elite = 2,
		Boss = 3,
	}
	public enum eScreenLock
	{
		none = 0,
		msgBlink = 1,
		msgNotBlink = 2,
	}
	public enum eSkillAIType
	{
		none = 0,
		attack = 1,
		defense = 2,
		assist = 3,
	}
	/// <summary>
	/// Uses the same four names as eSkillTypeCheck with active and hold swapped: active is 1 here
	/// and 2 there, so casting eSkillIconType.active to eSkillTypeCheck yields hold.
	/// </summary>
	public enum eSkillIconType
	{
		normal = 0,
		active = 1,
		hold = 2,
		press = 3,
	}
	public enum eSkillTypeCheck
	{
		normal = 0,
		hold = 1,
		active = 2,
		press = 3,
	}
	public enum eSkinEquipType
	{
		head = 0,
		misc = 1,
		feet = 2,
		body = 3,
	}
	/// <summary>
	/// Values rise from normal at 0 to unique at 5 in listed order, so quality &gt;=
	/// eSkinQuality.epic holds for epic, legend and unique.
	/// </summary>
	public enum eSkinQuality
	{
		normal = 0,
		masterwork = 1,
		perfect = 2,
		epic = 3,
		legend = 4,
		unique = 5,
	}
	/// <summary>
	/// Its one member is 0, so every default-initialized field of this type already holds
	/// searchMsg.
	/// </summary>
	public enum eSlotFilterType
	{
		searchMsg = 0,
	}
	public enum eSmeltExType
	{
		forge = 0,
		legendProp = 1,
	}
	public enum eSmeltRandPropTag
	{
		all = 0,
		atk = 1,
		def = 2,
		skill = 3,
		special = 4,
		rebuild = 5,
		legendProp = 6,
	}
	public enum eTag
	{
		Player = 0,
		map_tile = 1,
		map_wall = 2,
		map_block = 3,
		map_misc = 4,
		map_obj = 5,
		cast_obj = 6,
		col_terrain = 7,
		col_touchPlane = 8,
		misc_rand = 9,
	}
	/// <summary>
	/// Each direction is one above the same direction in eUvType: down is 3 here and 2 there, so
	/// adding 1 to an eUvType value gives the matching edge, while none at 0 has no eUvType
	/// counterpart.
	/// </summary>
	public enum eTileEdgeDir
	{
		none = 0,
		up = 1,
		right = 2,
		down = 3,
		left = 4,
	}
	public enum eTileGrpType
	{
		tile = 0,
		edge_1 = 1,
		edge_2 = 2,
		edge_3 = 3,
		edge_4 = 4,
		edge_2a = 5,
	}
	/// <summary>
	/// xy at 3 equals x | y (1 | 2), so a bit test such as (flip &amp; eUvFlip.x) != 0 is true for
	/// both x and xy; there is no Flags attribute, but 3 is a defined member, so ToString still
	/// prints xy.
	/// </summary>
	public enum eUvFlip
	{
		none = 0,
		x = 1,
		y = 2,
		xy = 3,
	}
	public enum eUvType
	{
		up = 0,
		right = 1,
		down = 2,
		left = 3,
	}
	public enum eWallGrpType
	{
		none = 0,
		mid = 1,
		left = 2,
		right = 3,
		indie = 4,
	}
	/// <summary>
	/// empty is -1, not 0, so a new or default field of this type holds prop_sword rather than
	/// empty; code meaning no weapon has to assign empty explicitly.
	/// </summary>
	public enum eWeaponType
	{
		empty = -1,
		prop_sword = 0,
		prop_axe = 1,
		prop_hammer = 2,
		prop_dagger = 3,
		prop_equip_shield = 4,
		prop_wand = 5,
		prop_staff = 6,
		prop_bow = 7,
	}
	public enum eWelfareActivityType
	{
		none = 0,
		gold = 1,
		gem = 2,
		coin = 3,
		endlessLevelFreeCount = 4,
		dungeonShard = 5,
		s5MoneyGainAdd = 6,
		s3ThreadAdd = 7,
		buyShardGoldDerate = 8,
		buyS6HoleGoldDerate = 9,
		endlessLevelEventGoldDerate = 10,
	}
	/// <summary>
	/// There is no none member, so Atk at 0 is the default and an unset buff field reads as Atk.
	/// </summary>
	public enum eWheelDiscContestPropBuffType
	{
		Atk = 0,
		UpAtk = 1,
		ExDice = 2,
		PointsDouble = 3,
		DiceIsOne = 4,
		DiceIsThree = 5,
		Firing = 6,
		DoubleAtkDuringFiring = 7,
		UpFatalRate = 8,
		FatalAtk = 9,
		AddBossHp = 10,
		BossInvincible = 11,
		BossRateInvincible = 12,
		DownAtk = 13,
		RandomLoseBuff = 14,
		Stop = 15,
	}
	public enum eWheelDiscContestPropType
	{
		None = 0,
		BeginPos = 1,
		Award = 2,
		Buff = 3,
		Atk = 4,
	}
	public enum eWheelDiscContestRoundType
	{
		None = 0,
		Use = 1,
		Level = 2,
	}
	public enum eWheelDiscContestUiSkin
	{
		Common = 0,
		Christmas = 1,
	}
	public enum enStateType
	{
		normal = 0,
		angry = 1,
		recovery = 2,
		defense = 3,
	}
	public enum mailUiType
	{
		register = 0,
		login = 1,
	}
	public enum soltStatu
	{
		noEmpty = 0,
		Empty = 1,
		anyStatu = 2,
	}
	/// <summary>
	/// Pairs _roleAniName with _unityAniName and a loop flag; being marked Serializable lets Unity
	/// store arrays of it on components and assets, and both strings are null in a default value
	/// until assigned.
	/// </summary>
	[global::System.SerializableAttribute]
	public struct stAniMap
	{
		public string _roleAniName;
		public string _unityAniName;
		public bool _isLoop;
	}
	/// <summary>
	/// Pairs one receive key name with an array of fire key groups; in a struct made with new or
	/// default, fireKeyGroups stays null until assigned, so readers should check before iterating.
	/// </summary>
	[global::System.SerializableAttribute]
	public struct stFireItem
	{
		public string reciveKeyName;
		public string[] fireKeyGroups;
	}
	/// <summary>
	/// Unlike its neighbours it has no Serializable attribute, so Unity does not show or save it in
	/// Inspector fields; being a struct, it is copied on assignment, so changing a copy leaves the
	/// original's damage and flags as they were.
	/// </summary>
	public struct stHitExtraInfo
	{
		public float damage;
		public float restoreExHP;
		public bool isFatal;
	}
	[global::System.SerializableAttribute]
	public struct stSpecialSkillResist
	{
		public float val;
		public string key;
	}
	/// <summary>
	/// Internal, so it is visible only inside this assembly; its sprite arrays are null in a
	/// default value until assigned.
	/// </summary>
	[global::System.SerializableAttribute]
	internal struct stTest
	{
		public string text;
		public global::UnityEngine.Sprite question;
		public global::UnityEngine.Sprite[] correctMaterialList;
		public global::UnityEngine.Sprite[] incorrectMaterialList;
	}
	/// <summary>
	/// None at 0 is the default, so a message whose type was never set reads as None.
	/// </summary>
	public enum stateMsgType
	{
		None = 0,
		HitMsg = 1,
		MissMsg = 2,
		HintMsg = 3,
		RiseMsg = 4,
		StayMsg = 5,
		RatioMsg = 6,
		FatalMsgR = 7,
		FatalMsgL = 8,
	}
	public enum talkRole
	{
		player = 0,
		boss = 1,
		npc = 2,
		guideMan = 3,
	}
}
