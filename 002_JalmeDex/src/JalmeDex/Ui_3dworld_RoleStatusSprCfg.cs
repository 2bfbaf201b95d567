/*
 * Serializable set of sprites for an HP bar, HP frame and shield bar.
 */
namespace JalmeDex
{
	[System.SerializableAttribute]
	public class Ui_3dworld_RoleStatusSprCfg
	{
		public UnityEngine.Sprite _hpBar;
		public UnityEngine.Sprite _hpFrame;
		public UnityEngine.Sprite _shieldBar;
	}
}
