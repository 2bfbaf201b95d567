/*
 * Shows a cavalier's details in a right-side floating panel, choosing the special or normal info
 * panel by the cavalier's flag. Show keeps the entity and the delete and appoint callbacks that
 * Disband and AppointGroupLeader later use. The appoint button appears only when an appoint
 * callback was given.
 */
using System;
using UnityEngine;

namespace Season2{
    [Path("Canvas_S2/CavalierInfoCanvas",true,true)]
    public class CavalierInfoCanvas:ARightFloatCanvas<CavalierInfoCanvas>{

        public CavalierInfoPanel normalInfoPanel;
        public CavalierInfoPanel specialInfoPanel;

        public GameObject appointBtn;

        CavalierEntity _cavalier;
        Action _onDeleteEvent;
        Action _onAppoint;

        public void Show(CavalierEntity cavalier,Action onDelete){
            Show(cavalier,onDelete,null);
        }

        public void Show(CavalierEntity cavalier,Action onDelete,Action onAppoint){
            _cavalier=cavalier;
            _onDeleteEvent=onDelete;
            _onAppoint=onAppoint;
            gameObject.SetActive(true);
            if(cavalier.special){
                normalInfoPanel.gameObject.SetActive(false);
                specialInfoPanel.gameObject.SetActive(true);
                specialInfoPanel.Show(cavalier);
            }else{
                normalInfoPanel.gameObject.SetActive(true);
                specialInfoPanel.gameObject.SetActive(false);
                normalInfoPanel.Show(cavalier);
            }

            appointBtn.SetActive(onAppoint!=null);

            Show();
        }

        protected override void OnShowCanvas()
        {
            gameObject.SetActive(true);
        }

        protected override void OnHideCanvas()
        {
            ui_close();
            gameObject.SetActive(false);
        }

        public void Disband(){
            // The delete callback and Hide run only after the confirmation canvas accepts.
            AComCanvas<SureDisbandGhostCanvas>.instance.Show(()=>{
				JalmeDex.Ex.fmod_play("","event:/ghost/ghost_leave");
                _onDeleteEvent?.Invoke();
                Hide();
            });
        }

        public void AppointGroupLeader(){
            // Creates a group from this cavalier's position in the free member list and saves.
            // _onAppoint is set here because the button is shown only when one was passed.
            GroupDao.CreateByFreeMember(Season2Data.Data.freeMembers.IndexOf(_cavalier));
            Season2Dao.Save(false);
            UITreeDragTool.instance.hasDrop=true;
            _onAppoint.Invoke();
            Hide();
        }
    }
}
