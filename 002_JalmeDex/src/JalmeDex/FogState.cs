/*
 * Serializable fog settings record, carrying a tag, density, range, colour and sky fog values,
 * with preset defaults for density, range and sky fog speed.
 */
namespace JalmeDex
{
  using System;
  using UnityEngine;



  [Serializable]
  public class FogState
  {
    public string _tag;

    public float _density = 1f;
    public Vector4 _range = new Vector4(-2, 2, 25, 30f);

    public Color _color;

    public float _skyFogDensity;
    public Color _skyFogColor;
    public float _skyFogType;
    public float _skyFogSpd = 1;
  }
}
