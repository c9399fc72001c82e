using System;
using System.Xml;
using System.IO;

namespace TelviRel
{
    /*
     * Clase que se encarga de manipular todo el relativo a la cache, es decir,
     * la cache se guarda en Data\Socrates\socrates.db y esta clase es la encargada 
     * de desencriptarlo ( para trabajar con este fichero ), encriptarlo 
     * y almacenar los miembros del fichero.
     */ 
    public class FPCache
    {

        //Clase que trabaja con la cache xml.
        private XmlDocument doc;
        //filePath del fichero de cache.
        private const string filename = "Data/Socrates/socrates.db";

        /*
         * Creador de la clase, elimina el fichero de la cache si existe y 
         * crea uno nuevo con la cabecera del xml y la etiqueta cache.
         */ 
        public FPCache() {
            doc = new XmlDocument();

            // Eliminamos siempre el fichero de la base de datos
            if (File.Exists(filename)) {
                // The cache file is deleted every time an FPCache is created. Each instance starts
                // from an empty <cache> root, and members stored by an earlier instance are lost.
                File.Delete(filename);
            }

            if (File.Exists(filename)) {
                // está encriptado, luego primero hay que desencriptarlo.
                string xmldoc = Encryption.ReadEncryptedFile(filename);
                doc.LoadXml(xmldoc);
            } else {
                doc.AppendChild(doc.CreateNode(XmlNodeType.XmlDeclaration,"",""));
                XmlElement cache = doc.CreateElement("cache");
                doc.AppendChild(cache);
                // The empty cache is written at once, so the file exists even if no member is ever
                // inserted.
                save();
            }
        }

        /**
         * Método que guarda el fichero de la cache, primero lo encripta.
         * */
        private bool save() {
            // Every save re-encrypts and rewrites the whole document, so the cost of an insert
            // grows with the number of members.
            return Encryption.WriteEncryptedFile(filename,doc.InnerXml);
        }

        /*
         * Método xml que nos añade un miembro a la cache
         * */
        public int insertNewMember(string studentId,string fingerPrint, string usersTypes) {

            // Each call appends a new <member> and saves. memberId is not checked for duplicates,
            // so inserting the same id twice gives two elements. Only XmlException is caught;
            // other exceptions reach the caller. If save fails, -1 is returned but the node stays
            // in memory and is written by the next successful save.
            try {
                //Creamos el elemento principal de la cache.
                XmlElement member = doc.CreateElement("member");
                //El elemento hijo studentId
                XmlElement e_studentId = doc.CreateElement("memberId");
                //Contenido de studentId
                XmlText t_studentId = doc.CreateTextNode(studentId);
                e_studentId.AppendChild(t_studentId);
                //El elemento hijo fingerPrint
                XmlElement e_fingerPrint = doc.CreateElement("fingerPrint");
                //Contenido de fingerPrint
                XmlText t_fingerPrint = doc.CreateTextNode(fingerPrint);
                e_fingerPrint.AppendChild(t_fingerPrint);
                //El elemento hijo usersTypes
                XmlElement e_usersTypes = doc.CreateElement("usersTypes");
                //Contenido de userTypes
                XmlText t_usersTypes = doc.CreateTextNode(usersTypes);
                e_usersTypes.AppendChild(t_usersTypes);
                //Añadimos el elemento hijo y su contenido al elemento padre member
                member.AppendChild(e_studentId);
                member.AppendChild(e_fingerPrint);
                member.AppendChild(e_usersTypes);
                //Añadimos member a la cache
                doc.DocumentElement.AppendChild(member);
                //Guardamos y encriptamos el fichero
                if (!save()) return -1;
            } catch (XmlException err)
            {
                Console.WriteLine("Error encontrado: {0} ", err.Message);
                return -1;
            }
            return 0;
        }


    }
}
