/*
 * Counts down to a training department's next calculation. On enable it reads the department
 * selected in TrainDeptInfoCanvas, works out how many intervals the remaining training value
 * needs, and turns the result into a deadline on realtimeSinceStartup; Update then shows the whole
 * seconds left.
 */
using UnityEngine;
using UnityEngine.UI;
using CommonCode;

namespace Season2 {
    public class UITrainDeptInfoTime : MonoBehaviour {
		protected float _nextCalTime;
		public Text timeText;
		private void OnEnable()
        {
			var groupIndex = AComCanvas<TrainDeptInfoCanvas>.instance.groupIndex;
			var deptIndex = AComCanvas<TrainDeptInfoCanvas>.instance.deptIndex;
			var groups = Season2Data.Data.groups;
			DeptEntity dept = groups[groupIndex].depts[deptIndex];

			float addTime;
			var design = SingletonConfig<Season2Config>.instance.GetDeptDesignByName(dept.deptName);
			design.CalExpLv(dept, out float nowPValue, out int nowLv, out int nowPLv);
			float lvValue = design.lvValues[(int)nowPValue];

			int needPValue = (int)lvValue;
			// Ceiling division: a trainPValue of 250 with needPValue 100 gives 2 with a remainder
			// of 50, so 3 intervals.
			int needIntervalNum = dept.trainPValue / needPValue;
			if (dept.trainPValue % needPValue > 0)
			{
				needIntervalNum += 1;
			}

			DateUtil.CalTimeInterval(dept.lastCalTime, (design as TrainDeptDesign).interval * needIntervalNum,
				out string now, out addTime, out int todayTime);

			// Only addTime from CalTimeInterval is used, as the offset for the deadline.
			_nextCalTime = Time.realtimeSinceStartup + addTime;
		}
		int _nowLeftSeconds = -1;
        private void Update()
        {
			int newTime = (int)(_nextCalTime - Time.realtimeSinceStartup);
			// The text is rewritten only when the whole-second value changes; the -1 start forces
			// a write on the first frame, and negative values show as 0.
			if (_nowLeftSeconds != newTime)
            {
				_nowLeftSeconds = newTime;
				if(_nowLeftSeconds < 0)
                {
					_nowLeftSeconds = 0;
                }
				string str = DateUtil.ToMSShowStr(_nowLeftSeconds);
				timeText.textSet(str);
            }
        }
    }
}
