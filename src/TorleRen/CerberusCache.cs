/*
 * Returns single values from an encrypted XML cache file by element name. The constructor's
 * in-memory document is never read by selectElements.
 */
using System.Xml;
using System.IO;
using TelviRel;

namespace TorleRen
{
	public class CerberusCache
	{
		private XmlDocument     doc;

		private string          filename           = "Data/Cerberus/localCache.db";

		public CerberusCache()
		{
			doc = new XmlDocument();

			XmlNode docNode = doc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
			doc.AppendChild(docNode);

			XmlElement addRoot = doc.CreateElement("cache");
			doc.AppendChild(addRoot);
		}

		public string selectElements(string itemName)
		{
			if(System.IO.File.Exists(filename))
			{
				XmlDocument xdoc = new XmlDocument();
				xdoc.LoadXml(Encryption.ReadEncryptedFile(filename));

				XmlNodeList xContent = xdoc.GetElementsByTagName(itemName);

				// The string "false" marks both a missing file and a missing element; decryption
				// and XML errors propagate.
				if(xContent.Count > 0) {
					return xContent.Item(0).InnerText;
				} else {
					return "false";
				}
			} else {
				return "false";
			}
			
		}

	}
}
