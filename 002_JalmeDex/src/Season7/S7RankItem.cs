/*
 * One ranking row: shows the given rank, gang name and score, and exposes the entity it was shown
 * with.
 */
using CommonCode;
using DataNet;
using JalmeDex;
using UnityEngine;
using UnityEngine.UI;

namespace Season7
{
    public class S7RankItem : MonoBehaviour
    {
        public Text rankTxt;
        public Text nameTxt;
        public Text scoreTxt;

        public GangFightRankEntity entity { get; private set; }
        public void Show(int rank, GangFightRankEntity entity)
        {
            this.entity = entity;
            rankTxt.text = rank.ToString();
            nameTxt.text = entity.gangName;
            scoreTxt.text = entity.scoring.ToString();
        }
    }
}
