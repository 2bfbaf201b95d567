/*
 * String constants for event and progress keys. Because they are const, each caller compiles in
 * the value, so editing one takes effect only after callers are rebuilt.
 */
namespace Season7 {
    public class S7GAEventKey {
        // new event
        public const string CHAT = "chat";
        public const string MATCH_SUCCESS = "mathSuccess";
        public const string PERSONAL_BATTLE = "personalBattle";
        // new progress
        public const string DEFENS_AFFIX = "defenseAffix";
        public const string AI_TYPE = "aiType";
        public const string DEFENSE_AFFIX_AND_AI = "daAndAI";
        // new design
        public const string BUFF = "buff";
    }
}
