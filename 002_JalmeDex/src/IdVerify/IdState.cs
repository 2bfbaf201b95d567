namespace IdVerify
{
    /// <summary>
    /// Play-time and spending limits of one age group. A negative _maxPayOnce means no limit per
    /// purchase.
    /// </summary>
    [System.Serializable]
    public class IdState
    {
        public IdGroup _group;
        // play bans as the server lists them
        public int[] _banTimes = new int[0];
        public float _dayPlayTimeInHour;
        public float _totolPlayTimeInHour;
        public int _maxPayOnce = -1;
        public float _maxPayPerMon;
    }
}
