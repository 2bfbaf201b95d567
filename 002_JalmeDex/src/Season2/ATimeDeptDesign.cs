/*
 * Base for time-driven dept designs. It adds interval and maxOffLineTimeH, defaulting to 60 and
 * 24, and copies both through DeptDataDomain after the base fields.
 */
namespace Season2
{
    public abstract class ATimeDeptDesign : ADeptDesign
    {
        public int interval = 60;
        public float maxOffLineTimeH = 24;//离线最大时长
        
        public override void WriteDeptData(DeptDataDomain data)
        {
            base.WriteDeptData(data);
            interval = data.interval;
            maxOffLineTimeH = data.maxOffLineTimeH;
        }

        public override void ReadDeptData(DeptDataDomain data)
        {
            base.ReadDeptData(data);
            data.interval = interval;
            data.maxOffLineTimeH = maxOffLineTimeH;
        }
    }
}
