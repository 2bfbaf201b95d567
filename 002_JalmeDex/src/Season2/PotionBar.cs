/*
 * Potion row: the common property bar, with Select passed straight to the base.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Season2
{
  public class PotionBar: AComPropertyBar<PotionBar>
  {
    public override void Select(bool value)
    {
      base.Select(value);

    }
  }
}
