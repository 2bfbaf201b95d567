/*
 * Serializable light settings record: a tag, a position offset, ambient and light colours
 * defaulting to white, a range and a power.
 */
namespace JalmeDex
{
  using System;
  using UnityEngine;

  [Serializable]
  public class LightState
  {
    public string _tag;
    public Vector3 _offset = new Vector3();
    public Color _ambColor = new Color(1f, 1f, 1f, 1f);
    public Color _color= new Color(1f, 1f, 1f, 1f);
    public float _range = 50f;
    public float _power = 1.6f;
  }
}
