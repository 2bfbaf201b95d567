/*
 * Uploads the endless-mode record to the season server each time the game saves to the server,
 * skipping the upload when the score matches the last one accepted. Init runs once: it reads the
 * season number from config and hooks the save event and scene loading. Each scene load resets the
 * cached score, so the first save after it always uploads.
 */
using System;
using CommonCode;
using DataNet;
using JalmeDex;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SCompet
{
    public class S8DataListener : MonoBehaviour
    {
        public static int SEASON_NUM = 801;
        /// <summary>
        /// -1 means nothing has been uploaded in this scene yet.
        /// </summary>
        private static int _oldScore = -1;
        private static bool _inited = false;

        public static void Init()
        {
            if (_inited)
            {
                return;
            }

            _inited = true;

            SEASON_NUM = SingletonConfig<SCConfig>.instance.seasonNum;

            Game_SaveLoad.OnSaveDataToServerEvent += OnSaveData;
            SceneManager.sceneLoaded += OnLoadScene;
        }

        private static void OnLoadScene(Scene scene, LoadSceneMode mode)
        {
            _oldScore = -1;
        }

        /// <summary>
        /// onOk fires at once, without waiting for the upload. Only a zero result code caches the
        /// score, so a failed upload is sent again on the next save.
        /// </summary>
        public static void OnSaveData(System.Action onOk, System.Action onFail)
        {
            var score = Game_SaveLoad.rwEndlessRecordLevel;
            if (_oldScore == score)
            {
                onOk?.Invoke();
                return;
            }

            int diff = Game_SaveLoad.rwNetSaveSlot;
            string equip = Game_SaveLoad.rMainEquipType.ToString();

            SeasonNetDao.SetAllData(diff, SEASON_NUM, score, "", equip, code =>
            {
                if (code == 0)
                {
                    _oldScore = score;
                }
            });

            onOk?.Invoke();
        }
    }
}
