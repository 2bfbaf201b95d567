/*
 * Mail data shapes: headers with read and claim timestamps, full content with template arguments
 * and an attachment string, attachments keyed by mail ID, and attachment item records. It also
 * defines reply wrappers for list, get, read, claim and remove calls. ListMailReply pairs an array
 * of headers with an int total. Every type here is a plain public-field holder with no behaviour.
 */
using System.Linq;
using UnityEngine;

namespace FENNERA {
    public class MailStatus {
        public long readAt;
        public long claimAt;
    }

    public class MailHeader {
        public long id;
                
        public MailType type;

        public string from;

        public string title;

        public string templateId;

        public bool haveAttachment;
        
        public MailStatus status;

        public long createAt;

        public long expireAt;

        public long expireCD;
    }

    public class MailContent {
        public long id;
                
        public MailType type;

        public string from;

        public string title;

        public string content;
        
        public string templateId;

        public string templateArgs;

        public string attachment;
        
        public long createAt;
        
        public long expireAT;

        public long expireCD;
    }

    
    public class Attachment
    {
        public long mailID;
        
        public string templateId;

        public string attachment;
    }
    
    public class AttachmentItem
    {
        public long itemId;

        public string item_name;

        public long count;

        public string param;
    }

    public class ListMailReply
    {
        public MailHeader[] headers;

        public int total;
    }

    public class GetMailReply
    {
        public MailContent[] mails;
    }

    public class ReadMailReply
    {
        public long[] readMailIds;
    }

    public class ClaimMailReply
    {
        public Attachment[] attachments;
    }

    public class RemoveMailReply
    {
        public long[] removedMailIDs;
    }
}
