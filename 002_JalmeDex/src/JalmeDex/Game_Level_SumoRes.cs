/*
 * Holds the scene references for the wave level: the battle light, the monster birth effect
 * template, its offset from the map centre, and the warning flash duration. On Start both visual
 * objects are switched off until a wave turns them on.
 */
namespace JalmeDex
{
  using UnityEngine;
    using UnityEngine.SceneManagement;


    // =================================================
    public class Game_Level_SumoRes : MonoBehaviour
    {
        public Season2.GlobalSkyColorAni battleLight;
        public GameObject monBirthLightEffect;
        public Vector3 birthLightOffSet;

        public float flashTime = 2f;

        void Start()
        {
            this.battleLight.gameObject.SetActive(false);
            this.monBirthLightEffect.SetActive(false);
        }

    }
}
