// Stand-in for the program's hidden string table, which is not part of this source.
// It returns the id as text: nothing is decoded and no text stands in for a string.
using System.Globalization;

namespace App
{
    internal static class ResourceStrings
    {
        public static string ReadResourceString(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
