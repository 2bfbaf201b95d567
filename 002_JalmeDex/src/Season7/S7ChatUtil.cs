/*
 * Encodes Season 7 chat payloads as a short prefix, an underscore and a body, and parses them back
 * into a ChatMsgContent. Each Create method builds one kind of payload. ParseChatContent splits at
 * the first underscore, matches the prefix exactly and fills only the fields that kind carries. A
 * string with no underscore, an unknown prefix or a malformed body comes back with msg holding the
 * whole input and type left at its default. Values are separated by commas, so only the trailing
 * free text of @ and direct-share payloads may contain a comma.
 */
using System;

namespace Season7 {
    [Serializable]
    public class ChatMsgContent
    {
        public ChatMsgType type;
        public int index;
        public int star;
        public string userGID;
        public string userName;
        public string gangName;
        public string msg;
    }
    public class S7ChatUtil
    {
        /// <summary>
        /// Prefixes are compared whole against the text before the first underscore, so "bd" and
        /// "bdr" never collide, and no prefix may contain an underscore.
        /// </summary>
        const string PRE_NORMAL = "m";
        const string PRE_PHIZE = "p";
        const string PRE_FRIEND_POINT = "fp";
        const string PRE_ENEMY_POINT = "ep";
        const string PRE_AT = "@";
        const string PRE_FINISH_BATTLE = "fb";
        const string PRE_NORMAL_SHAREBD = "bd";
        const string PRE_DIRECT_SHAREBD = "bdr";


        public static string CreateNormalMsg(string msg)
        {
            return PRE_NORMAL + "_" + msg;
        }
        
        public static string CreatePhizMsg(int index)
        {
            return PRE_PHIZE + "_" + index;
        }
        
        public static string CreateFirendPoint(int index)
        {
            return PRE_FRIEND_POINT + "_" + index;
        }
        
        public static string CreateEnemyPoint(int index)
        {
            return PRE_ENEMY_POINT + "_" + index;
        }
        
        public static string CreateAtMsg(string userGID, string msg)
        {
            // The user id must not contain a comma, because parsing takes everything after the
            // first comma as the text. For example, "@_42,hi, all" gives userGID "42" and msg "hi,
            // all".
            return PRE_AT + "_" + userGID + "," +msg;
        }
        public static string CreateFinishBattle(string userGID, string frienGangName, int pointIndex, int star)
        {
            // This produces, for example, "fb_42,Wolves,3,2". The gang name must not contain a
            // comma, or the parser's fixed field positions shift.
            return PRE_FINISH_BATTLE + "_" + userGID + "," + frienGangName+","+pointIndex+","+star;
        }

        /// <summary>
        /// With no bdData the payload carries the sharer's id and name under "bd". With bdData it
        /// carries the name and the data inline under "bdr" and leaves out the id. Both parse back
        /// to ChatMsgType.ShareBD.
        /// </summary>
        public static string CreateShareBD(string userGID, string userName, string bdData)
        {
            string msg;
            if (bdData == null)
            {
                msg = PRE_NORMAL_SHAREBD + "_" + userGID + "," + userName;
            }
            else
            {

                msg = PRE_DIRECT_SHAREBD + "_" + userName + "," + bdData;
            }

            return msg;
        }


        /// <summary>
        /// msg must not be null. Every call returns a fresh object, and msg is preset to the raw
        /// input so each failed branch can simply break.
        /// </summary>
        public static ChatMsgContent ParseChatContent(string msg)
        {
            ChatMsgContent res = new ChatMsgContent();
            res.msg = msg;
            // Only the first underscore splits, so "m_a_b" yields the text "a_b".
            int index = msg.IndexOf('_');
            if (index < 0)
            {
                return res;
            }
            string startStr = msg.Substring(0, index);
            string endStr = msg.Substring(index + 1);
            switch (startStr)
            {
                case PRE_NORMAL:
                    res.msg = endStr;
                    res.type = ChatMsgType.Normal;
                    break;
                case PRE_AT:
                    int endIndex = endStr.IndexOf(',');
                    if (endIndex < 0)
                    {
                        break;
                    }
                    res.userGID = endStr.Substring(0,endIndex);
                    res.msg = endStr.Substring(endIndex + 1);
                    res.type = ChatMsgType.AtMsg;
                    break;
                case PRE_PHIZE:
                    int phizIndex;
                    if (!int.TryParse(endStr, out phizIndex))
                    {
                        break;
                    }
                    res.index = phizIndex;
                    res.type = ChatMsgType.Phiz;
                    break;
                case PRE_ENEMY_POINT:
                    int enemyIndex;
                    if (!int.TryParse(endStr, out enemyIndex))
                    {
                        break;
                    }
                    res.index = enemyIndex;
                    res.type = ChatMsgType.EnemyPoint;
                    break;
                case PRE_FRIEND_POINT:
                    int friendIndex;
                    if (!int.TryParse(endStr, out friendIndex))
                    {
                        break;
                    }
                    res.index = friendIndex;
                    res.type = ChatMsgType.FriendPoint;
                    break;
                case PRE_FINISH_BATTLE:
                    // Every comma splits here. At least four parts are needed, and parts 2 and 3
                    // must be integers; for example, "42,Wolves,3,2" gives index 3 and star 2.
                    string[] vals = endStr.Split(',');
                    int pointIndex;
                    int star;
                    if (vals.Length < 4 || !int.TryParse(vals[2], out pointIndex) || !int.TryParse(vals[3], out star))
                    {
                        break;
                    }
                    res.userGID = vals[0];
                    res.gangName = vals[1];
                    res.index = pointIndex;
                    res.star = star;
                    res.type = ChatMsgType.FinishBattle;
                    break;
                case PRE_NORMAL_SHAREBD:
                    // Only the first two parts are used, so a name containing a comma is cut at
                    // that comma.
                    string[] vals2 = endStr.Split(',');
                    if (vals2.Length < 2)
                    {
                        break;
                    }
                    res.userGID = vals2[0];
                    res.userName = vals2[1];
                    res.type = ChatMsgType.ShareBD;
                    break;
                case PRE_DIRECT_SHAREBD:
                    int index2 = endStr.IndexOf(',');
                    if (index2 < 0)
                    {
                        break;
                    }
                    res.userName = endStr.Substring(0, index2);
                    res.msg = endStr.Substring(index2 + 1);
                    res.type = ChatMsgType.ShareBD;
                    break;
            }
            return res;
        }

        public static bool IsAtMsg(string msg)
        {
            if (msg.StartsWith("@") && msg.IndexOf(',')>0)
            {
                return true;
            }
            return false;
        }

    }
}
