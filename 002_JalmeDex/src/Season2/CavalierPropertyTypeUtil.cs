/*
 * Builds a property's text key by putting s2_property_ in front of its enum name.
 */
namespace Season2
{
    public class CavalierPropertyTypeUtil
    {
        public static string GetLocalKey(CavalierPropertyType p)
        {
            return $"s2_property_{p.ToString()}";
        }
    }
}
