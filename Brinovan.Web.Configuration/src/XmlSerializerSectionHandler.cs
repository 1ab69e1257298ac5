/*
 * Builds a configuration object from the section's type attribute by deserializing the whole
 * section element into that type.
 */
namespace Brinovan.Web.Configuration
{
	using System;
	using System.Configuration;
	using System.Xml;
	using System.Xml.XPath;
	using System.Xml.Xsl;
	using System.Xml.Serialization;

    public class XmlSerializerSectionHandler : IConfigurationSectionHandler
    {
		public object Create(object parent, object configContext, XmlNode section)
        {
			XPathNavigator nav;
			string sectionTypeName;
			Type xmlSerializerType;
			
			nav = section.CreateNavigator();
			sectionTypeName = (string)nav.Evaluate("string(@type)");
			// If Type.GetType cannot resolve the name, it returns null, and the XmlSerializer
			// constructor then throws.
			xmlSerializerType = Type.GetType(sectionTypeName);

			XmlSerializer ser = new XmlSerializer(xmlSerializerType);
			// The section element's name must match the type's XML root name.
			return ser.Deserialize(new XmlNodeReader(section));
		}
	}

}
