using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;

namespace SMKCOM
{
    /**
     * Utilidades XML de la dll. Ninguna lanza excepciones: escriben el error y devuelven vacío.
     * */
    public static class XML
    {
        /**
         * Devuelve el texto del primer elemento con ese nombre, o "" si no lo hay.
         * */
        public static string getElement(string xml, string tag)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                XmlNodeList nodes = doc.GetElementsByTagName(tag);
                return nodes.Count > 0 ? nodes.Item(0).InnerText : "";
            }
            catch (Exception e)
            {
                Console.WriteLine("Error getElement: " + e.Message);
                return "";
            }
        }

        /**
         * Devuelve el nombre del elemento raíz, que es la operación pedida.
         * */
        public static string getOperation(string xml)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                return doc.DocumentElement.Name;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error getOperation: " + e.Message);
                return "";
            }
        }

        /**
         * Devuelve el XML interior de cada elemento con ese nombre.
         * */
        public static string[] getAllElements(string xml, string tag)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                XmlNodeList nodes = doc.GetElementsByTagName(tag);
                string[] elements = new string[nodes.Count];
                for (int i = 0; i < nodes.Count; i++)
                {
                    elements[i] = nodes.Item(i).InnerXml;
                }
                return elements;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error getAllElements: " + e.Message);
                return new string[0];
            }
        }

        /**
         * Transforma el xml con la hoja XSLT xslPath y devuelve el resultado en la codificación pedida.
         * */
        public static string buildSOAPMessage(string xml, string xslPath, string encoding)
        {
            try
            {
                XslCompiledTransform xslt = new XslCompiledTransform();
                xslt.Load(xslPath);
                XmlWriterSettings settings = xslt.OutputSettings.Clone();
                settings.Encoding = Encoding.GetEncoding(encoding);
                using (MemoryStream output = new MemoryStream())
                {
                    using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                    using (XmlWriter writer = XmlWriter.Create(output, settings))
                    {
                        xslt.Transform(reader, writer);
                    }
                    return settings.Encoding.GetString(output.ToArray()).TrimStart('\uFEFF');
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error buildSOAPMessage: " + e.Message);
                return "";
            }
        }
    }
}
