/*
 * A serializable record pairing a lookup key with an icon sprite and a title.
 */
using System;
using UnityEngine;

namespace JalmeDex
{
  [Serializable]
  class Ui_ForgeDetail_BonusCfg  
  {
    public string _key;
    public Sprite _icon;
    public string _title;
  }
}
