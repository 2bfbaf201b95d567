namespace JalmeDex
{
    /// <summary>
    /// Marker values of the stored season ranks (season board and total board); real ranks are
    /// positive.
    /// </summary>
    public static partial class Game_SaveLoad
    {
        /// <summary>
        /// Nothing loaded yet; also what GetSeasonNewPlayRank and GetSeasonAllRank return for an
        /// unknown season.
        /// </summary>
        public const int NEWPLAY_RANK_ORI = -2;
        /// <summary>
        /// The season was settled but the server holds no data for the player.
        /// </summary>
        public const int NEWPLAY_RANK_RESULT = -3;
        /// <summary>
        /// The season-board request failed.
        /// </summary>
        public const int NEWPLAY_RANK_FAIL = -1;
        /// <summary>
        /// The board is not used for the season, so no rank is asked for.
        /// </summary>
        public const int NEWPLAY_RANK_NOT_NEED_CHECK = -1;
        /// <summary>
        /// The total-board request failed.
        /// </summary>
        public const int ALLRANK_FAIL = -1;
    }
}
