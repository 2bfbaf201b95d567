/*
 * Plain holder for an SDK user's id, email and name.
 */
namespace BRIVERA
{
    public class SDKUserInfo
    {
        public string Id { get; set; }

        public string Email { get; set; }

        public string Name { get; set; }
    }
}
