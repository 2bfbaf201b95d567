/*
 * Posts and reads ItemViewEntity records attached to items, and thumb-ups on them. Each call posts
 * a form to a relative path via DataNetManager.SendMsg. Send and ThumbUp forward only the result
 * code. HasThumbUp, GetData and List parse the body when the code is 0 and hand false or null
 * otherwise. The caller's userOrder travels in the "order" field.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DataNet
{
    public class ItemViewNetDao
    {
        const string SEND = "/game/itemView/send";
        const string ADD_THUMB = "/game/itemView/addThumb";
        const string HAS_THUMB = "/game/itemView/hasThumb";
        const string GET_DATA = "/game/itemView/getData";
        const string LIST = "/game/itemView/list";

        /// <summary>
        /// Posts content for itemId tagged with languageType. The reply body is ignored.
        /// </summary>
        public static void Send(int userOrder, string itemId, string content,string languageType, System.Action<int> onFinish)
        {
            MyWWWForm wf = new MyWWWForm();
            wf.AddField("order", userOrder);
            wf.AddField("itemId", itemId);
            wf.AddField("content", content);
            wf.AddField("languageType", languageType);


            DataNetManager.SendMsg(SEND, wf, (result, msg) =>
            {
                if (onFinish != null)
                {
                    onFinish.Invoke(result);
                }
            });
        }

        /// <summary>
        /// Asks whether the user identified by userOrder has already thumbed up entry id. The body
        /// is read with bool.Parse, so it must be "true" or "false".
        /// </summary>
        public static void HasThumbUp(int id, int userOrder, System.Action<int, bool> onFinish)
        {
            MyWWWForm wf = new MyWWWForm();
            wf.AddField("id", id);
            wf.AddField("order", userOrder);



            DataNetManager.SendMsg(HAS_THUMB, wf, (result, msg) =>
            {
                if (onFinish != null)
                {
                    if (result == 0)
                    {
                        onFinish.Invoke(result, bool.Parse(msg));
                    }
                    else
                    {
                        onFinish.Invoke(result, false);
                    }
                }
            });
        }

        /// <summary>
        /// Adds a thumb-up from userOrder to entry id. Only the result code comes back.
        /// </summary>
        public static void ThumbUp(int id, int userOrder, System.Action<int> onFinish)
        {
            MyWWWForm wf = new MyWWWForm();
            wf.AddField("id", id);
            wf.AddField("order", userOrder);



            DataNetManager.SendMsg(ADD_THUMB, wf, (result, msg) =>
            {
                if (onFinish != null)
                {
                    onFinish.Invoke(result);
                }
            });
        }

        public static void GetData(int id, System.Action<int, ItemViewEntity> onFinish)
        {
            MyWWWForm wf = new MyWWWForm();
            wf.AddField("id", id);



            DataNetManager.SendMsg(GET_DATA, wf, (result, msg) =>
            {
                if (onFinish != null)
                {
                    // Stays null unless the code is 0, so callers get (code, null) on failure.
                    ItemViewEntity itemView = null;
                    if (result == 0)
                    {
                        itemView = JsonUtility.FromJson<ItemViewEntity>(msg);
                    }
                    onFinish.Invoke(result, itemView);
                }
            });
        }

        /// <summary>
        /// Lists the entries for itemId in languageType.
        /// </summary>
        public static void List(string itemId, string languageType, System.Action<int, List<ItemViewEntity>> onFinish)
        {
            MyWWWForm wf = new MyWWWForm();
            wf.AddField("itemId", itemId);
            wf.AddField("languageType", languageType);

            

            DataNetManager.SendMsg(LIST, wf, (result, msg) =>
            {
                if (onFinish != null)
                {
                    List<ItemViewEntity> itemViews = null;
                    if (result == 0)
                    {
                        
                        // JsonUtility cannot deserialize a top-level JSON array. The reply, e.g.
                        // [{...},{...}], is therefore wrapped as {"list":[{...},{...}]} to match
                        // the list field of JsonListHelpEntity.
                        itemViews = JsonUtility.FromJson<JsonListHelpEntity<ItemViewEntity>>("{\"list\":" + msg + "}").list;
                    }
                    onFinish.Invoke(result, itemViews);
                }
            });
        }
    }
}
