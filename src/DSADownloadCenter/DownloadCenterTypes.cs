/*
 * Declares the enums shared by the download center code: API environment, file type, host,
 * language code and operating system. Description attributes carry display text returned by the
 * Description extension, which falls back to the member name where none is set, as for each
 * Unknown member. Members have explicit numbers, so renumbering changes which enum value an
 * integer converts to.
 */
#region using
using System.ComponentModel;
#endregion

namespace DSADownloadCenter
{
   public class DownloadCenterTypes
   {
        /// <summary>
        /// Chooses the base URL and API prefix in ConstructDownloadCenterUri; GetProductFromModel
        /// defaults to Production.
        /// </summary>
        public enum Environment
        {
            Development = 1,
            Test = 2,
            Production = 3
        }

        /// <summary>
        /// Unknown (0) has no Description, so Description() returns "Unknown".
        /// </summary>
        public enum FileType
        {
            Unknown = 0,
            [Description("Download")]
            Download = 1,
            [Description("Read Me")]
            ReadMe = 2,
            [Description("Release Notes")]
            ReleaseNotes = 3,
            [Description("DSA Manifest")]
            DSAManifest = 4
        }

        public enum Host
        {
            DownloadCenter = 1
        }

        /// <summary>
        /// Member names are the codes themselves, so ToString() gives the code and Description()
        /// the language name, e.g. fra gives "fra" and "French".
        /// </summary>
        public enum LanguageCode
        {
            Unknown = 0,
            [Description("English")]
            eng = 1,
            [Description("Chinese Simplified")]
            zho = 2,
            [Description("Multi-Language")]
            a08 = 3,
            [Description("Chinese Traditional")]
            zht = 4,
            [Description("French")]
            fra = 5,
            [Description("German")]
            deu = 6,
            [Description("Italian")]
            ita = 7,
            [Description("Japanese")]
            jpn = 8,
            [Description("Korean")]
            kor = 9,
            [Description("Polish")]
            pol = 10,
            [Description("Portuguese")]
            por = 11,
            [Description("Russian")]
            rus = 12,
            [Description("Spanish")]
            spa = 13,
            [Description("Castilian Spanish")]
            a03 = 14
        }

        /// <summary>
        /// Values are not sequential, so conversions must go by value. The descriptions appear in
        /// the record reader's messages about OSes shared by several files.
        /// </summary>
        public enum OperatingSystem
        {
            Unknown = 0,
            [Description("Windows® Vista, 32-bit")]
            WindowsVista_32bit = 42031,
            [Description("Windows® Vista, 64-bit")]
            WindowsVista_64bit = 42016,
            [Description("Windows® 7, 32-bit")]
            Windows7_32bit = 42655,
            [Description("Windows® 7, 64-bit")]
            Windows7_64bit = 42656,
            [Description("Windows® 8, 32-bit")]
            Windows8_32bit = 66975,
            [Description("Windows® 8, 64-bit")]
            Windows8_64bit = 66976,
            [Description("Windows® 8.1, 32-bit")]
            Windows81_32bit = 75237,
            [Description("Windows® 8.1, 64-bit")]
            Windows81_64bit = 75941,
            [Description("Windows® 10, 32-bit")]
            Windows10_32bit = 88001,
            [Description("Windows® 10, 64-bit")]
            Windows10_64bit = 88002,
            [Description("Windows® Server 2008 R2")]
            WindowsServer2008R2 = 66857,
            [Description("Windows® Server 2012")]
            WindowsServer2012 = 78186,
            [Description("Windows® Server 2012 R2")]
            WindowsServer2012R2 = 77654,
            [Description("Windows® Server 2016")]
            WindowsServer2016 = 95957
        }
   }
}
