/*
 * Lists the season log as a vertical stack of items, rebuilt from Season2Data each time the panel
 * is enabled. Items are placed top-down at a fixed height, and content's height is resized to fit
 * them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Season2
{
	[Path("Canvas_S2/LogInfoCanvas", true, true)]
    public class LogInfoCanvas : ARightFloatCanvas<LogInfoCanvas>
    {
	    public float topPadding = 20;
	    public float bottomPadding = 20;
	    public float itemHeight = 168;
	    
	    public LogInfoItem itemPre;
	    public RectTransform content;
	    
	    private List<LogInfoItem> _nowItems = new List<LogInfoItem>();
	    private void Start()
	    {
		    itemPre.gameObject.SetActive(false);
	    }

	    protected override void OnShowCanvas()
	    {
		    gameObject.SetActive(true);
	    }
	    
	    protected override void OnHideCanvas()
	    {
		    gameObject.SetActive(false);
	    }

	    protected override void OnEnable()
	    {
		    base.OnEnable();
		    Refresh();
	    }

	    private void Refresh()
	    {
		    // Old items are destroyed first; the null check skips any already destroyed elsewhere.
		    foreach (var item in _nowItems)
		    {
			    if(item!=null)Destroy(item.gameObject);
		    }
		    _nowItems.Clear();
		    var topY = topPadding;
		    for (int i = 0; i < Season2Data.Data.log.logs.Count; i++)
		    {
			    var log = Season2Data.Data.log.logs[i];
			    var logItem = GameObject.Instantiate(itemPre, content);
			    logItem.gameObject.SetActive(true);
			    logItem.Show(log);
			    (logItem.transform as RectTransform).anchoredPosition = new Vector2(0, -topY);
			    topY += itemHeight;
			    _nowItems.Add(logItem);
		    }
		    // Height is both paddings plus itemHeight per log: three logs give 20 + 504 + 20 =
		    // 544.
		    topY += bottomPadding;
		    var s = content.sizeDelta;
		    s.y = topY;
		    content.sizeDelta = s;
	    }
    }
}
