/*
 * One option button of the event popup: Show writes the option text to every label and switches
 * between the active and inactive visuals, and Select reports this button to onSelectEvent, whose
 * owner reads index to learn which option was chosen.
 */
using CommonCode;
using JalmeDex;
using Sirenix.OdinInspector;
using System;
using UnityEngine;
using UnityEngine.UI;


namespace Season4
{
    public class EventPointSelBtt : MonoBehaviour
    {
        public Action<EventPointSelBtt> onSelectEvent;
        public GameObject activeRoot;
        public GameObject noActiveRoot;
        public int index;
        public Text[] labels;

        public void Show(string str, bool active)
        {
            foreach (var ele in labels)
            {
                ele.text = str;
            }
            if (active)
            {
                activeRoot.SetActive(true);
                noActiveRoot.SetActive(false);
            }
            else
            {
                activeRoot.SetActive(false);
                noActiveRoot.SetActive(true);
            }
        }

        public void Select()
        {
            if(onSelectEvent != null)
            {
                onSelectEvent(this);
            }
        }
    }
}
