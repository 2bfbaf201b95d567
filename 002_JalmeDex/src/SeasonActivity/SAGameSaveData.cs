/*
 * Holds a game mode and a difficulty mode as plain strings.
 */
namespace SeasonActivity
{
    public class SAGameSaveData
    {
        public string gameMode;
        public string difficultyMode;
    }
}
