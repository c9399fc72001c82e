using System.IO;
using System.Net;
using System.Text;

namespace SMKCOM
{
    /**
     * Clase que envía los mensajes SOAP a los servicios web.
     * */
    public static class SOAP
    {
        /**
         * Envía el mensaje por HTTP POST al endPoint con la acción serviceName y devuelve el cuerpo de la respuesta.
         * Un fallo de conexión o una respuesta de error lanza WebException.
         * */
        public static string performSOAPOperation(string soapMessage, string serviceName, string endPoint)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(endPoint);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers["SOAPAction"] = serviceName;
            byte[] body = Encoding.UTF8.GetBytes(soapMessage);
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
