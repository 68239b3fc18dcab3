/*
 * Reads XML from a file or a string into a Mono.Xml SecurityParser, logging read or parse failures
 * to ULogFile and giving null instead of throwing.
 */
using System.IO;
using System.Xml;
using Mono.Xml;

namespace Common
{
    /// <summary>A file that can't be read or parsed is logged and gives null.</summary>
    public static class MonoXmlUtils
    {
        public static SecurityParser LoadXml(string path)
        {
            try
            {
                // Parse errors are caught inside LoadXmlFromContent, so this catch sees only read
                // errors; exception types other than these two still escape.
                return LoadXmlFromContent(File.ReadAllText(path));
            }
            catch (IOException e)
            {
                ULogFile.sharedInstance.LogException(e);
                return null;
            }
        }

        public static SecurityParser LoadXmlFromContent(string content)
        {
            var parser = new SecurityParser();
            try
            {
                parser.LoadXml(content);
                return parser;
            }
            catch (XmlException e)
            {
                ULogFile.sharedInstance.LogException(e);
                return null;
            }
        }
    }
}
