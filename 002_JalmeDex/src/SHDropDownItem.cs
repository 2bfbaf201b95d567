/*
 * Empty abstract MonoBehaviour base; only its concrete subclasses can be attached.
 */
using Shimmer;
using UnityEngine;
using UnityEngine.UI;

public abstract class SHDropDownItem : MonoBehaviour
{
}
