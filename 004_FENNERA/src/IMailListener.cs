/*
 * Defines mail kinds and a callback that receives a new mail count.
 */
using UnityEngine;

namespace FENNERA
{
    public enum MailType {

        Personal = 1,
        Server = 2,
        Group = 3,
    }

    public interface IMailListener {
        void OnNewMailCount(int count);
    }
}
