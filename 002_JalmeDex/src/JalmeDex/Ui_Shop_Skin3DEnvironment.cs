/*
 * Builds a live shop preview of a skin suit. Init stores the suit config and an optional idle
 * animation, then instantiates the suit prefab under mPlayerPos and sets up its avatar for UI
 * display. Each rebuild destroys the previous instance first, so only one preview exists at a
 * time. Update drives the avatar animation and its UI effect particles with unscaled time, so the
 * preview keeps moving while Time.timeScale is zero.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
	public class Ui_Shop_Skin3DEnvironment : MonoBehaviour
	{
		public GameObject mPlayerPos;

		private SkinSuitsCfg mSuitCfg;
		/// <summary>
		/// Sorting order given to both the avatar and its effects.
		/// </summary>
		public int mPlayerOrderLayer = 0;
		private bool mDelayCreate;
		/// <summary>
		/// Idle animation looped after each rebuild; Init replaces it only when aniName passes
		/// Ex.isNotNull.
		/// </summary>
		string mPlayeIdle = "huxi";

		private GameObject mRoleRoot;

		private RoleSkinSuitAvatar mSuitAvatar;
		public RoleSkinSuitAvatar avatar { get { return mSuitAvatar; } }
		private void Start()
		{
		}

		public void Hide()
		{
		}

		void OnDisable()
		{
			StopAllCoroutines();
		}

		/// <summary>
		/// Must run before UpdatePlayerSkin, which rebuilds from the config stored here.
		/// </summary>
		public void Init(SkinSuitsCfg mSkinSuitscfg, string aniName = null)
		{
			if (Ex.isNotNull(aniName))
			{
				mPlayeIdle = aniName;
			}
			mSuitCfg = mSkinSuitscfg;
			GenerateNewPlayer();
		}
		
		public void UpdatePlayerSkin()
		{
			GenerateNewPlayer();
		}

		void ClearAll()
		{
			if(mRoleRoot != null)
			CommonCode.Ex_GameObject.safeDestory(mRoleRoot);
		}

		//根据当前数据生成新角色
		void GenerateNewPlayer()
		{
			ClearAll();
			StopAllCoroutines();
			GameObject roleObj = mSuitCfg._SkinSuitObj.loaded;
			mRoleRoot = GameObject.Instantiate(roleObj);
			mRoleRoot.transform.parent = mPlayerPos.transform;
			// The instance takes this component's local position and world rotation, plus a
			// uniform scale from the config; for example, 1.5 gives (1.5, 1.5, 1.5).
			mRoleRoot.transform.localPosition = transform.localPosition;
			mRoleRoot.transform.rotation = transform.rotation;
			float mScale = mSuitCfg._SkinShopScale;
			mRoleRoot.transform.localScale = new Vector3(mScale, mScale, mScale);

			mSuitAvatar = mRoleRoot.gameObject.GetComponent<RoleSkinSuitAvatar>();
			mSuitAvatar.Init(mSuitCfg);
			mSuitAvatar.SetUpAnimation();
			mSuitAvatar.SetAnimationDataSet("ani_player_bow");
			mSuitAvatar.SetUpType(false);

			CommonCode.Ex_Dir2View dir2View = mSuitAvatar.gameObject.GetComponent<CommonCode.Ex_Dir2View>();
			if (dir2View != null)
			{
				UnityEngine.Object.Destroy(dir2View);
			}

			mSuitAvatar.SetSortingOrder(mPlayerOrderLayer);
			mSuitAvatar.SetFxSortingOrder(mPlayerOrderLayer);
			mSuitAvatar.PlayAnimation(mPlayeIdle, true);
			//change material
			mSuitAvatar.SetMatrial(true);

			// Moves every particle system under the avatar, inactive ones included, onto
			// mPlayerPos's layer, so they render with the preview.
			List<ParticleSystem> particleSystems = FindScriptInChilds<ParticleSystem>(mSuitAvatar.gameObject);
			for (int i = 0; i < particleSystems.Count; i++)
			{
				var main = particleSystems[i].main;
				particleSystems[i].gameObject.layer = mPlayerPos.layer;
			}
		}

		public void Show()
		{
		}


		void Update()
		{
			if (mSuitAvatar != null)
			{
				// The animation is advanced by hand with unscaled delta time.
				mSuitAvatar._ani.Update(Time.unscaledDeltaTime, true);

				List<ParticleSystem> particleSystems = FindScriptInFirstChild<ParticleSystem>(mSuitAvatar.mUIFxRoot);
				for (int i = 0; i < particleSystems.Count; i++)
				{
					// Each system advances by one frame from its current state, without
					// restarting; nested child systems are included.
					particleSystems[i].Simulate(Time.unscaledDeltaTime, true, false);
				}
			}
		}



		//直接下级
		public static List<T> FindScriptInFirstChild<T>(GameObject _go) where T : Component
		{
			// Walks the children depth first and stops at the first T on each branch, so a T
			// nested under another T is not listed. A null object gives null, and no matches give
			// an empty list.
			if (_go == null)
			{
				return null;
			}

			List<T> _list = new List<T>();
			for (int i = 0; i < _go.transform.childCount; i++)
			{
				Transform _child = _go.transform.GetChild(i);
				T _comp = _child.GetComponent<T>();
				if (_comp != null)
				{
					_list.Add(_comp);
				}
				else
				{
					List<T> _li = FindScriptInFirstChild<T>(_child.gameObject);
					if (_li.Count > 0)
					{
						_list.AddRange(_li);
					}
				}
			}
			return _list;
		}
		
		/// <summary>
		/// Returns every T on _go and all its descendants, inactive ones included; a null object
		/// gives null.
		/// </summary>
		public static List<T> FindScriptInChilds<T>(GameObject _go) where T : Component
		{
			if (_go == null)
			{
				return null;
			}
		
			List<T> _list = new List<T>();
			T[] childs = _go.GetComponentsInChildren<T>(true);
			foreach (T child in childs)
			{
				_list.Add(child);
			}
			
			return _list;
		}
	}
}
