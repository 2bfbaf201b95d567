/*
 * Skill row: the common property bar with nothing added.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Season2
{
  public class SkillBar : AComPropertyBar<SkillBar>
  {

  }
}
