/*
 * Returns an enum value's Description attribute text, or its name when it has none.
 */
#region using
using System;
using System.ComponentModel;
#endregion

namespace DSADownloadCenter
{
    public static class Extensions
    {
        public static string Description(this Enum value)
        {
            object[] attributes = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            // e.g. FileType.ReadMe gives "Read Me", and FileType.Unknown gives "Unknown".
            return attributes.Length > 0 ? ((DescriptionAttribute)attributes[0]).Description : value.ToString();
        }
    }
}
