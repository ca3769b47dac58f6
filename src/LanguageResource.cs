using System.IO;
using System.Xml;

namespace fecommon
{
    /// <summary>
    /// Reads the application texts from LanguageResource.xml beside the assembly: one element
    /// per section, holding one element per key.
    /// </summary>
    public static class LanguageResource
    {
        private static XmlDocument moDocument;

        public static string GetApplicationString(string tcSection, string tcKey)
        {
            if (moDocument == null)
            {
                XmlDocument loDocument = new XmlDocument();
                loDocument.Load(Path.Combine(Path.GetDirectoryName(typeof(LanguageResource).Assembly.Location), "LanguageResource.xml"));
                moDocument = loDocument;
            }
            XmlNode loNode = moDocument.DocumentElement.SelectSingleNode(tcSection + "/" + tcKey);
            if (loNode == null)
            {
                return tcKey;
            }
            return loNode.InnerText;
        }
    }
}
