/*
 * Shows a "+N" label and an icon for an IAP product while the accumulate-purchase activity is
 * running, refreshing each time the component is enabled.
 */
using CommonCode;
using DataNet;
using Shimmer;
using JalmeDex;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ui_accumulatedPayCost: MonoBehaviour
{
    [SerializeField] private Text _text;
    
    [SerializeField]private Image _icon;

    [HideInInspector]
    public string _iapId;
    
    void OnEnable()
    {
        Refresh();
    }
  
    public void Refresh()
    {
        if (Vals_GameActivity.Inst.isAccumulateIapStarting() && CommonCode.Ex.isNotNull(_iapId))
        { 
            float val = Purchaser.Instance.getPriceOfUSD(_iapId);
            // The USD price is rounded up, so 4.99 shows as "+5".
            CommonCode.Ex.textSet(_text,"+"+CommonCode.Ex.ceil(val).ToString());
            _icon.enabled = true;
        }
        else
        {
            _text.text = "";
            _icon.enabled = false;
        }
    }
}
