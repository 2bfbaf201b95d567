/*
 * Holds the title text and item object of a Christmas award entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class Ui_Christmas_AwardItem : MonoBehaviour
{
    public Text text_title;
    public GameObject item;
}
