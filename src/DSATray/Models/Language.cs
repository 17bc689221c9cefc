/*
 * Pairs a service language value with display names, and lists show it as "Name - NativeName".
 */
namespace DSATray
{
    public class Language
    {
        public string Name { get; set; }
        public DSACommunicationServiceProxy.LanguageSetting LanguageEnum { get; set; }
        public string NativeName { get; set; }

        public override string ToString()
        {
            return Name + " - " + NativeName;
        }
    }
}
