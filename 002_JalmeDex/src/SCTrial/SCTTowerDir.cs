/*
 * Keeps a marker on the player that points across the ground plane toward the trial's active
 * tower, and plays a particle effect only while that tower is far away or off screen. A single
 * instance is created lazily under the level's transform. The static destroy methods remove it and
 * clear the reference, so the next access builds a new one. Each frame Update returns early when
 * the level is not a trial, then switches between shown and hidden states, calling FollowPlayer
 * and CalculateArrow to keep position and rotation current.
 */
using JalmeDex;
using UnityEngine;
using CommonCode;
namespace SCTrial {
public class SCTTowerDir : MonoBehaviour
{
    static SCTTowerDir _instance;
    public static SCTTowerDir instance
    {
        get
        {
            if(_instance == null)
            {
                // It is parented to the level's transform, so it is destroyed with the level
                // object, and Unity's null check then lets the accessor create a fresh one.
                _instance = Instantiate(ResLoader.Load<SCTTowerDir>("Effect_SCTrial/SCTTowerDir"), Game_Level.rwInst.transform);
            }
            return _instance;
        }
    }
    public static void DestroyIfNotNull()
    {
        if(_instance != null)
        {
            Destroy(_instance.gameObject);
            _instance = null;
        }
    }

    public ParticleSystem effectPs;
    public float yOffSet=2;
    public float maxDis = 15;
    /// <summary>
    /// True while the effect is playing; Update uses it to choose which of its two branches to run.
    /// </summary>
    bool _isShow;
    Camera _cam;
    void Start()
    {
        effectPs.gameObject.SetActive(false);
        _cam = Camera.main;
    }

    public static void DestroyInNotNull()
    {
        if(_instance != null)
        {
            Destroy(_instance.gameObject);
            _instance = null;
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
        // Clearing the flag makes the next Update test the show conditions again from scratch.
        _isShow = false;
    }
    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void OnDisable()
    {

    }
    
    void FollowPlayer()
    {
        var playerPos = Game_Level.rwInst.rPlayer.transform.position;
        transform.position = playerPos;
    }

    void CalculateArrow()
    {
        var setting = (Game_Level_SC_Trial)Game_Level.rwInst;
        //计算塔与玩家的XZ的相对位置
        Vector3 posPlayer = Game_Level.rwInst.rPlayer.transform.position;
        Vector3 posTowerXZ = setting.nowActiveTower.transform.position;
        posTowerXZ.y = 0;
        posPlayer.y = 0;
        Vector3 dirToTower = posTowerXZ - posPlayer;
        // Both positions have y set to 0, so a height difference between player and tower does not
        // tilt the marker.
        Quaternion rotArrow = Quaternion.FromToRotation(Vector3.forward, dirToTower);
        transform.localRotation = rotArrow;
    }
    bool IsOutScreen()
    {
        var setting = (Game_Level_SC_Trial)Game_Level.rwInst;
        var posMon = setting.nowActiveTower.transform.position;
        var vDir = setting.rPlayer.transform.position - posMon;
        // The squared XZ distance avoids a square root; with maxDis 15 the limit is 225, so an
        // offset of (12, 0, 10) gives 244 and counts as out.
        if (vDir.x * vDir.x + vDir.z * vDir.z > maxDis * maxDis)
        {
            return true;
        }
        // This gives pixel coordinates, which is why they are checked against Screen.width and
        // Screen.height.
        Vector3 posViewport = _cam.WorldToScreenPoint(posMon);
        if (posViewport.x < 0 || posViewport.y < 0 || posViewport.x > Screen.width || posViewport.y > Screen.height)
        {
            return true;
        }
       
        return false;
    }
    void Update()
    {
        if((Game_Level.rwInst == null) || !(Game_Level.rwInst is Game_Level_SC_Trial))
        {
            _isShow = false;
            effectPs.gameObject.SetActive(false);
            return;
        }
        var setting = (Game_Level_SC_Trial)Game_Level.rwInst;
        if (_isShow)
        {
            //隐藏
            if (setting.rPlayer == null || !setting.rPlayer.rIsAlive || setting.nowActiveTower == null|| !setting.nowActiveTower.isActive || setting.nowActiveTower.waitingFinishTask ||  !IsOutScreen())
            {
                if(setting.rPlayer != null)
                {
                    this.FollowPlayer();
                }
                _isShow = false;
                if (effectPs.gameObject.activeInHierarchy)
                {
                    effectPs.Stop();
                }
                if(setting.nowActiveTower != null)
                {
                    this.CalculateArrow();
                }
            }
            else
            {
                this.FollowPlayer();
                this.CalculateArrow();
            }
        }
        else
        {
            //显示
            if (setting.rPlayer!=null && setting.rPlayer.rIsAlive && setting.nowActiveTower != null && setting.nowActiveTower.isActive && !setting.nowActiveTower.waitingFinishTask && IsOutScreen())
            {
                this.FollowPlayer();
                this.CalculateArrow();
                _isShow = true;
                effectPs.gameObject.SetActive(true);
                effectPs.Play();
            }
        }
    }
}
}
