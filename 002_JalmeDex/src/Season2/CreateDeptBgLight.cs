/*
 * Each frame moves this light 40% of the remaining distance toward the selected dept item, so it
 * eases toward each new selection.
 */
using UnityEngine;

namespace Season2{
    public class CreateDeptBgLight:MonoBehaviour{
        public CreateDeptCanvasItemsRoot deptRoot;

        void Start()
        {
            
        }

        void Update()
        {
            if(deptRoot.selectedItem!=null){
                Vector3 nowPos=transform.position;
                transform.position=Vector3.Lerp(nowPos,deptRoot.selectedItem.transform.position,0.4f);
            }
        }
    }
}
