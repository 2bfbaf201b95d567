/*
 * Animates a thrown potion falling to EndPointY in 0.2 s of unscaled time while every item is
 * disabled through ItemMgr.ActiveItems. On landing it calls OnDropFinish and spawns the finish
 * effect or the invalid effect depending on the result, then re-enables the items and destroys
 * itself. Each frame it faces the game camera, tilted by 45° on x.
 */
using DG.Tweening;
using System;
using UnityEngine;

namespace Season1
{
    public class DropLiquid : MonoBehaviour
    {
        private Transform m_trfSelf;
        private Transform m_trfTarget;
        private float m_fEndPointY;
        [SerializeField] GameObject m_goFXFinish;
        [SerializeField] GameObject m_goFXInvalid;

        private Func<bool> m_onDropFinish;
        public float EndPointY
        {
            get
            {
                return m_fEndPointY;
            }
            set
            {
                m_fEndPointY = value;
            }
        }

        public Func<bool> OnDropFinish
        {
            get
            {
                return m_onDropFinish;
            }
            set
            {
                m_onDropFinish = value;
            }
        }

        void Start()
        {
            m_trfSelf = transform;

            // Same camera choice as DragItem: the Game_CamMgr camera if it can be read, otherwise
            // Camera.main.
            Camera cam = Camera.main;
            try { cam = CommonCode.Glb<JalmeDex.Game_CamMgr>.Inst.rCam; }
            catch { }
            m_trfTarget = cam.transform;

            SingletonUnity<ItemMgr>.Instance.ActiveItems(false);
            // EndPointY and OnDropFinish must already be set; DragItem sets them right after
            // Instantiate, before Start runs.
            m_trfSelf.DOMoveY(m_fEndPointY, 0.2f).SetEase(Ease.InQuad).SetUpdate(true).OnComplete(() => {
                if(m_onDropFinish != null)
                {
                    bool dropResult = m_onDropFinish();
                    if (dropResult)
                    {
                        if(m_goFXFinish != null)
                        {
                            // The effect is moved three parents up, so it outlives this object,
                            // which is destroyed a few lines later.
                            Instantiate(m_goFXFinish, m_trfSelf).GetComponent<Transform>().SetParent(m_trfSelf.parent.parent.parent);
                        }
                    }
                    else
                    {
                        if(m_goFXInvalid != null)
                        {
                            Instantiate(m_goFXInvalid, m_trfSelf).GetComponent<Transform>().SetParent(m_trfSelf.parent.parent.parent);
                        }
                    }
                }
                
                SingletonUnity<ItemMgr>.Instance.ActiveItems(true);
                Destroy(m_trfSelf.gameObject);
            });
        }

        void Update()
        {
            // LookAt points the forward axis at the camera, then 45° is taken off x to tilt the
            // bottle.
            m_trfSelf.LookAt(m_trfTarget);
            m_trfSelf.eulerAngles = new Vector3(m_trfSelf.eulerAngles.x - 45, m_trfSelf.eulerAngles.y, m_trfSelf.eulerAngles.z);
        }
    }
}
