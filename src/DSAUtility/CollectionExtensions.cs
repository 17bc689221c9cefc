using System.Collections.Generic;

namespace DSAUtility
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Joins the items of a list into one comma-separated string.
        /// </summary>
        public static string FlattenList<T>(this IEnumerable<T> list)
        {
            // A null list gives an empty string; items use their own ToString, so [1, 2] gives "1,
            // 2".
            return list == null ? string.Empty : string.Join(", ", list);
        }
    }
}
