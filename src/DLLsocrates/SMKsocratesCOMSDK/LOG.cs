using System;
using System.IO;
using System.Security;
using TelviRel;

namespace SMKCOM
{
    /**
     * Clase que escribe los ficheros de log de la dll, una línea fechada por entrada.
     * */
    public class LOG
    {
        //Fichero de log
        private string logFile = "";
        //Escritor abierto sobre el fichero
        private StreamWriter writer;

        public void setLogFile(string path)
        {
            this.logFile = path;
        }

        /**
         * Abre el fichero de log, creando su directorio si no existe.
         * 
         * @param append true para añadir al final, false para empezar de nuevo.
         * */
        public void openLogFile(bool append)
        {
            string directory = Path.GetDirectoryName(this.logFile);
            if (directory != "")
            {
                Directory.CreateDirectory(directory);
            }
            this.writer = new StreamWriter(new FileStream(this.logFile, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite));
            this.writer.AutoFlush = true;
        }

        /**
         * Escribe una línea fechada; si el log ya se cerró, lo vuelve a abrir para añadir.
         * */
        public void writeToLog(string text)
        {
            if (this.writer == null)
            {
                openLogFile(true);
            }
            this.writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text);
        }

        public void closeLog()
        {
            if (this.writer != null)
            {
                this.writer.Close();
                this.writer = null;
            }
        }

        /**
         * Envía un log al servicio sfm_logs del fichero de configuración y devuelve su respuesta.
         * Si el envío falla y keep es true, el log se guarda en la base de datos local
         * para que sendLogsSQLite lo envíe más tarde.
         * */
        public static string sendLog(string serialNumber, string hwid, string header, string message, string extra, string origin, bool keep)
        {
            ConfigValues cfg = new ConfigValues();
            cfg.readConfigFile(cfg.getConfigFile());
            string soapMessage =
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
                    "<SOAP-ENV:Body>" +
                        "<ns1:sendLog xmlns:ns1=\"http://tempuri.org\">" +
                            "<SERIAL_NUMBER>" + SecurityElement.Escape(serialNumber) + "</SERIAL_NUMBER>" +
                            "<HWID>" + SecurityElement.Escape(hwid) + "</HWID>" +
                            "<HEADER>" + SecurityElement.Escape(header) + "</HEADER>" +
                            "<MESSAGE>" + SecurityElement.Escape(message) + "</MESSAGE>" +
                            "<EXTRA>" + SecurityElement.Escape(extra) + "</EXTRA>" +
                            "<ORIGIN>" + SecurityElement.Escape(origin) + "</ORIGIN>" +
                        "</ns1:sendLog>" +
                    "</SOAP-ENV:Body>" +
                "</SOAP-ENV:Envelope>";
            try
            {
                return SOAP.performSOAPOperation(soapMessage, "sendLog", cfg.getSFM_logsEndPoint());
            }
            catch (Exception)
            {
                if (!keep)
                {
                    throw;
                }
                new WMI().guardaLog(serialNumber, hwid, header, message, extra, origin);
                return "";
            }
        }
    }
}
