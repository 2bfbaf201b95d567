/*
 * One box on the reward screen, drawn as a Spine skeleton. Show picks a skin from the floor and
 * box index. A held box plays its entry animation and then loops. An empty box is tinted black,
 * has its count hidden and is frozen on a still pose. Hide plays the closing animation and
 * deactivates the box when it ends; empty boxes also fade out.
 */
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace SBox
{
    public class SBoxRewardCanvasBox : MonoBehaviour
    {
        public SkeletonGraphic boxAni;
        public Text countTxt;
        public GameObject countRoot;
        public int boxIndex
        {
            get;
            private set;
        }

        private int _count;

        private void OnDisable()
        {
            // Kills tweens on the skeleton graphic, such as the fade started in Hide.
            boxAni.DOKill(false);
        }

        public void Hide()
        {
            boxAni.PlayAnimation("TC", false, () =>
            {
                gameObject.SetActive(false);
            });
            if (_count <= 0)
            {
                boxAni.DOFade(0, 0.6f).OnComplete(() =>
                {
                });
            }
        }

        public void Show(int floor, int boxIndex)
        {
            gameObject.SetActive(true);
            this.boxIndex = boxIndex;
            var count = SBoxData.Data.GetBoxCount(boxIndex);
            _count = count;
            countTxt.text = count + "";
            if (count <= 0)
            {
                boxAni.color = Color.black;
                countRoot.SetActive(false);
            }
            else
            {
                boxAni.color = Color.white;
                countRoot.SetActive(true);
            }
            string skinName;
            // Floors up to 200 use the skins ending in 1 and higher floors those ending in 2. Any
            // index other than 0 or 1 gets the third skin.
            if (floor <= 200)
            {
                if (boxIndex == 0)
                {
                    skinName = "bingdongbaoxiang1";
                }
                else if (boxIndex == 1)
                {
                    skinName = "kuangbaobaoxiang1";
                }
                else
                {
                    skinName = "zhuoshaobaoxiang1";
                }
            }
            else
            {
                if (boxIndex == 0)
                {
                    skinName = "bingdongbaoxiang2";
                }
                else if (boxIndex == 1)
                {
                    skinName = "kuangbaobaoxiang2";
                }
                else
                {
                    skinName = "zhuoshaobaoxiang2";
                }
            }
            boxAni.Skeleton.SetSkin(skinName);
            if (count > 0)
            {
                boxAni.PlayAnimation("RC", false, () =>
                {
                    boxAni.PlayAnimation("XH", true);
                });
                // Time scale 1 undoes the freeze that an empty box gets below.
                boxAni.timeScale = 1;
            }
            else
            {
                // The loop animation is applied once and evaluated at once by Update. Time scale 0
                // then holds that pose.
                boxAni.PlayAnimation("XH", false);
                boxAni.Update();
                boxAni.timeScale = 0;
            }
        }
    }
}
