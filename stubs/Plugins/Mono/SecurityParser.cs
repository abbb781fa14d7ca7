// Stand-in for Mono's Mono.Xml.SecurityParser: reads an XML text into a System.Security.SecurityElement tree
// (tags, attributes, text), here with System.Xml. A malformed text throws SmallXmlParserException with its line and column.
using System.Security;
using System.Text;
using System.Xml;

namespace Mono.Xml
{
    public class SecurityParser
    {
        SecurityElement root;

        public void LoadXml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
            }
            catch (XmlException e)
            {
                throw new SmallXmlParserException(e.Message, e.LineNumber, e.LinePosition);
            }
            root = ToElement(doc.DocumentElement);
        }

        public SecurityElement ToXml()
        {
            return root;
        }

        // SecurityElement keeps text and attribute values escaped and hands them back unescaped
        static SecurityElement ToElement(XmlElement e)
        {
            SecurityElement se = new SecurityElement(e.Name);
            foreach (XmlAttribute a in e.Attributes)
            {
                se.AddAttribute(a.Name, SecurityElement.Escape(a.Value));
            }
            StringBuilder text = null;
            foreach (XmlNode n in e.ChildNodes)
            {
                if (n is XmlElement)
                {
                    se.AddChild(ToElement((XmlElement)n));
                }
                else if (n is XmlText || n is XmlCDataSection)
                {
                    (text ?? (text = new StringBuilder())).Append(n.Value);
                }
            }
            if (text != null)
            {
                se.Text = SecurityElement.Escape(text.ToString());
            }
            return se;
        }
    }
}
