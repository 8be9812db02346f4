using System.Xml;

namespace DalnoVik.GroupPolicy.Targets
{
	/// <summary>
	/// An object that is stored on the SysVol folder as XML.
	/// </summary>
	public interface ISysVolSerializable
	{
		XmlElement GetXmlRepresentation(XmlDocument xmlDocument);
	}
}
