/*
 * Holds maintenance notices for several servers with one shared server time. Init copies that time
 * into each notice before the notice parses its dates. GetByServerName returns the first notice
 * whose server name matches exactly, or null.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DataNet
{
    [System.Serializable]
    public class AllMaintainMsgsEntity
    {
        public List<MaintainMsgEntity> list = new List<MaintainMsgEntity>();
        public string nowTime;
        public void Init(){
            foreach (var item in this.list)
            {
                item.nowTime = nowTime;
                item.Init();
            }
        }
        public MaintainMsgEntity GetByServerName(string serverName){
            foreach (var i in list)
            {
                if (i.serverName.Equals(serverName))
                {
                    return i;
                }
            }
            return null;
        }
    }
}
