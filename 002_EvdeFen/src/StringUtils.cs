/*
 * Joins strings with ", ", so {"a", "b", "c"} becomes "a, b, c"; an empty array throws at index 0.
 */
namespace EvdeFen
{
    public class StringUtils
    {
        public static string ArrayAsString(string[] stringArray)
        {
            string result = stringArray[0];
            for (int i = 1; i < stringArray.Length; ++i)
            {
                result += ", " + stringArray[i];
            }
            return result;
        }
    }
}
