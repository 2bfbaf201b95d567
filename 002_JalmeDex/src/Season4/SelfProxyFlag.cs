/*
 * Flag over a map node that shows proxy status. Init stores the node and refreshes. Refresh hides
 * the flag for occupied points or when no proxy exists; otherwise it shows the agree or none root
 * depending on ownership. PlayAgreeEffect switches to agree and plays an effect at the node.
 */
using UnityEngine;
using CommonCode;
using Season2;
namespace Season4
{
    public class SelfProxyFlag : MonoBehaviour
    {
        public GameObject noneRoot;
        public GameObject agreeRoot;

        AMapNode _node;
        public void Init(AMapNode node)
        {
            _node = node;
            Refresh();
        }

        public void Refresh()
        {
            // Init must run first, because _node supplies the global point index.
            if (Season4Data.Data.@global.mapData.GetPos(_node.gpIndex).status ==
                MapPointStatus.Occupied)
            {
                gameObject.SetActive(false);
                return;
            }

            Season4Data.Data.GetFromMyProxyStatus(_node.gpIndex, out var exist, out var isOwner);
            if (exist)
            {
                gameObject.SetActive(true);
                if (isOwner)
                {
                    agreeRoot.SetActive(true);
                    noneRoot.SetActive(false);
                }
                else
                {
                    agreeRoot.SetActive(false);
                    noneRoot.SetActive(true);
                }
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public void PlayAgreeEffect()
        {
            agreeRoot.SetActive(true);
            noneRoot.SetActive(false);
            // The effect is placed at the node's world position and parented to the node's parent.
            ANoCacheEffect<AgreeProxyEffectPool, CommonObjEffect>.PlayEffectAtPos(_node.transform.position, _node.transform.parent);
        }
    }
}
