/*
 * Sends an XML request to a remote SOAP service on a background thread and returns the transformed
 * reply through a callback. When the service is unreachable or answers with an error, it falls
 * back to local data. sendSOAPMessage stores the message and callback in fields and starts
 * AsyncSendSOAPMessage. That method loads configuration, maps the request's operation to a service
 * name, opens a log for that service, probes the service with checkWS and builds the outgoing
 * message through an XSL named after the service. It then calls the service or builds an offline
 * answer, and transforms the reply with a "Result" XSL before calling back.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;
using System.Management;
using SMKCOM;

namespace TelviRel
{
	public class socratesSOAP
	{
        /// <summary>
        /// Set by sendSOAPMessage and invoked by the worker thread with the final reply; when it is
        /// null, no one is notified.
        /// </summary>
        private SocratesRequestCompleted   callback;
        /// <summary>
        /// Holds the incoming request XML; the logout path replaces it with the local logout result
        /// before handing it to the callback.
        /// </summary>
        private string                     message;
        /// <summary>
        /// Filled from getVersionDLL on each run and only written to the log.
        /// </summary>
        private string                     numVersion      = "";
        /// <summary>
        /// Created anew for every request by the worker. checkWS and the fingerprint helpers read
        /// it, so they depend on a request having started first.
        /// </summary>
        private ConfigValues               cfg;
        private XMLControl                 xmlcontrol;
        /// <summary>
        /// Service name chosen from the configuration variables for the request's operation, and
        /// empty when nothing matches. It selects the log file, both XSL files and the branch taken
        /// for online and offline handling.
        /// </summary>
        private string                     serviceName;
        /// <summary>
        /// Copied from the request at the start of each run.
        /// </summary>
        private string                     serialNumber;
        private string                     hwid;
        /// <summary>
        /// Log for the current request, created anew at the start of every run.
        /// </summary>
        private SMKCOM.LOG                 myLog;

     /// <summary>
     /// Sets nothing; every field is filled by sendSOAPMessage or by the worker thread.
     /// </summary>
     public socratesSOAP()
		{
		}
		
		/// <summary>
		/// Returns at once, and the reply arrives later on the worker thread, so the callback runs
		/// off the caller's thread. Both values are stored in fields before Start because the
		/// thread reads them from there. A second call on the same instance before the first
		/// finishes replaces the values the first thread is still reading.
		/// </summary>
		public void sendSOAPMessage(string unityMessage, SocratesRequestCompleted unityCallback)
		{
            callback = unityCallback;
            message  = unityMessage;
            Thread t = new Thread(new ThreadStart(AsyncSendSOAPMessage));
            // A background thread does not keep the process alive, so a request still running when
            // the foreground threads end stops without calling back.
            t.IsBackground = true;
            t.Start();
		}

        private void AsyncSendSOAPMessage()
        {
            myLog = new SMKCOM.LOG();
            #region Variables Ini
            Console.WriteLine("message\n");
            Console.WriteLine(message);
            String outMessage       = "";
            // Serial number and HWID are taken from the incoming request before any configuration
            // is read; only hwid is printed.
            this.serialNumber       = XML.getElement(message, "SERIAL_NUMBER");
            this.hwid               = XML.getElement(message, "HWID");
            Console.WriteLine("hwid: " + this.hwid);
            this.xmlcontrol         = new XMLControl();
            this.cfg                = new ConfigValues();
            // We check if there is a config file and we read it for obtain the endPoint.
            if (this.cfg.getConfigFile() != "")
            {
                // The config file is read only when getConfigFile reports a non-empty path;
                // otherwise cfg keeps whatever its constructor set.
                this.cfg.readConfigFile(this.cfg.getConfigFile());
            }
            numVersion              = this.getVersionDLL();
            #endregion Variables Ini

            // We can not continue if the configuration file is incorrect or if it is not found.
            if (!Directory.Exists(this.cfg.getDataDir()))
            {
                // With a missing data directory nothing is sent, and the callback at the end
                // receives an empty string because outMessage is still empty.
                Console.WriteLine("El directorio de datos del .ini no es correcto: " + this.cfg.getDataDir());
            }
            else
            {
                // get the operation type
                String operation  = XML.getOperation(this.message);
                this.serviceName  = "";
                // Each variable has the form "operation=service". For example, with "login=login4"
                // and operation "login", serviceName becomes "login4". Every entry is checked, so
                // a later duplicate wins. "a=b=c" maps a to b, because Split cuts at every '='. An
                // entry with no '=' that equals the operation has no list[1] and throws.
                foreach (String var in this.cfg.getVariables())
                {
                    String[] list = var.Split('=');
                    if (list[0] == operation)
                    {
                        this.serviceName = list[1];
                    }
                }
                if (this.serviceName != "")
                {
                    // With service "login4" this gives "Data/Socrates/SocratesDLL_login4.log";
                    // unmatched operations share the default log.
                    myLog.setLogFile("Data/Socrates/SocratesDLL_" + this.serviceName + ".log");
                }
                else
                {
                    myLog.setLogFile("Data/Socrates/SocratesDLL.log");
                }
                myLog.openLogFile(false);
                #region Logout
                // Logout is handled locally only: there is no service call and no Result
                // transform, and the local answer goes to the callback unchanged.
                if (this.serviceName == "logout4")
                {
                    myLog.writeToLog("<< LOGOUT >>");
                    myLog.writeToLog("Preparamos el logout del sistema");
                    this.message = this.xmlcontrol.checkLogoutSQLite();
                    myLog.writeToLog("mensaje del servidor local:" + this.message);
                    myLog.closeLog();
                    if (callback != null) callback(this.message);
                    return;
                }
                #endregion Logout
                String checkConnection = "S";
                // checkWS returns 1 when its probe call succeeds, so "N" here means the service
                // answered and "S" means it did not. Only "N" leads to the online branch. The
                // probe is a full SOAP round trip made before the real request.
                if (this.checkWS(this.cfg.getEndPoint()) == 1)
                {
                    checkConnection = "N";
                }
                // The outgoing XSL path is the data directory plus the service name. For example,
                // data directory "D" and service "login4" give "D/login4.xsl", and an empty
                // service name gives "D/.xsl".
                String xslTransform = this.cfg.getDataDir() + "/" + this.serviceName + ".xsl";
                String xmlOut       = XML.buildSOAPMessage(this.message, xslTransform, "utf-8");
                // A logging failure here is printed and ignored, so it cannot stop the request.
                try
                {
                    myLog.writeToLog("Versión: " + this.numVersion + " [" + this.serviceName + "].Net - dll a WebService");
                    myLog.writeToLog(xmlOut);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error en el envío de log transformado:" + e.Message);
                }
                String outMessageWs = String.Empty;
                if (checkConnection == "N")
                {
                    myLog.writeToLog("Hay conexión a Internet...");
                    Console.WriteLine("Hay conexión a Internet...");
                    #region Execute WS
                    try
                    {
                        myLog.writeToLog("xmlOut\n" + xmlOut);
                        myLog.writeToLog("serviceName >> " + this.serviceName + "\nendPoint >> " + this.cfg.getEndPoint());
                        myLog.writeToLog("LLamo al WS...");

                        // Only WebException is caught below; any other exception from this call
                        // leaves the worker thread without reaching the callback.
                        outMessageWs = SMKCOM.SOAP.performSOAPOperation(xmlOut, this.serviceName, this.cfg.getEndPoint());
                        // For session_end4 the active user is refreshed after every completed
                        // call, before the return code is checked; the error branch below
                        // refreshes again.
                        if (this.serviceName == "session_end4")
                        {
                            myLog.writeToLog("Refrescamos la sesión del usuario activo --------\n");
                            this.xmlcontrol.refreshUserActive();
                        }
                        myLog.writeToLog("serverResponse --------\n");
                        myLog.writeToLog(outMessageWs);
                        String returnCode = XML.getElement(outMessageWs, "RETURN_CODE");
                        // RETURN_CODE "0" or "77" lets the server reply pass through unchanged.
                        // Any other code swaps in an offline answer, but only for login4,
                        // session_begin4 and session_end4; other services keep the server's own
                        // reply.
                        if (
                             (returnCode != "0" && returnCode != "77")
                           )
                        {
                            myLog.writeToLog("Error en el Web Service, procedemos Offline para el servicio: " + this.serviceName);
                            #region Cambiamos el mensaje de respuesta en base de datos
                            switch (this.serviceName)
                            {
                                case "login4":
                                    outMessageWs = this.buildLogin4ResponseNoConnect();
                                    break;
                                case "session_begin4":
                                    myLog.writeToLog("Creamos la sesión en base de datos...");
                                    // The session is recorded locally, and its returned ID goes
                                    // into a success envelope, so the caller sees RETURN_CODE 0
                                    // even though the server reported an error.
                                    String sessionID4 = this.xmlcontrol.creaSesionSQLite(xmlOut, "session_begin", this.message);
                                    outMessageWs = this.buildSessionBegin4ResponseNoConnect(sessionID4);
                                    break;
                                case "session_end4":
                                    myLog.writeToLog("Cerramos la sesión en base de datos...");
                                    this.xmlcontrol.creaSesionSQLite(xmlOut, "session_end", this.message);
                                    myLog.writeToLog("Refrescamos la sesión del usuario activo --------\n");
                                    this.xmlcontrol.refreshUserActive();
                                    outMessageWs    = this.buildSessionEnd4ResponseNoConnect();
                                    break;
                            }
                            #endregion Cambiamos el mensaje de respuesta en base de datos
                        }
                    }
                    catch (WebException we)
                    {
                        myLog.writeToLog("Se ha producido un error consumiendo el servicio: " + this.serviceName);
                        myLog.writeToLog(we.StackTrace);
                        myLog.writeToLog("Procederemos como modo Offline");

                        // A null Response means no HTTP answer arrived, for example on a
                        // connection failure. Otherwise the body is read and discarded, and only
                        // the status code is logged.
                        if (we.Response == null)
                        {
                            myLog.writeToLog("Se ha registrado un error de conexión: " + we.Message);
                            myLog.closeLog();
                        }
                        else
                        {
                            using (WebResponse response = we.Response)
                            {
                                HttpWebResponse httpResponse = (HttpWebResponse)response;
                                using (Stream data = response.GetResponseStream())
                                using (var reader = new StreamReader(data))
                                {
                                    reader.ReadToEnd();
                                }
                                myLog.writeToLog("Se ha registrado un error del tipo: " + httpResponse.StatusCode);
                                myLog.closeLog();
                            }
                        }
                        #region Cambiamos el mensaje de respuesta en base de datos
                        // After a WebException the same offline substitution runs as for a bad
                        // return code; services not listed leave outMessageWs empty.
                        switch (this.serviceName)
                        {
                            case "login4":
                                outMessageWs = this.buildLogin4ResponseNoConnect();
                                break;
                            case "session_begin4":
                                myLog.writeToLog("Creamos la sesión en base de datos...");
                                String sessionID4b = this.xmlcontrol.creaSesionSQLite(xmlOut, "session_begin", this.message);
                                outMessageWs = this.buildSessionBegin4ResponseNoConnect(sessionID4b);
                                break;
                            case "session_end4":
                                this.xmlcontrol.creaSesionSQLite(xmlOut, "session_end", this.message);
                                this.xmlcontrol.refreshUserActive();
                                outMessageWs = this.buildSessionEnd4ResponseNoConnect();
                                break;
                        }
                        #endregion Cambiamos el mensaje de respuesta en base de datos
                    }
                    #endregion Execute WS
                }
                else
                {
                    // Each case builds its reply from local data. Services not listed leave
                    // outMessageWs empty, and that empty string still goes through the Result
                    // transform.
                    myLog.writeToLog("NO hay conexión a Internet...");
                    Console.WriteLine("NO hay conexión a Internet...");
                    myLog.writeToLog("serviceName >> " + this.serviceName);
                    switch (this.serviceName)
                    {
                        case "login2":
                            myLog.writeToLog("Recupero de SQLite los datos del alumno e instructor...");
                            String outSQLite = this.xmlcontrol.recuperaMemberSQLite(this.message);
                            myLog.writeToLog("Respuesta de SQLite\n" + outSQLite);
                            // An empty SQLite result means the member was not found locally. The
                            // fixed error reply uses the operation name as its root element, not
                            // the service name, and carries RETURN_CODE 666.
                            if (outSQLite == "")
                            {
                                outMessageWs =
                                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                    "<" + operation + ">" +
                                        "<RETURN_CODE>666</RETURN_CODE>" +
                                        "<RETURN_MESSAGE>Error: NameResolutionFailure</RETURN_MESSAGE>" +
                                    "</" + operation + ">";
                            }
                            else
                            {
                                outMessageWs = outSQLite;
                            }
                            break;
                        case "login3":
                            myLog.writeToLog("Recupero de SQLite los datos del alumno e instructor...");
                            String outSQLite3 = this.xmlcontrol.recuperaMemberSQLite(this.message);
                            myLog.writeToLog("Respuesta de SQLite\n" + outSQLite3);
                            // Same handling as login2, including the fixed error reply when SQLite
                            // returns nothing.
                            if (outSQLite3 == "")
                            {
                                outMessageWs =
                                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                                    "<" + operation + ">" +
                                        "<RETURN_CODE>666</RETURN_CODE>" +
                                        "<RETURN_MESSAGE>Error: NameResolutionFailure</RETURN_MESSAGE>" +
                                    "</" + operation + ">";
                            }
                            else
                            {
                                outMessageWs = outSQLite3;
                            }
                            break;
                        case "login4":
                            myLog.writeToLog("Conectamos en modo Offline");
                            // The answer comes from readFromCerberusCache and is used without any
                            // empty-result check.
                            outMessageWs = this.buildLogin4ResponseNoConnect();
                            break;
                        case "session_begin":
                            myLog.writeToLog("xmlOut\n" + xmlOut);
                            myLog.writeToLog("Creamos la sesión en base de datos...");
                            // session_begin and session_begin4 both record the session as
                            // "session_begin"; they differ only in the envelope built around the
                            // returned ID.
                            String sessionID = this.xmlcontrol.creaSesionSQLite(xmlOut, "session_begin", this.message);
                            outMessageWs = this.buildSessionBeginResponseNoConnect(sessionID);
                            break;
                        case "session_begin4":
                            myLog.writeToLog("xmlOut\n" + xmlOut);
                            myLog.writeToLog("Creamos la sesión en base de datos...");
                            String sessionID4 = this.xmlcontrol.creaSesionSQLite(xmlOut, "session_begin", this.message);
                            outMessageWs = this.buildSessionBegin4ResponseNoConnect(sessionID4);
                            break;
                        case "session_end2":
                            myLog.writeToLog("xmlOut\n" + xmlOut);
                            myLog.writeToLog("Finalizamos la sesión en base de datos...");
                            this.xmlcontrol.creaSesionSQLite(xmlOut, "session_end", this.message);
                            outMessageWs = this.buildSessionEndResponseNoConnect();
                            break;
                        case "session_end4":
                            myLog.writeToLog("xmlOut\n" + xmlOut);
                            myLog.writeToLog("Finalizamos la sesión en base de datos...");
                            this.xmlcontrol.creaSesionSQLite(xmlOut, "session_end", this.message);
                            outMessageWs       = this.buildSessionEnd4ResponseNoConnect();
                            // Here the active user is refreshed after the reply is built; the
                            // reply does not depend on the refresh.
                            this.xmlcontrol.refreshUserActive();
                            break;
                        case "save_student_picture":
                            myLog.writeToLog("Guardo la foto del alumno...");
                            // The result of saving the picture is only logged; the reply always
                            // reports success.
                            String resultFoto = this.xmlcontrol.saveStudentPicture(this.message);
                            myLog.writeToLog("Guardada la foto del alumno " + resultFoto);
                            outMessageWs      = this.buildSaveStudentPictureResponseNoConnect();
                            break;
                        case "save_student_picture4":
                            myLog.writeToLog("Guardo la foto del alumno...");
                            String resultFoto4 = this.xmlcontrol.saveStudentPicture(this.message);
                            myLog.writeToLog("Guardada la foto del alumno " + resultFoto4);
                            outMessageWs       = this.buildSaveStudentPicture4ResponseNoConnect();
                            break;
                    }
                }
                // The reply XSL is the service name with "Result" appended, for example
                // "D/login4Result.xsl".
                xslTransform = this.cfg.getDataDir() + "/" + this.serviceName + "Result.xsl";
                outMessage   = XML.buildSOAPMessage(outMessageWs, xslTransform, "utf-8");
                myLog.writeToLog("SoapResponse: " + outMessage);
            }
            // Reached on every path except logout, including when the data directory is missing.
            myLog.closeLog();
            if (callback != null) callback(outMessage);
        }

#region Métodos auxiliares
        /*
         * Método para enviar por socket a la máquina de fingerprint para ejecutar el WS que actualiza los usuarios.
         */
        private String simpleSocketMessage(String message)
        {
            // The caller's SOAP envelope is sent to the fingerprint service and endpoint from
            // configuration, and the raw reply is returned.
            String response = String.Empty;
            // Replace is case-sensitive, so only the exact text "UTF-8" changes; a lowercase
            // "utf-8" declaration is left as it is.
            message         = message.Replace("UTF-8", "US-ASCII");
            try
            {
                response = SMKCOM.SOAP.performSOAPOperation(message, this.cfg.getFPService(), this.cfg.getFpEndPoint());
            }
            catch (WebException we)
            {
                // On a WebException the error body is printed and an empty string is returned;
                // other exceptions reach the caller.
                if (we.Response == null)
                {
                    Console.WriteLine("ERROR (simpleSocketMessage): Repuesta vacía");
                }
                else
                {
                    using (WebResponse wresponse = we.Response)
                    {
                        using (Stream data = wresponse.GetResponseStream())
                        using (var reader = new StreamReader(data))
                        {
                            string text = reader.ReadToEnd();
                            Console.WriteLine(text);
                        }
                    }
                }
            }
            return response;
        }

        /*
         * This method is used to update the students Database
         * This is done by sending to the fingerprint computer the serialnumber so it knows the database will be located for this Gym
         * It requests the members XML from the fingerprint station and injects it locally
         */
        private int updateFP(String inputText)
        {
            // Always returns 0. Any failure, whether from the fingerprint call or from
            // insertMembers, is logged and swallowed. It uses myLog and xmlcontrol, so it needs a
            // worker run to have created them.
            try
            {
                myLog.writeToLog("updateFP >> inputText: " + inputText);
                // This local serialNumber hides the field of the same name; its value comes from
                // inputText, not from the last request.
                String serialNumber     = XML.getElement(inputText, "SERIAL_NUMBER");
                // The serial number is concatenated as-is, so it must not contain XML markup
                // characters.
                String messageToFpStation =
              "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<SOAP-ENV:Envelope" +
                        " SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"" +
                        " xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                        " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"" +
                        " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"" +
                        " xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\">" +
                    "<SOAP-ENV:Body>" +
                        "<ns6142:getMembers xmlns:ns6142=\"http://tempuri.org\">" +
                            "<__numeric_0>" +
                                "<serialNumber xsi:type=\"xsd:string\">" + serialNumber + "</serialNumber>" +
                            "</__numeric_0>" +
                        "</ns6142:getMembers>" +
                    "</SOAP-ENV:Body>" +
                "</SOAP-ENV:Envelope>";

                String membersList      = simpleSocketMessage(messageToFpStation);
                myLog.writeToLog("membersList: " + membersList);
                this.xmlcontrol.insertMembers(membersList);
            }
            catch (Exception e)
            {
                myLog.writeToLog("ERROR updateFP\n" + e.Message + "\n" + e.StackTrace);
            }
            return 0;
        }

        /*
         * Check if WebService is reachable
         */
        public int checkWS(String endPoint)
        {
            // Returns 1 if the probe call finishes without an exception and 0 otherwise; the reply
            // content is printed but never checked.
            try
            {
                // The argument is overwritten with the configured endpoint, so the value passed in
                // has no effect. If cfg is still null, the resulting exception is caught and 0 is
                // returned.
                endPoint                = this.cfg.getEndPoint();
                Console.WriteLine("endPoint: " + endPoint);
                String xslTransform = this.cfg.getDataDir() + "/checkWS.xsl";
                String xmlOut       = XML.buildSOAPMessage(buildCheckWS(), xslTransform, "utf-8");
                Console.WriteLine("checkWS");
                Console.WriteLine(xmlOut);
                String outMessageWs = SMKCOM.SOAP.performSOAPOperation(xmlOut, "checkWSSoc", endPoint);
                Console.WriteLine("SOAPResponseWS");
                Console.WriteLine(outMessageWs);
                return 1;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error checkWS: " + e.Message);
                return 0;
            }
        }

        public static String buildCheckWS()
        {
            // This fixed probe envelope is passed through checkWS.xsl before it is sent.
            String xmlResponse =
             "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<SOAP-ENV:Envelope" +
                        " SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"" +
                        " xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                        " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"" +
                        " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"" +
                        " xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\">" +
                    "<SOAP-ENV:Body>" +
                        "<ns3715:checkWSSoc xmlns:ns3715=\"http://tempuri.org\">" +
                            "<__numeric_0>" +
                                "<KEY xsi:type=\"xsd:string\">0123456789</KEY>" +
                            "</__numeric_0>" +
                        "</ns3715:checkWSSoc>" +
                    "</SOAP-ENV:Body>" +
                "</SOAP-ENV:Envelope>";
            return xmlResponse;
        }

        /*
         * Build the Login respons when Connection is close.
         */
        public String buildLogin4ResponseNoConnect()
        {
            // Replaces the shared xmlcontrol with a new instance, which the worker then keeps
            // using. The cache text is returned unchecked.
            this.xmlcontrol = new XMLControl();
            String outSQLite = this.xmlcontrol.readFromCerberusCache();
            return outSQLite;
        }

        public String buildSessionBeginResponseNoConnect(String sessionID)
        {
            // Fixed success envelope with RETURN_CODE 0. sessionID is inserted without escaping,
            // so it must not contain XML markup. It is used only for offline session_begin.
            String xmlResponse =
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
                "<SOAP-ENV:Envelope" +
                        " SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"" +
                        " xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                        " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"" +
                        " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"" +
                        " xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\"" +
                        " xmlns:tns=\"urn:fenbetoWSDL\">\n" +
                    "\t<SOAP-ENV:Body>\n" +
                        "\t\t<ns1:session_beginResponse xmlns:ns1=\"urn:fenbetoWSDL\">" +
                            "<session_begin xsi:type=\"tns:session_begin_response\">" +
                                "<RETURN_CODE xsi:type=\"xsd:string\">0</RETURN_CODE>" +
                                "<RETURN_MESSAGE xsi:type=\"xsd:string\">Mensaje OK</RETURN_MESSAGE>" +
                                "<SESSION_ID xsi:type=\"xsd:string\">" + sessionID + "</SESSION_ID>" +
                            "</session_begin>" +
                        "</ns1:session_beginResponse>" +
                    "</SOAP-ENV:Body>" +
                "</SOAP-ENV:Envelope>";
            return xmlResponse;
        }

        public String buildSessionBegin4ResponseNoConnect(String sessionID)
        {
            // Same shape as the session_begin envelope, but with session_begin4 element names; it
            // is used whenever session_begin4 falls back to local data.
            String xmlResponse =
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
                "<SOAP-ENV:Envelope" +
                        " SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"" +
                        " xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                        " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"" +
                        " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"" +
                        " xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\"" +
                        " xmlns:tns=\"urn:fenbetoWSDL\">\n" +
                    "\t<SOAP-ENV:Body>\n" +
                        "\t\t<ns1:session_begin4Response xmlns:ns1=\"urn:fenbetoWSDL\">" +
                            "<session_begin4 xsi:type=\"tns:session_begin4_response\">" +
                                "<RETURN_CODE xsi:type=\"xsd:string\">0</RETURN_CODE>" +
                                "<RETURN_MESSAGE xsi:type=\"xsd:string\">Mensaje OK</RETURN_MESSAGE>" +
                                "<SESSION_ID xsi:type=\"xsd:string\">" + sessionID + "</SESSION_ID>" +
                            "</session_begin4>" +
                        "</ns1:session_begin4Response>" +
                    "</SOAP-ENV:Body>" +
                "</SOAP-ENV:Envelope>";
            return xmlResponse;
        }

        public String buildSessionEndResponseNoConnect()
        {
            // Fixed success envelope without a session ID, used for offline session_end2.
            String xmlResponse =
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<SOAP-ENV:Envelope" +
                    " SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"" +
                    " xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"" +
                    " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"" +
                    " xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\"" +
                    " xmlns:tns=\"urn:fenbetoWSDL\">" +
                "<SOAP-ENV:Body>" +
                    "<ns1:session_endResponse xmlns:ns1=\"urn:fenbetoWSDL\">" +
                        "<session_end xsi:type=\"tns:session_end_response\">" +
                            "<RETURN_CODE xsi:type=\"xsd:string\">0</RETURN_CODE>" +
                            "<RETURN_MESSAGE xsi:type=\"xsd:string\">Mensaje OK</RETURN_MESSAGE>" +
                        "</session_end>" +
                    "</ns1:session_endResponse>" +
                "</SOAP-ENV:Body>" +
                "</SOAP-ENV:Envelope>";
            return xmlResponse;
        }

        public String buildSessionEnd4ResponseNoConnect()
        {
            // session_end4 counterpart of the session_end envelope, returned for every local
            // fallback of that service.
            String xmlResponse =
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<SOAP-ENV:Envelope" +
                    " SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"" +
                    " xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"" +
                    " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"" +
                    " xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\"" +
                    " xmlns:tns=\"urn:fenbetoWSDL\">" +
                "<SOAP-ENV:Body>" +
                    "<ns1:session_end4Response xmlns:ns1=\"urn:fenbetoWSDL\">" +
                        "<session_end4 xsi:type=\"tns:session_end4_response\">" +
                            "<RETURN_CODE xsi:type=\"xsd:string\">0</RETURN_CODE>" +
                            "<RETURN_MESSAGE xsi:type=\"xsd:string\">Mensaje OK</RETURN_MESSAGE>" +
                        "</session_end4>" +
                    "</ns1:session_end4Response>" +
                "</SOAP-ENV:Body>" +
                "</SOAP-ENV:Envelope>";
            return xmlResponse;
        }

        public String buildSaveStudentPictureResponseNoConnect()
        {
            // Here RETURN_CODE is typed xsd:int instead of xsd:string as in the session envelopes;
            // its value is still 0.
            String xmlResponse =
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<SOAP-ENV:Envelope" +
                    " SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"" +
                    " xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"" +
                    " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"" +
                    " xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\"" +
                    " xmlns:tns=\"urn:fenbetoWSDL\">" +
                "<SOAP-ENV:Body>" +
                    "<ns1:save_student_pictureResponse xmlns:ns1=\"urn:fenbetoWSDL\">" +
                        "<save_student_picture xsi:type=\"tns:save_student_picture_response\">" +
                            "<RETURN_CODE xsi:type=\"xsd:int\">0</RETURN_CODE>" +
                            "<RETURN_MESSAGE xsi:type=\"xsd:string\">Mensaje Ok</RETURN_MESSAGE>" +
                        "</save_student_picture>" +
                    "</ns1:save_student_pictureResponse>" +
                "</SOAP-ENV:Body>" +
                "</SOAP-ENV:Envelope>";
            return xmlResponse;
        }

        public String buildSaveStudentPicture4ResponseNoConnect()
        {
            String xmlResponse =
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<SOAP-ENV:Envelope" +
                    " SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"" +
                    " xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"" +
                    " xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"" +
                    " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"" +
                    " xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\"" +
                    " xmlns:tns=\"urn:fenbetoWSDL\">" +
                "<SOAP-ENV:Body>" +
                    "<ns1:save_student_picture4Response xmlns:ns1=\"urn:fenbetoWSDL\">" +
                        "<save_student_picture4 xsi:type=\"tns:save_student_picture4_response\">" +
                            "<RETURN_CODE xsi:type=\"xsd:int\">0</RETURN_CODE>" +
                            "<RETURN_MESSAGE xsi:type=\"xsd:string\">Mensaje Ok</RETURN_MESSAGE>" +
                        "</save_student_picture4>" +
                    "</ns1:save_student_picture4Response>" +
                "</SOAP-ENV:Body>" +
                "</SOAP-ENV:Envelope>";
            return xmlResponse;
        }

        public String getVersionDLL()
        {
            // Fixed string that is only written to the log on each request.
            String version = "1.201506091100";
            return version;
        }
#endregion Métodos auxiliares
	}
}
