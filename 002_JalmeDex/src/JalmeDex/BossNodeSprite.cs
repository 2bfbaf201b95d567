/*
 * Serializable pairing of a level number with an icon sprite.
 */
using System;
using UnityEngine;

namespace JalmeDex
{
	[Serializable]
	public class BossNodeSprite
	{
		public int _level;

		public Sprite _icon;
	}
}
