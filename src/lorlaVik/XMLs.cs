/*
 * Returns the text of an XElement's attribute, or a fallback when the attribute is absent: the
 * given default for Attribute and an empty string for Attribute1.
 */
using System.Xml.Linq;

namespace lorlaVik
{
    public class XMLs
    {
        public static string Attribute(XElement xml, string att, string def = "")
        {
            string ret = def;
            if (xml.Attribute(att) != null)
            {
                ret = xml.Attribute(att).Value.ToString();
            }
            return ret;
        }
        public static string Attribute1(XElement xml, string att)
        {
            string string_att = "";
            if (xml.Attribute(att) != null)
            {
                string_att = xml.Attribute(att).Value.ToString();
            }
            return string_att;
        }
    }
}
