/*
 * MonoBehaviour whose Start and Update methods have empty bodies.
 */
using UnityEngine;

public class Ui_OnLevelsClear : MonoBehaviour
{
    void Start()
    {

    }


    void Update()
    {

    }
}
