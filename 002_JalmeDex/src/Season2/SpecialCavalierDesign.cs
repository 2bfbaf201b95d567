/*
 * Unity asset for a special cavalier: icon, specialty property, maxPointValue defaulting to 60,
 * and property/value pairs, created from the Season/SpecialCavalierDesign menu.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Season2
{
    [CreateAssetMenu(fileName = "new Cavalier", menuName = "Season/SpecialCavalierDesign")]
    public class SpecialCavalierDesign : ScriptableObject
    {
        public Sprite icon;
        public CavalierPropertyType specialty;
        public int maxPointValue = 60;

        public List<CavalierPropertyValuePair> propertyValues = new List<CavalierPropertyValuePair>();
    }
}
