/*
 * Drives the Christmas damage-event panel from the damage activity config. Start runs once. It
 * builds a reward row for each shown damage tier, with an icon entry for each award item, resizes
 * the rules text box and prints the event dates. OnEnable runs on every activation. It checks the
 * server time against the event window, switches between the open view and the not-open view, and
 * when the event is open fills in the best score and the award count. The rules overlay is closed
 * on each enable and toggled by two buttons.
 */
using CommonCode;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace JalmeDex
{
    /// <summary>
    /// 圣诞节大冒险
    /// </summary>
    public class Ui_Christmas : MonoBehaviour
    {
        [SerializeField]
        private GameObject _startView;
        [SerializeField]
        private GameObject _notOpenView;
        [SerializeField]
        private GameObject _activityTime;
        [SerializeField]
        private Text _textActivityTime;
        [SerializeField]
        private Text _textAwardCount;
        [SerializeField]
        private Text _textScore;
        [SerializeField]
        private GameObject _rulesView;
        [SerializeField]
        private Text _timeText;

        [SerializeField]
        private Ui_Christmas_AwardItem _awardItem;
        [SerializeField]
        private Text _text_rulesMsg;

        private void Start()
        {
            _awardItem.gameObject.SetActive( false );
            var activityCfg    = Vals_GameActivity.Inst.rDamageActivitiesCfg;
            for( int i = 0; i < activityCfg._damageCfg.Length; i++ )
            {
                // Only tiers flagged _isShow get a row.
                if(activityCfg._damageCfg[i]._isShow)
                {
                    //显示
                    var item        = GameObject.Instantiate(_awardItem, _awardItem.transform.parent);
                    item.gameObject.SetActive( true );
                    CommonCode.Ex.textSet(item.text_title,
                        string.Format(CommonCode.Ex.local("ui_christmas_damage"), activityCfg.GetScoreStr(activityCfg._damageCfg[i]._damageCondition)));

                    // The row's own item entry is a template. It stays hidden and only its clones
                    // are shown.
                    item.item.SetActive( false );
                    for( int j = 0; j < activityCfg._damageCfg[i]._awardCfg.Length;j++ )
                    {
                        var awardCfg    = activityCfg._damageCfg[i]._awardCfg[ j ];
                        // Awards with no item id, or with no item prefab, are skipped and get no
                        // entry.
                        if(Ex.isNull(awardCfg._item) == false )
                        {
                            var consume   = Game_Item.getPfb(awardCfg._item );
                            if(consume!=null)
                            {
                                var itemShow        = GameObject.Instantiate( item.item, item.item.transform.parent );
                                itemShow.gameObject.SetActive( true );
                                itemShow.uiImage( "icon" ).sprite = consume.rIcon;
                                itemShow.uiText( "num" ).textSet( "x" + awardCfg._count.ToString() );
                                itemShow.uiText( "name" ).textSetLocal( consume.rGameName );
                            }    
                        }
                    }
                }
            }
            CommonCode.Ex.textSetLocal(_text_rulesMsg, "ui_christmas_rulesDesc",  CommonCode.LangPack.rFontS);
            // The parent box is resized to the text's preferred height so the whole rules text
            // fits.
            var rectRules_text_rulesMsg = _text_rulesMsg.transform.parent.GetComponent<RectTransform>();
            var size = rectRules_text_rulesMsg.sizeDelta;
            size.y = _text_rulesMsg.preferredHeight;
            rectRules_text_rulesMsg.sizeDelta = size;

            DateTime start = DateTime.Parse( activityCfg._startTime );
            DateTime end = DateTime.Parse( activityCfg._endTime );
            // The shown end date is the day before _endTime. For example, an end on the 1st of a
            // month shows the last day of the month before.
            end = end.AddDays( -1 );
            
            // Dates show as month.day with no zero padding and no year.
            string st = start.Month.ToString() + "." + start.Day.ToString();
            string et = end.Month.ToString() + "." + end.Day.ToString();
            CommonCode.Ex.textSet( _timeText, string.Format( CommonCode.Ex.local( "ui_newYearTime" ), st, et ),
                LangPack.rFontS );
            _timeText.MyBestFit();
        }
        private void OnEnable()
        {
            // The daily reset check runs before the counters below are read.
            Game_SaveLoad.checkDailyReset();
            var activityCfg    = Vals_GameActivity.Inst.rDamageActivitiesCfg;
            DateTime start = DateTime.Parse( activityCfg._startTime );
            DateTime end = DateTime.Parse( activityCfg._endTime );
            // rTimeOnServer is read as DateTime ticks.
            DateTime current = new DateTime( Game_SaveLoad.rTimeOnServer );
            // 判断当前时间是否在范围内
            bool isInRange = ( current >= start && current <= end );
            _startView.SetActive( isInRange );
            _notOpenView.SetActive( !isInRange );
            _activityTime.gameObject.SetActive( isInRange );
            _textAwardCount.gameObject.SetActive( isInRange );
            if(isInRange)
            {
                //伤害最高
                CommonCode.Ex.textSet( _textScore, activityCfg.GetScoreStr( Vals_GameActivity.Inst.rDamageActivitiesCfg.rwDamageActivitiesHighestScore  ));
                CommonCode.Ex.textSet( _textAwardCount,
                    string.Format( CommonCode.Ex.local("ui_christmas_awardDesc"),
                    Vals_GameActivity.Inst.rDamageActivitiesCfg.rwDamageActivitiesAwardCount, 
                    Vals_GameActivity.Inst.rDamageActivitiesCfg._awardMaxCount ) );
            }
            // Reopening the panel always starts with the rules hidden.
            _rulesView.gameObject.SetActive(false);
        }
        public void ui_btnShowRule()
        {
            _rulesView.gameObject.SetActive(true);
        }
        public void ui_btnCloseRule()
        {
            _rulesView.gameObject.SetActive(false);
        }
    }
}
