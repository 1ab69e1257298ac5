/*
 * Checks that the section handler builds an object of the class named in the root element's type
 * attribute and fills it from the child elements.
 */
namespace GenericPrincipalApp.Tests
{
	using System.Xml;
	using Brinovan.Web.Configuration;
	using Xunit;

	public class XmlSerializerSectionHandlerTests
	{
		[Fact]
		public void FillsTheClassNamedByTheTypeAttribute()
		{
			XmlDocument section = new XmlDocument();
			// The type attribute gives both the class and its assembly.
			section.LoadXml("<SettingsCargo type=\"Valroren.Cargos.SettingsCargo, Valroren.Cargos\">"
				+ "<DbConnStr>Data Source=localhost</DbConnStr></SettingsCargo>");
			object cargo = new XmlSerializerSectionHandler().Create(null, null, section.DocumentElement);
			Assert.Equal("Data Source=localhost", Assert.IsType<Valroren.Cargos.SettingsCargo>(cargo).DbConnStr);
		}
	}
}
