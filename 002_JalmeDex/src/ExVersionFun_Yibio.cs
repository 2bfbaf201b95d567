/*
 * Holds a named event parameter whose value is later converted by its runtime type, plus a keyed
 * per-day float value.
 */
using FENNERA;
using UnityEngine;

public class FireBaseEventData
{
	public string name;
	public object value;
}

public class FireBasePuttingEventData
{
	public FireBaseKey key;

	public int day;

	public float value;
}
