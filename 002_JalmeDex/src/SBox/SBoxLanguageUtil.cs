/*
 * Builds localization keys for a box's description, confirm-take text and name. It picks a small
 * or big variant by floor and numbers boxes from one.
 */
namespace SBox
{
    public class SBoxLanguageUtil
    {
        public const string SBOX_REWARD_DES = "sbox_reward_des";
        public const string SBOX_FINE_RATE_DES = "sbox_fineRateDes";
        /// <summary>
        /// Floors up to and including 200 give the small key and higher floors the big key. For
        /// example, box index 0 on floor 150 yields sbox_des_small_1, and index 2 on floor 201
        /// yields sbox_des_big_3.
        /// </summary>
        public static string GetBoxDes(int boxIndex, int floor)
        {
            if (floor <= 200)
            {
                return $"sbox_des_small_{boxIndex + 1}";
            }
            else
            {
                return $"sbox_des_big_{boxIndex + 1}";
            }
        }
        public static string GetBoxTakeSureDes(int boxIndex, int floor)
        {
            if (floor <= 200)
            {
                return $"sbox_takeSureDes_small_{boxIndex + 1}";
            }
            else
            {
                return $"sbox_takeSureDes_big_{boxIndex + 1}";
            }
        }
        public static string GetBoxTitle(int boxIndex, int floor)
        {
            if (floor <= 200)
            {
                return $"sbox_name_small_{boxIndex + 1}";
            }
            else
            {
                return $"sbox_name_big_{boxIndex + 1}";
            }
        }
    }
}
