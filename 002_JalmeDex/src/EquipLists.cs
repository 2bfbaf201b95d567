/*
 * Holds inspector-assigned prefab arrays for ten equipment categories: five weapon kinds, then
 * armor, footwear, helmets, miscellaneous items and shields.
 */
using UnityEngine;

public class EquipLists : MonoBehaviour
{
	[SerializeField] GameObject[] _bowList;
	[SerializeField] GameObject[] _hammerList;
	[SerializeField] GameObject[] _oneHandList;
	[SerializeField] GameObject[] _wandList;
	[SerializeField] GameObject[] _twoHandList;

	[SerializeField] GameObject[] _armorList;
	[SerializeField] GameObject[] _footList;
	[SerializeField] GameObject[] _helmList;
	[SerializeField] GameObject[] _miscList;
	[SerializeField] GameObject[] _shieldList;

}
