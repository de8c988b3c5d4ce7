using Gigabyte.Engine.Utilities;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Xml;

namespace Gigabyte.MultiLanguage
{
    /// <summary>The sections of a language file.</summary>
    public enum MessageType
    {
        NormalText,
        ErrorText,
        Button
    }

    /// <summary>
    /// Loads Language/&lt;language&gt;/&lt;fileName&gt; from the program's folder into the owner's
    /// XmlDataProvider, and reads its texts from there.
    /// </summary>
    public class MultiLanguageResource
    {
        private readonly FrameworkElement m_owner;
        private readonly string m_providerKey;
        private readonly string m_fileName;

        public MultiLanguageResource(FrameworkElement owner, string providerKey, string fileName)
        {
            m_owner = owner;
            m_providerKey = providerKey;
            m_fileName = fileName;
        }

        /// <summary>
        /// With bFallbackToEnglish a language that has no file loads the English one.
        /// </summary>
        public void LoadResource(string language, bool bFallbackToEnglish)
        {
            string path = GetFilePath(language);
            if (bFallbackToEnglish && !File.Exists(path))
            {
                path = GetFilePath(MultiLanguagePath.DEFAULT_LANGUAGE);
            }
            Provider.Document = LoadDocument(path);
        }

        /// <summary>
        /// id is a path below the section, such as AskReboot/PleaseWait; an entry that is not
        /// there gives an empty string. Until a language is loaded, the English file answers.
        /// </summary>
        public void GetString(MessageType type, string id, out string text)
        {
            XmlDocument document = Provider.Document ?? LoadDocument(GetFilePath(MultiLanguagePath.DEFAULT_LANGUAGE));
            XmlNode node = document.DocumentElement.SelectSingleNode(type.ToString() + "/" + id);
            text = (node == null) ? string.Empty : node.InnerText;
        }

        private XmlDataProvider Provider
        {
            get { return (XmlDataProvider)m_owner.FindResource(m_providerKey); }
        }

        private string GetFilePath(string language)
        {
            return Path.Combine(new WorkingDirectory(false).ExeDirectory, "Language", language, m_fileName);
        }

        private static XmlDocument LoadDocument(string path)
        {
            XmlDocument document = new XmlDocument();
            document.Load(path);
            return document;
        }
    }
}
