/*
 * Runs the account section of the settings screen. Each time the panel is enabled, it resets its
 * subpanels, shows or hides buttons based on the current version type, and fills ten save-slot
 * rows from the server save list. Button handlers open flows for binding or switching accounts
 * (email or third-party channel), deleting or unbinding the account, changing server zone, getting
 * an account code and logging out. Most exits follow one sequence: lock the screen, turn autosave
 * off, log out, wipe PlayerPrefs, then reload the game at a save slot. Email switching chains a
 * bind-state callback, an account check, a slot picker, an optional save, a logout and a new
 * login.
 */
using CommonCode;
using DataNet;
using Shimmer;
using BRIVERA;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace JalmeDex
{
    public class Ui_Settings_Account : MonoBehaviour
    {
        #region Inspector赋值
        /// <summary>
        /// Inline email login subpanel; InitUI hides it, and OpenEmailLogin shows it only for
        /// binding, not switching.
        /// </summary>
        [SerializeField] GameObject _ui_mailLogin;
        /// <summary>
        /// Password-change subpanel; InitUI hides it, and the ChangePSW account result shows it.
        /// </summary>
        [SerializeField] GameObject _ui_pswChange;
        [SerializeField] Text _text_mail;
        [SerializeField] Image _image_mail;
        [SerializeField] Ui_Settings_Mail_Login _mailManager;
        [SerializeField] Ui_Settings_AccountRepeat _repeatManager;
        [SerializeField] Ui_Settings_Psw_Change _pswChangeManager;
        /// <summary>
        /// Template row for save slots; showPanelSaveSlots clones it under its own parent and hides
        /// it again after filling.
        /// </summary>
        [SerializeField] Ui_Settings_SaveSlot _saveSlotItem;
        [SerializeField] GameObject _btnAccountTransfer;
        [SerializeField] GameObject _btnChangeServer;
        [SerializeField] GameObject _btnGetAccountCode;
        [SerializeField] GameObject _btnUnbindAccount;
        [SerializeField] GameObject _btnDelAccount;
        [SerializeField] GameObject _btnLogout; //登出按钮
        /// <summary>
        /// refreshUI paints the mail image with color_yellow whenever that image is visible.
        /// </summary>
        [SerializeField] Color32 color_yellow = new Color32( 143, 91, 36, 255 );
        [SerializeField] Color32 color_blue = new Color32( 15, 84, 152, 255 );
        #endregion
        //界面列表缓存
        List<Ui_Settings_SaveSlot> _saveSlotList = new List<Ui_Settings_SaveSlot>();

        /// <summary>
        /// Runs on every activation, so the logout check and the full InitUI pass repeat each time
        /// the panel reopens. Nothing in this class sets the logout button active, so these lines
        /// can only hide it.
        /// </summary>
        void OnEnable()
        {
            // Reads the version from Vals_Version.Inst, while the rest of the class reads
            // Vals.Inst._versionType.
            if ( !Ex_DataNetOp._rIsEmailLogin || Vals_Version.Inst._versionType._curVersion == versionType.CN_TapTap )
                _btnLogout.SetActive( false );

            InitUI();
        }
    
        #region UI事件
        /// <summary>
        /// Handles the mail/account button; OpenGuideLogin also calls it. With version type None,
        /// it opens the account-code binding panel instead of the account-change dialog. Otherwise
        /// it opens the dialog with false as its first argument and reacts to the returned result
        /// and channel. Bind and Switch go through email or a third-party login, ChangePSW opens
        /// the password panel, and every other result is ignored.
        /// </summary>
        public void OnBtn_Mail()
        {
            if ( Vals.Inst._versionType._curVersion == versionType.None )
            {
                OnBtnBindAccountCode();
                return;
            }

            // glbInst creates the loaded dialog prefab; initUI on it receives the callback that
            // gets the result type and chosen channel.
            Glb.glbInst( Vals.Inst._ui_refs._uiAccountChange.loaded ).GetComponent<Ui_Account_Change>().initUI( false, ( AccountRes resType, ChannelType channel ) =>
            {
                switch ( resType )
                {
                    case AccountRes.Bind:
                        {
                            // Email binding uses this panel's own mail subpanel; any other channel
                            // goes through the third-party Login call with a result callback and a
                            // failure callback.
                            if ( channel == ChannelType.Email )
                                OpenEmailLogin();
                            else
                            {
                                BRIVERA.FENNERA_Login.Login( channel, ( res ) =>
                                {
                                    // Result 0 refreshes the bound account list and then shows the
                                    // success tip. A result of 5001 shows no tip at all. Any other
                                    // nonzero result shows the logged-in-but-bind-failed tip.
                                    if ( res == 0 )
                                    {
                                        BRIVERA.FENNERA_Login.refreshAccountList();
                                        Ex.showTip( CommonCode.Ex.local( "tip_bind_success" ), default( Color ), true );
                                    }
                                    else if ( res != 5001 )
                                    {
                                        Ex.showTip( CommonCode.Ex.local( "tip_accountLogin_success_bind_fail" ), Color.yellow, true );
                                    }
                                }, () =>
                                {
                                    // This second callback covers the login itself failing, which
                                    // is separate from a nonzero bind result.
                                    Ex.showTip( CommonCode.Ex.local( "tip_accountLogin_fail" ), Color.yellow, true );
                                } );
                            }
                        }
                        break;
                    case AccountRes.Switch:
                        {
                            // Email switching opens the separate mail-change dialog by passing
                            // isChange true, instead of the inline subpanel.
                            if ( channel == ChannelType.Email )
                                OpenEmailLogin( true );
                            else
                            {
                                BRIVERA.FENNERA_Login.SwitchAccount( channel, ( res ) =>
                                {
                                    // Unlike binding, a successful switch only refreshes the
                                    // account list and shows no tip.
                                    if ( res == 0 )
                                        BRIVERA.FENNERA_Login.refreshAccountList();
                                    else if ( res != 5001 )
                                    {
                                        Ex.showTip( CommonCode.Ex.local( "tip_accountLogin_success_bind_fail" ), Color.yellow, true );
                                    }
                                }, () =>
                                {
                                    Ex.showTip( CommonCode.Ex.local( "tip_accountLogin_fail" ), Color.yellow, true );
                                } );
                            }
                        }
                        break;
                    case AccountRes.ChangePSW:
                        {
                            // The subpanel is shown before InitUI runs; passing null means this
                            // class gets no callback when the password change finishes.
                            Ex_GameObject.to( _ui_pswChange, true );
                            _pswChangeManager.InitUI( null );
                        }
                        break;
                    case AccountRes.Close:
                        break;  //关闭界面不做任何处理
                    // The remaining results, including BindSuccess and BindFail, reach the
                    // callback but trigger no action here.
                    case AccountRes.BindSuccess:
                        break;
                    case AccountRes.Unbound:
                        break;
                    case AccountRes.BindFail:
                        break;
                    default:
                        break;
                }
            } );
        }

        /// <summary>
        /// Recomputes every version-dependent control and then reloads the save slots; InitUI and a
        /// successful email bind call it. Example: with version None, Change Server shows while Get
        /// Account Code and Delete Account hide. With any other version, Change Server hides,
        /// Delete Account shows, and Get Account Code shows unless _banGetAccountCode is set.
        /// </summary>
        void refreshUI()
        {
            // Both TapTap version types hide the mail image, so its text and colour are set only
            // for the other versions.
            if ( Vals.Inst._versionType._curVersion == versionType.CN_TapTap || Vals.Inst._versionType._curVersion == versionType.GB_TapTap )
            {
                _image_mail.gameObject.SetActive( false );
            }
            else
            {
                _image_mail.gameObject.SetActive( true );

                CommonCode.Ex.textSetLocal( _text_mail, "ui_setting_account_btn", LangPack.rFontL );
                _image_mail.color = color_yellow;
            }
            _btnChangeServer.gameObject.SetActive( Vals.Inst._versionType._curVersion == versionType.None );
            _btnGetAccountCode.gameObject.SetActive( Vals.Inst._versionType._curVersion != versionType.None && !Vals_Version.Inst._versionSwitch._banGetAccountCode );

            _btnDelAccount.SetActive( Vals.Inst._versionType._curVersion != versionType.None );

            // The unbind button is hidden on every refresh, whatever the version.
            _btnUnbindAccount.gameObject.SetActive( false );

            // Called without an argument, so forceRefresh is false.
            showPanelSaveSlots();
        }
        #endregion


        #region 角色信息
        /// <summary>
        /// Requests the save info list, passing forceRefresh through, and lays out exactly ten rows
        /// in the success callback. Rows are cloned from the template when first needed and kept in
        /// _saveSlotList, so later calls reuse them and the list stops growing at ten. Each row
        /// takes one of three looks: the slot in use, filled from local Game_SaveLoad values; an
        /// occupied slot, filled from its SaveInfo; or an empty slot offering a create button.
        /// </summary>
        public void showPanelSaveSlots( bool forceRefresh = false )
        {
            Ex_DataNetOp.getSaveInfoList( forceRefresh, resList =>
            {
                // The template is activated before cloning so every clone starts active; it is
                // hidden again after the loop.
                _saveSlotItem.gameObject.SetActive( true );

                for ( int i = 0; i < 10; i++ )
                {
                    // Example: on the first call the list is empty, so each i from 0 to 9
                    // instantiates a clone. On later calls Count is already 10 and nothing new is
                    // created.
                    if ( _saveSlotList.Count <= i )
                    {
                        var cloneItem = GameObject.Instantiate( _saveSlotItem, _saveSlotItem.transform.parent );
                        _saveSlotList.Add( cloneItem );
                    }

                    // resList is read by slot position for indexes 0 to 9, and a null entry marks
                    // an empty slot.
                    SaveInfo info = resList[ i ];
                    Ui_Settings_SaveSlot item = _saveSlotList[ i ];

                    // slotIndex tells the row which save slot its buttons act on.
                    item.slotIndex = i;
                    // The slot in use reads the role name, level and season from Game_SaveLoad
                    // instead of info. It shows the selected hint and hides the select, create and
                    // delete buttons.
                    if ( i == Game_SaveLoad.rwNetSaveSlot )
                    {
                        Ex_GameObject.to( item._nickname.gameObject, true );
                        Ex_GameObject.to( item._lv.gameObject, true );
                        Ex_GameObject.to( item._hintSel, true );
                        Ex_GameObject.to( item._hintBlank, false );
                        Ex_GameObject.to( item._btnSel, false );
                        Ex_GameObject.to( item._btnCreate, false );
                        Ex_GameObject.to( item._btnDel, false );

                        // A season number of 0 or less hides the tag and leaves its text as it
                        // was.
                        if ( Game_SaveLoad.rwCreateRoleSeasonNumber > 0)
                            Ex.textSet(item._sesaonNum , "S" + Game_SaveLoad.rwCreateRoleSeasonNumber.ToString());
                        item._seasonTag.gameObject.SetActive(Game_SaveLoad.rwCreateRoleSeasonNumber > 0);
                        // A row created in the current season gets the season palette; any other
                        // season number gets the normal palette. Example: if the current season is
                        // 3, a role from season 3 uses the season colours and a role from season 2
                        // uses the normal ones.
                        if (Game_SaveLoad.rwCreateRoleSeasonNumber != ( int )Vals.Inst._exVals._seasonNumber)
                        {
                            item._bg.color = item._bgColor;
                            item._nickname.color = item._nicknameColor;
                            item._lv.GetComponent<Outline>().effectColor = item._lvOutLineColor;
                            item._btnSel.GetComponent<Image>().color = item._btnSelColor;

                            item._seasonTag.color = item._tagColor;
                            item._sesaonNum.color = item._tagTextColor;
                        }
                        else
                        {
                            item._bg.color = item._SeasonBgColor;
                            item._nickname.color = item._seasonNicknameColor;
                            item._lv.GetComponent<Outline>().effectColor = item._seasonLvOutLineColor;
                            item._btnSel.GetComponent<Image>().color = item._seasonBtnSelColor;

                            item._seasonTag.color = item._seasonTagColor;
                            item._sesaonNum.color = item._seasonTagTextColor;
                        }
                        Ex.textSet(item._nickname, Game_SaveLoad.rwRoleName);
                        // This row uses rIsRoleLvFull to decide on the LvMax label, whereas other
                        // occupied rows compare their level against getPlayerMaxLv.
                        Ex.textSet( item._lv, Game_SaveLoad.rIsRoleLvFull ? "LvMax" : "Lv" + Game_SaveLoad.rwRoleLv );
                    }
                    else
                    {
                        // An occupied slot that is not in use offers select and delete and hides
                        // create and both hints.
                        if ( info != null )
                        {
                            Ex_GameObject.to(item._nickname.gameObject, true);
                            Ex_GameObject.to(item._lv.gameObject, true);
                            Ex_GameObject.to( item._hintSel, false );
                            Ex_GameObject.to( item._hintBlank, false );
                            Ex_GameObject.to( item._btnSel, true );
                            Ex_GameObject.to( item._btnCreate, false );
                            Ex_GameObject.to( item._btnDel, true );

                            if (info._createSeasonNum > 0)
                                Ex.textSet(item._sesaonNum, "S" + info._createSeasonNum.ToString());
                            item._seasonTag.gameObject.SetActive(info._createSeasonNum > 0);
                            if (info._createSeasonNum != ( int )Vals.Inst._exVals._seasonNumber)
                            {
                                item._bg.color = item._bgColor;
                                item._nickname.color = item._nicknameColor;
                                item._lv.GetComponent<Outline>().effectColor = item._lvOutLineColor;
                                item._btnSel.GetComponent<Image>().color = item._btnSelColor;

                                item._seasonTag.color = item._tagColor;
                                item._sesaonNum.color = item._tagTextColor;
                            }
                            else
                            {
                                item._bg.color = item._SeasonBgColor;
                                item._nickname.color = item._seasonNicknameColor;
                                item._lv.GetComponent<Outline>().effectColor = item._seasonLvOutLineColor;
                                item._btnSel.GetComponent<Image>().color = item._seasonBtnSelColor;

                                item._seasonTag.color = item._seasonTagColor;
                                item._sesaonNum.color = item._seasonTagTextColor;
                            }

                            // A null or empty user name falls back to Player before the text goes
                            // through Lang_Sensitive.getSafeStr.
                            Ex.textSet( item._nickname, Lang_Sensitive.getSafeStr( Ex.isNotNull(info._userName)? info._userName:"Player") );
                            // Example: if getPlayerMaxLv returned 60, a level of 60 or higher
                            // would show LvMax and 59 would show Lv59.
                            Ex.textSet( item._lv, info._lv >= Vals.Inst.getPlayerMaxLv() ? "LvMax" : "Lv" + info._lv );
                        }
                        else
                        {
                            // An empty slot hides the name and level and shows the blank hint and
                            // create button. It also resets every colour to the normal palette,
                            // because a reused row may still hold season colours from an earlier
                            // fill.
                            Ex_GameObject.to(item._nickname.gameObject , false);
                            Ex_GameObject.to(item._lv.gameObject, false);
                            Ex_GameObject.to( item._hintSel, false );
                            Ex_GameObject.to( item._hintBlank, true );
                            Ex_GameObject.to( item._btnSel, false );
                            Ex_GameObject.to( item._btnCreate, true );
                            Ex_GameObject.to( item._btnDel, false );
                            item._bg.color = item._bgColor;
                            item._nickname.color = item._nicknameColor;
                            item._lv.GetComponent<Outline>().effectColor = item._lvOutLineColor;
                            item._btnSel.GetComponent<Image>().color = item._btnSelColor;

                            item._seasonTag.color = item._tagColor;
                            item._sesaonNum.color = item._tagTextColor;
                            item._seasonTag.gameObject.SetActive(false);
                        }
                    }
                }

                //data load done
                _saveSlotItem.gameObject.SetActive( false );
            }, () =>
            {
                // fail prevent
            } );
        }
        #endregion

        #region Email账号
        /// <summary>
        /// Builds one bind-state callback and passes it either to the mail-change dialog (isChange
        /// true) or to the inline mail-login subpanel. The string array's first two entries go on
        /// to SystemLogin or, through TrySignIn, to CheckAccount.
        /// </summary>
        void OpenEmailLogin( bool isChange = false )
        {
            Action<AccountBindState, string[]> ac = ( state, strs ) =>
            {
                Debug.Log( "_mask close" );
                switch ( state )
                {
                    case AccountBindState.Success:
                        //成功
                        Ex.showTip(CommonCode.Ex.local("tip_bind_success"));
                        // A system login starts only when the current session is not an email
                        // login; it stores strs as the system account and flushes PlayerPrefs to
                        // disk before calling SystemLogin with empty callbacks.
                        if ( !Ex_DataNetOp._rIsEmailLogin )
                        {
                            Ex_DataNetOp._rwSystemAccount = strs;
                            PlayerPrefs.Save();
                            Ex_DataNetOp.SystemLogin( strs[ 0 ], strs[ 1 ], () => { }, ( result ) => { } );
                        }
                        // The refresh runs right away and does not wait for SystemLogin to finish.
                        refreshUI();
                        break;
                    case AccountBindState.MultBind:
                        Ex.showTip(CommonCode.Ex.local("tip_bind_multBind"));
                        break;
                    case AccountBindState.TrySignIn:
                        // TrySignIn passes the strings to the account check and switch flow.
                        TrySignIn( strs );
                        break;
                    case AccountBindState.Fail:
                        //失败 默认ui处理
                        break;
                    default:
                        break;
                }
            };
            if ( isChange )
            {
                GameObject u = Glb.glbInst( Vals.Inst._ui_refs._uiAccountChangeMail.loaded );
                Ui_Settings_Mail_Change script = u.GetComponent<Ui_Settings_Mail_Change>();
                script.InitUI( ac );
            }
            else
            {
                CommonCode.Ex_GameObject.to( _ui_mailLogin, true );
                _mailManager.InitUI( ac );
            }


        }

        /// <summary>
        /// Locks the screen while CheckAccount runs and unlocks it first thing in the callback, so
        /// every result leaves the screen usable. Result 0 opens the account-switch picker with the
        /// returned levels. Choosing an id calls ChangeAccountLogin with needSave true, so the
        /// current game is saved before the switch. Any result other than 0, 5 and 6 shows the
        /// generic check-failed tip.
        /// </summary>
        void TrySignIn( string[] strs )
        {
            Game_GlbFunc.screenLock( CommonCode.Ex.local( "ui_msg_account_check" ) );
            Ex_DataNetOp.CheckAccount( strs[ 0 ], strs[ 1 ], ( result, levels ) =>
            {
                Game_GlbFunc.screenLock( "", false );
                switch ( result )
                {
                    case 0:
                        Glb.glbInst( Vals.Inst._ui_refs._uiAccountSwitch.loaded ).GetComponent<Ui_Settings_AccountSwitch>().InitUI( levels, ( id ) =>
                        {
                            ChangeAccountLogin( strs, id, true );
                        }, null );
                        break;
                    case 6:    //密码错误
                        Ex.showTip(CommonCode.Ex.local("tip_error_psw"));
                        break;
                    case 5:    //账号不存在
                        Ex.showTip(CommonCode.Ex.local("tip_login_fail_accountNotExist"));
                        break;
                    default:
                        Ex.showTip(CommonCode.Ex.local("tip_account_check_fail"));
                        break;
                }
            } );
        }

        /// <summary>
        /// Switches to another account in save slot id: it logs out, then loginNewAccount logs in
        /// with strs. With needSave, a save runs first. If the save succeeds, the switch follows
        /// directly; if it fails, a message box appears and its confirm still runs doSwitch, so the
        /// switch can go ahead unsaved. The retry from loginNewAccount calls this without needSave.
        /// </summary>
        void ChangeAccountLogin( string[] strs, int id, bool needSave = false )
        {
            Action doSwitch = () =>
            {
                Game_GlbFunc.screenLock( CommonCode.Ex.local( "ui_msg_account_change" ) );
                Ex_DataNetOp.logOut( () =>
                {
                    // The cheat check stops and autosave turns off only after logout succeeds; if
                    // logout fails, both are left as they were except that autosave is set back
                    // on.
                    Ex_CheatCheck.Inst.stopCheck();
                    CommonCode.SaveLoad._allowAutoSave = false;
                    loginNewAccount( strs, id );
                }, ( result ) =>
                {
                    Game_GlbFunc.screenLock( "", false );
                    Ex.showTip(CommonCode.Ex.local("tip_net_failed"));
                    CommonCode.SaveLoad._allowAutoSave = true;
                } );

            };
            if (needSave)
            {
                Action doWhileSaveFail = () => {
                    Game_ExFunc.popMsgBox("hint", "ui_accountSwitch_saveFail", "ok", false,() => {
                        doSwitch();
                    });
                };
                // The screen stays locked during the save and is unlocked in both outcomes before
                // the next step.
                Game_GlbFunc.screenLock(CommonCode.Ex.local("ui_accountSwitch_waitSave"));
                Game_SaveLoad.save( true, () =>
                {
                    Game_GlbFunc.screenLock("", false);
                    doSwitch();
                }, () =>
                {
                    Game_GlbFunc.screenLock("", false);
                    doWhileSaveFail();

                } );
            }
            else
            {
                doSwitch();
            }
            
        }

        /// <summary>
        /// Logs in with strs. On success it clears the local save in the net slot, deletes
        /// PlayerPrefs through the cheat-check helper, stores strs as the system account, records
        /// the new local account name and key, turns autosave off and reloads into slot id. The
        /// wipe runs before those account values are assigned.
        /// </summary>
        void loginNewAccount( string[] strs, int id )
        {
            //设置全局变量中的 account
            Ex_DataNetOp.SystemLogin( strs[ 0 ], strs[ 1 ], () =>
            {
                Game_GlbFunc.screenLock( "", false );
                //删除将要占用存档位的数据
                Game_SaveLoad.clearSave( Game_SaveLoad.rwNetSaveSlot );
                Ex_CheatCheck.Inst.playerPrefsDeleteAll();
                Ex_DataNetOp._rwSystemAccount = strs;

                //清楚本地操作记录，保证下次登录会判定首次进入不做操作记录的提示
                Game_SaveLoad.rLocalAccountId = DataNet.DataNetManager.localAccountName;
                Game_SaveLoad.rLocalAccountPkey = DataNet.DataNetManager.accountPKey;

                CommonCode.SaveLoad._allowAutoSave = false;
                Game_GlbFunc.reloadGame( id );
            }, ( result ) =>
            {
                Game_GlbFunc.screenLock( "", false );
                // Most failures reload the game into the current net slot. Code 9 offers a retry
                // without saving or a reload. Code 8 shows the ban tip and turns autosave back on
                // without reloading; it is the only result that neither reloads nor offers a
                // reload.
                switch ( result )
                {
                    case 6:    //密码错误
                        Ex.showTip(CommonCode.Ex.local("tip_error_psw"));
                        Game_GlbFunc.reloadGame( Game_SaveLoad.rwNetSaveSlot );
                        break;
                    case 9:   //用户未创建过角色
                        Game_GlbFunc.errorCodeMsgBox( result, "retry", false, () =>
                        {
                            //重试
                            ChangeAccountLogin( strs, id );
                        }, () =>
                        {
                            //重启游戏
                            Game_GlbFunc.reloadGame( Game_SaveLoad.rwNetSaveSlot );
                        } );

                        break;
                    case 1: //服务切换失败
                    case 2: //请求超时
                        Ex.showTip(CommonCode.Ex.local("tip_net_fail_reload"));
                        Game_GlbFunc.reloadGame( Game_SaveLoad.rwNetSaveSlot );
                        break;
                    case 8:
                        //禁用登录
                        Ex_DataNetOp.ShowAccountBanTip( strs[ 0 ], strs[ 1 ], id );
                        CommonCode.SaveLoad._allowAutoSave = true;
                        break;
                    default:
                        Ex.showTip(CommonCode.Ex.local("tip_account_change_fail"));
                        Game_GlbFunc.reloadGame( Game_SaveLoad.rwNetSaveSlot );
                        break;
                }
            } );
        }

        #endregion

        /// <summary>
        /// After a yes confirmation, asks the server to delete every bound account. On success it
        /// logs each RAccountList entry as platform =&gt; name in one comma-joined string; for
        /// example, two entries give "A =&gt; a,B =&gt; b,". It then turns autosave off, logs out,
        /// wipes PlayerPrefs and reloads at slot 0. Any failure unlocks the screen and shows the
        /// network tip.
        /// </summary>
        public void OnBtnDeleteAccount()
        {
            Game_ExFunc.popMsgBox( "hint", CommonCode.Ex.local( "ui_msgBox_deleteAccount" ), "yes", false ,() => {
                GlobalAccountDao.DelAllBindAccount((result)=> {
                    if (result == SystemCode.SUCCESS)
                    {
                        string accs = "";
                        foreach (var item in FENNERA_Login.RAccountList)
                        {
                            accs += item.platform + " => " + item.accountName + ",";
                        }
                        Ex_DataNetOp.SendGameLog(LogTag.Action, "删除账号", accs);
                        //清空
                        Game_GlbFunc.screenLock(Ex.local(""));

                        CommonCode.SaveLoad._allowAutoSave = false;
                        Ex_DataNetOp.logOut(() =>
                        {
                            Game_GlbFunc.screenLock("", false);
                            //清除本地数据
                            Game_GlbFunc.PlayerPrefsDeleteAll();
                            PlayerPrefs.Save();
                            Game_GlbFunc.reloadGame(0);
                        }, (r) =>
                        {
                            Game_GlbFunc.screenLock("", false);
                            Ex.showTip(CommonCode.Ex.local("tip_net_failed"));
                        });
                    }
                    else
                    {
                        Game_GlbFunc.screenLock("", false);
                        Ex.showTip(CommonCode.Ex.local("tip_net_failed"));

                    }
       
                });
            }, null, 10, TextAnchor.UpperCenter );
        }

        /// <summary>
        /// Opens the region selector, and a None selection does nothing. After confirmation,
        /// PlayerPrefs are wiped and saved before SetLastSeverZone stores the chosen zone, so the
        /// wipe cannot clear it. The game then reloads into the current net slot.
        /// </summary>
        public void OnBtnChangeServer()
        {
            // The lambda parameter has the same name as its enum type; in the check below,
            // eServerZoneType.None still resolves to the enum member.
            Action<eServerZoneType> selectCallback = (eServerZoneType) =>
            {
                if (eServerZoneType == eServerZoneType.None)
                    return;

                Game_ExFunc.popMsgBox("hint", "ui_msgBox_changeServerMsg", CommonCode.Ex.strColor("#9F182FFF"), "ui_guide_btn_cfm", false, () =>
                {
                    //清除本地数据
                    Game_GlbFunc.PlayerPrefsDeleteAll();
                    PlayerPrefs.Save();
                    Game_SaveLoad.SetLastSeverZone(eServerZoneType);

                    Game_GlbFunc.reloadGame(Game_SaveLoad.rwNetSaveSlot);
                });
            };

            UIManager.I.Open<Ui_RegionSelector>(selectCallback);
        }

        /// <summary>
        /// After confirmation, unbinds the Steam account using the id from the login layer. On
        /// success it wipes PlayerPrefs and reloads at slot 0; on failure it unlocks the screen and
        /// shows the unbind-failed tip.
        /// </summary>
        public void OnBtnUnbindSteamAccount()
        {
            Game_ExFunc.popMsgBox(
                "hint",
                "ui_msgBox_unbindSteam",
                CommonCode.Ex.strColor("#9F182FFF"),
                "ui_guide_btn_cfm",
                false,
                () =>
                {
                    Game_GlbFunc.screenLock("");
                    Ex_DataNetOp.unbindThirdAccount(FENNERA_Login.GetAccountID(ChannelType.Steam), ChannelType.Steam.ToString(), () =>
                    {
                        Game_GlbFunc.screenLock("", false);
                        //清除本地数据
                        Game_GlbFunc.PlayerPrefsDeleteAll();
                        PlayerPrefs.Save();
                        Game_GlbFunc.reloadGame(0);
                    }, ( r ) =>
                    {
                        Game_GlbFunc.screenLock("", false);
                        Ex.showTip(CommonCode.Ex.local("tip_account_unbind_fail"));
                    } );
                }
                );
        }

        /// <summary>
        /// 绑定账户账号
        /// </summary>
        public void OnBtnBindAccountCode()
        {
            UIManager.I.Open<Ui_BindAccountCode>();
        }

        /// <summary>
        /// 获取账户账号
        /// </summary>
        public void OnBtnGetAccountCode()
        {
            // If GetAccountID for Steam returns anything other than "X", the binding-completed tip
            // shows and no code is requested.
            if(FENNERA_Login.GetAccountID(ChannelType.Steam)!="X")
            {
                Ex.showTip(CommonCode.Ex.local("hint_steamBindingCompleted"), Color.red, true);
                return;
            }
            Game_GlbFunc.screenLock("");
            // First asks how many codes remain. A count of zero or less ends with the no-times
            // tip; otherwise the count is formatted into the confirm box.
            GlobalAccountDao.GetAccountCodeNum((result,times) =>
            {
                Game_GlbFunc.screenLock("", false);
                if (result == SystemCode.SUCCESS)
                {
                    if(times<=0)
                        Ex.showTip(CommonCode.Ex.local("hint_getAccountCode_noTimes"), Color.red, true);
                    else
                    {
                        Game_ExFunc.popMsgBox("hint", string.Format(CommonCode.Ex.local("ui_msgBox_hintOpenGetAccountCode"), times), CommonCode.Ex.strColor("#1E8136FF"), "ui_guide_btn_cfm", false, () =>
                        {
                            // The request is sent only when isLocked, keyed by getAccountCodeLock
                            // with 0.5f, returns false.
                            if (!CommonCode.Ex.isLocked("getAccountCodeLock", 0.5f))
                            {
                                Game_GlbFunc.screenLock("");
                                GlobalAccountDao.GetAccountCode((code, msg) =>
                                {
                                    Game_GlbFunc.screenLock("", false);
                                    // Code 4000 shows the same no-times tip as the earlier count
                                    // check, and any other failure shows the network tip.
                                    if (code == SystemCode.SUCCESS)
                                    {
                                        UIManager.I.Open<Ui_GetAccountCode>(msg);
                                    }
                                    else if (code == 4000)
                                    {
                                        Ex.showTip(CommonCode.Ex.local("hint_getAccountCode_noTimes"), Color.red, true);
                                    }
                                    else
                                    {
                                        Ex.showTip(CommonCode.Ex.local("tip_net_failed"), Color.red, true);
                                    }
                                });
                            }
                        });
                    }
                       
                }
                else
                    Ex.showTip(CommonCode.Ex.local("tip_net_failed"), Color.red, true);
            });
        }

        /// <summary>
        /// 登出
        /// </summary>
        public void OnBtn_Logout()
        {
            // After confirmation, email logins save first and other logins log out directly. If
            // the save fails, a second box asks before logging out anyway. A successful logout
            // wipes PlayerPrefs and reloads at slot 0, while a failed one only unlocks the screen
            // and shows the network tip.
            Game_ExFunc.popMsgBox("hint", "ui_msgBox_msg_LogoutConfirm", "ok", false,
            () => {
                Action doLogOut = () => {
                    Game_GlbFunc.screenLock(Ex.local("ui_screenMsg_logout"));
                    // Autosave is turned off before the logout request and is not set again in
                    // either outcome here.
                    CommonCode.SaveLoad._allowAutoSave = false;
                    Ex_DataNetOp.logOut(() =>
                    {
                        Game_GlbFunc.screenLock("", false);
                        Ex.showTip(CommonCode.Ex.local("tip_logout_success_restart"));
                        //清除本地数据
                        Game_GlbFunc.PlayerPrefsDeleteAll();
                        PlayerPrefs.Save();
                        Game_GlbFunc.reloadGame(0);
                    }, (result) =>
                    {
                        Game_GlbFunc.screenLock("", false);
                        Ex.showTip(CommonCode.Ex.local("tip_net_failed"));
                    });
                };
                if(Ex_DataNetOp._rIsEmailLogin)
                {
                    Action doWhileSaveFail = () => {
                        Game_ExFunc.popMsgBox("hint", "ui_logout_saveFail", "ok", false, () => {
                            doLogOut();
                        }, () =>
                        {

                        });
                    };
                    Game_GlbFunc.screenLock(CommonCode.Ex.local("ui_accountSwitch_waitSave"));
                    Game_SaveLoad.save(true, () =>
                    {
                        Game_GlbFunc.screenLock("", false);
                        doLogOut();
                    }, () =>
                    {
                        Game_GlbFunc.screenLock("", false);
                        doWhileSaveFail();

                    });
                }
                else
                {
                    doLogOut();
                }
            }     
            );
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void InitUI()
        {
            // Both subpanels are hidden so a reopened panel always starts on the main view.
            _ui_mailLogin.SetActive( false );
            _ui_pswChange.SetActive( false );

            // The transfer button follows the _enable flag from Vals_AccountTransfer data.
            _btnAccountTransfer.SetActive(Vals_AccountTransfer.Inst.rData._enable);

            refreshUI();
        }

        /// <summary>
        /// 停止某些动作
        /// </summary>
        public void StopAction()
        {

        }

        /// <summary>
        /// Builds a guide step pointing at the mail image. The target position is raised by 0.01
        /// units, and opArea pairs that position with Vector3(200, 70). When the player completes
        /// the step, it plays the click sound, runs OnBtn_Mail just as a click would, and marks
        /// _guide_login complete.
        /// </summary>
        public void OpenGuideLogin()
        {
            Vector3 pos = _image_mail.transform.position + Vector3.up * 0.01f;
            Vector3 area = new Vector3( 200, 70f );
            GuideInfos guideInfo = new GuideInfos( "ui_guide_msg_open_login" );
            guideInfo.posType = GuidePos.RightDown;
            guideInfo.opArea = new Vector3[] { pos, area };
            guideInfo.hintPos = new Vector3[] { pos };
            guideInfo.onOpSucc = ( eventData ) =>
            {
                Ex.fmod_play( "", Vals_Audio.Inst[ "onUiBtnClick" ], Vector3.zero );
                OnBtn_Mail();
                Game_SaveLoad.setGuideComplete( "_guide_login" );
            };
            Ui_Guide.showGuide( guideInfo );
        }

        public void BtnAcountTransfer()
        {
            // Hands the transfer flow entirely to Vals_AccountTransfer.
            Vals_AccountTransfer.Inst.ShowUi();
        }
    }
}
