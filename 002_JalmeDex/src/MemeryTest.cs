/*
 * Forces a GC and an unused-asset unload on start; StartGame loads the scene named main.
 */
using JalmeDex;
using UnityEngine.SceneManagement;

using UnityEngine;

public class MemeryTest : MonoBehaviour
{

    private void Start()
    {
        System.GC.Collect();
        Resources.UnloadUnusedAssets();
    }

    public void StartGame()
    {
        SceneManager.LoadScene("main");
    }

}
