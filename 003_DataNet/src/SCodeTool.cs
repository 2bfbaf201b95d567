/*
 * Hashes a string's UTF-8 bytes with MD5 into a hex string, and holds two key-name constants.
 */
using System.Security.Cryptography;
using System.Text;

public class SCodeTool
{
    public static string MD5Encrypt32(string password)
    {
        string cl = password;
        string pwd = "";
        MD5 md5 = MD5.Create();//实例化一个md5对像
        // 加密后是一个字节类型的数组，这里要注意编码UTF8/Unicode等的选择　
        byte[] s = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(cl));
        for (int i = 0; i < s.Length; i++)
        {
            // 将得到的字符串使用十六进制类型格式。格式后的字符是小写的字母，如果使用大写（X）则格式后的字符是大写字符 
            pwd = pwd + s[i].ToString("X2");
        }
        return pwd;
    }

    public const string CRC_CODE_KEY = "_CRC_CODE";

    public const string SG_CODE_KEY = "_SG_CODE";
}
