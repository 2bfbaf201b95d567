/*
 * String constants used as keys for Season 3 tickets.
 */
namespace Season3
{
    public class S3Const
    {
        public const string BOSS_DROP_TICKET_PRE = "s3_BossTicket_";

        public const string TICKET_NAME = "s3_ticket";
    }
}
