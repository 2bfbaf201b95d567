/*
 * Builds a PC display-settings panel that reads the current resolution and display mode from a
 * ResolutionManager, shows them, and clones a template row for each available resolution. Clicking
 * a row moves the select state to that row, applies and saves the resolution, then calls
 * BtnResolutionList to close the list. The list's visibility is a toggled flag backed by an alpha
 * fade on _canvasGroup, and OnEnable resets the list to hidden at alpha 0. The fullscreen and
 * windowed buttons both go through BtnDisplayMode, which applies, shows and saves the mode.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using ResolutionSettings;
using UnityEngine;
using UnityEngine.UI;

public class UI_DefinitionDisplayPanel_PC : MonoBehaviour{
    
    [SerializeField]
    private CustomUiState _displayModeState = null;

    [SerializeField]
    private Text _curResolutionRatioText = null;

    [SerializeField]
    private GameObject _resolutionRatioItem = null;    

    [SerializeField]
    private Button _btnFullScreenToggle = null;

    [SerializeField]
    private Button _btnWindowingToggle = null;

    [SerializeField]
    private CanvasGroup _canvasGroup;

    

    
    /// <summary>
    /// Created in Start; BtnDisplayMode and the row click handlers use it, so they must not run
    /// before Start.
    /// </summary>
    private ResolutionManager _resolutionManager;
    private CustomUiState _curSelectItem;
    /// <summary>
    /// Handle of the running fade coroutine, kept so a new toggle can end it before starting the
    /// opposite fade.
    /// </summary>
    private IEnumerator _coAni;
    /// <summary>
    /// Whether the list is logically open; flipped on every BtnResolutionList call rather than when
    /// a fade finishes.
    /// </summary>
    private bool _isShowResolutionList = false;
    
    void OnEnable()
    {
        // Each enable starts with the list hidden and fully transparent, so the first toggle fades
        // in from 0.
        _canvasGroup.alpha = 0;
        _canvasGroup.gameObject.SetActive(false);
    }

    void Start()
    {
        _resolutionManager = new ResolutionManager();

        //分辨率
        var curResolution = _resolutionManager.GetCurrentResolution();
        
        //显示器模式
        var curDisplayMode = _resolutionManager.GetCurrentDisplayMode();
        // State names are the DisplayMode member names, so the state object must define one state
        // per mode.
        _displayModeState.Change(curDisplayMode.ToString());

        _curResolutionRatioText.textSet($"{curResolution.Width}*{curResolution.Height}");

        foreach (var resolution in _resolutionManager.GetAvailableResolutions())
        {
            // If no available resolution equals the current one, no row starts selected and
            // _curSelectItem stays null until a click.
            var isCurSelect = resolution.Equals(curResolution);
            // Clones share the template's parent so they land in the same list.
            var item = GameObject.Instantiate(_resolutionRatioItem, _resolutionRatioItem.transform.parent);
            item.uiText().textSet($"{resolution.Width}*{resolution.Height}");

            var uiState = item.GetComponent<CustomUiState>();

            if (isCurSelect)
            {
                _curSelectItem = uiState;
                _curSelectItem.Change("select");
            }
            else
            {
                uiState.Change("unselect");
            }


            // Each lambda captures its own loop iteration's uiState and resolution, so every row
            // applies its own size.
            item.transform.Find("bg").GetComponent<Button>().onClick.AddListener(() => {
                // Clicking the row that is already selected does nothing and leaves the list open.
                if(uiState == _curSelectItem)
                {
                    return;
                }

                if(_curSelectItem != null)
                {
                    _curSelectItem.Change("unselect");
                }
                _curSelectItem = uiState;

                _curSelectItem.Change("select");
                _resolutionManager.SetResolution(resolution.Width, resolution.Height);
                _curResolutionRatioText.textSet($"{resolution.Width}*{resolution.Height}");
                _resolutionManager.SaveSettings();
                // Toggles the list closed after a choice, since a row can only be clicked while
                // the list is shown.
                BtnResolutionList();
            });
        }

        _btnFullScreenToggle.onClick.AddListener(()=>
        {
            BtnDisplayMode(DisplayMode.Fullscreen);
        });

        _btnWindowingToggle.onClick.AddListener(()=>
        {
            BtnDisplayMode(DisplayMode.Windowed);
        });

        // The template is hidden only after cloning, because clones copy the template's active
        // state.
        _resolutionRatioItem.gameObject.SetActive(false);

    }
    //设置显示模式
    public void BtnDisplayMode(DisplayMode mode)
    {
        _resolutionManager.SetDisplayMode(mode);
        _displayModeState.Change(mode.ToString());
        _resolutionManager.SaveSettings();
    }

    public void BtnResolutionList()
    {
        _isShowResolutionList = !_isShowResolutionList;
        // Ending the previous fade first keeps two coroutines from writing alpha at once when the
        // list is toggled mid-fade.
        if(_coAni != null)
        {
            CommonCode.Glb.endCo(_coAni);
        }

        if(_isShowResolutionList)
        {
            _canvasGroup.gameObject.SetActive(true);
            // Fades from the current alpha rather than from 0, so reversing mid-fade continues
            // smoothly; each direction takes 0.5 s.
            _coAni = CommonCode.Ex.fromTo(_canvasGroup.alpha, 1, (val)=>{
                _canvasGroup.alpha = val;
            }, 0.5f);
        }
        else
        {
            _coAni = CommonCode.Ex.fromTo(_canvasGroup.alpha, 0, (val)=>{
                _canvasGroup.alpha = val;
            }, 0.5f, null, ()=>{
                // Deactivation waits for the fade-out to finish so the list stays visible while it
                // fades.
                _canvasGroup.gameObject.SetActive(false);
            });
        }
    }
}
