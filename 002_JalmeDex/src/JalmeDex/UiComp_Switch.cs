/*
 * Shows one of two buttons from an on/off int stored in PlayerPrefs under _keyInSave, and uses
 * _initOn when nothing is stored.
 */
using UnityEngine;
using CommonCode;
using UnityEngine.UI;
using UnityEngine.Events;

namespace JalmeDex 
{
  public class UiComp_Switch : MonoBehaviour
  {
    [SerializeField]
    private string _keyInSave;
    [SerializeField]
    private bool _initOn = true;
    [SerializeField]
    private RectTransform _btnOn;
    [SerializeField]
    private RectTransform _btnOff;
    [SerializeField]
    private UnityEvent _evtOn;
    [SerializeField]
    private UnityEvent _evtOff;

    private void Awake() 
    {
      if (_keyInSave.isNull())
      {
        throw new UnityException("no save key");
      }
      refresh();
    }

    private void refresh()
    {
      if (PlayerPrefs.GetInt(_keyInSave, _initOn ? 1 : 0) == 1)
      {
        _btnOn.gameObject.to(true);
        _btnOff.gameObject.to(false);
      }
      else
      {
        _btnOn.gameObject.to(false);
        _btnOff.gameObject.to(true);
      }
    }

    public void ui_btnOn()
    {
      // Clicking the button shown in the on state stores 0, so refresh swaps to the off button
      // before _evtOn fires. ui_btnOff mirrors this with 1.
      PlayerPrefs.SetInt(_keyInSave, 0);
      refresh();
      _evtOn.Invoke();
    }

    public void ui_btnOff()
    {
      PlayerPrefs.SetInt(_keyInSave, 1);
      refresh();
      _evtOff.Invoke();
    }
  }
}
