/*
 * Moves member, fingerprint, session and active-user data between XML strings and a set of XML
 * files under ./Data/Socrates, plus two caches created per instance. Most methods pull named
 * fields out of an incoming XML string, write them (or the whole message) to a fixed input file,
 * call WMI.dbFunc with a one-item transaction name, and some then read the matching response file
 * and delete it. Each method opens its own LOG on its own log file and closes it before returning.
 * Every file path is fixed, so overlapping calls of the same transaction would write, read and
 * delete the same files. readFromCerberusCache is the one method that builds a reply itself,
 * assembling a guest login envelope from settings held in the local cache.
 */
namespace TelviRel
{

    using System;//just for exceptions
    using System.Xml;//for XML reading and writing
    using System.IO;//for disk operations
    using System.Text;//for encoding
    using System.Collections.Generic;//just for lists

    using TelviRel;
    using TorleRen;
    using SMKCOM;

    /// <summary>
    /// Class for reading and writing XML files.
    /// </summary>
    public class XMLControl
    {
        #region CLASS ATTRIBUTES
        //--------------------
        FPCache dbFP;
        /// <summary>
        /// Read only by readFromCerberusCache, which fetches each guest setting by key; the dbFP
        /// field above is used only by insertMembers.
        /// </summary>
        CerberusCache localDB;

      
        #endregion

        #region PUBLIC FUNCTIONS
        //------------------
        public XMLControl()
        {
            // Both caches are created once per instance and no other member reassigns them, so
            // every call on the same XMLControl uses the same two objects.
            dbFP = new FPCache();
            localDB = new CerberusCache();
        }

        /// <summary>
        /// Finds the fingerprint element for the given user type and returns an ErrorNum code cast
        /// to int. A missing fingerprint element, or any exception, gives ERROR_FIELD_NOT_FOUND.
        /// nTry 0 gives ERROR_UNKNOWN_USER. Any other nTry appends an id element to the request's
        /// root and writes the new XML back through request, then returns OK.
        /// </summary>
        public int  getIdfromFP(ref string request, int users_types, int nTry)
        {
            try
            {
                // declare and load request
                string fpNodeNameIn = "", idNodeNameOut = "";
                XmlDocument xmlRequest = new XmlDocument();
                // LoadXml throws on malformed text. The catch below maps that to
                // ERROR_FIELD_NOT_FOUND as well, so a caller gets the same code for a parse
                // failure as for a missing field.
                xmlRequest.LoadXml(request);

                // switch selecting aim and output name strings
                if (users_types == (int)UserType.MEMBER_STUDENT)
                {
                    fpNodeNameIn = "STUDENT_FINGERPRINT";
                    idNodeNameOut = "STUDENT_ID";
                }
                else
                {
                    fpNodeNameIn = "INSTRUCTOR_FINGERPRINT";
                    idNodeNameOut = "INSTRUCTOR_ID";
                }

                // list and get fingerprint node value
                XmlNodeList finger = xmlRequest.GetElementsByTagName(fpNodeNameIn);
                // GetElementsByTagName matches by exact, case-sensitive name at any depth. When
                // several elements match, only the first one's text is read.
                if (finger.Count == 0)
                    return (int)TorleRen.ErrorNum.ERROR_FIELD_NOT_FOUND;
                string sValFinger = finger.Item(0).InnerText;

                // register keeps -1, so with nTry 0 the method stops here, and with any other nTry
                // the appended id text is "-1".
                int register = -1;
                if (register == -1 && nTry == 0)
                    return (int)TorleRen.ErrorNum.ERROR_UNKNOWN_USER;

                // create and insert value to output node
                XmlElement nodeId = xmlRequest.CreateElement(idNodeNameOut);
                nodeId.AppendChild(xmlRequest.CreateTextNode(register.ToString()));
                // The id element goes after all existing children of the root. request is assigned
                // only after the document is complete, so on any exception the caller's string is
                // left as it came in.
                xmlRequest.DocumentElement.AppendChild(nodeId);

                // set out value
                request = xmlRequest.OuterXml;

            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR (getIdFromFP): " + e.Message);
                return (int)TorleRen.ErrorNum.ERROR_FIELD_NOT_FOUND;
            }

            return (int)TorleRen.ErrorNum.OK;
        }

        /// <summary>
        /// For every member element, passes its first three child nodes, by position, as id, name
        /// and fingerprint to dbFP.insertNewMember, then returns OK. The method has no try/catch,
        /// so a parse error reaches the caller. A member with fewer than three child nodes also
        /// throws to the caller, and members inserted before the failure stay inserted.
        /// </summary>
        public int insertMembers(string studentsList)
        {
            LOG log = new LOG();
            log.setLogFile("./Data/Socrates/members.log");
            log.openLogFile(false);
            // The raw list is logged before it is parsed, so a list that fails to load is still
            // recorded in members.log.
            log.writeToLog(studentsList);
            log.closeLog();

            XmlDocument xmlMembers = new XmlDocument();
            xmlMembers.LoadXml(studentsList);

            XmlNodeList memberList = xmlMembers.GetElementsByTagName("member");
            foreach (XmlNode member in memberList)
            {
                // Children are read by index, not by name. A reordered element, or an XML comment
                // placed among the children, shifts which text lands in id, name and fp.
                string id = member.ChildNodes[0].InnerText;
                string name = member.ChildNodes[1].InnerText;
                string fp = member.ChildNodes[2].InnerText;

                dbFP.insertNewMember(id, name, fp);
                        
            }
            return (int)TorleRen.ErrorNum.OK;
         }

        /// <summary>
        /// Copies the two fingerprint fields and SERIAL_NUMBER from message into recuperaMember.xml
        /// and runs the recuperaMember transaction. It then returns the text of responseMember.xml
        /// unchanged. Any exception is logged and printed, and the method then returns an empty
        /// string.
        /// </summary>
        public string recuperaMemberSQLite(string message)
        {
            LOG log = new LOG();
            log.setLogFile("./Data/Socrates/recuperaMember.log");
            log.openLogFile(false);

            string strResponse = "";
            XmlTextWriter xtw = null;
            try
            {
                 XmlDocument xml = new XmlDocument();
                 xml.LoadXml(message);
                 log.writeToLog("MESSAGE\n" + message);

                 // XmlTextWriter creates or overwrites the input file. It is declared before the
                 // try so the catch can close it and release the file after a failure.
                 xtw = new XmlTextWriter("./Data/Socrates/recuperaMember.xml", Encoding.UTF8);
                 xtw.Formatting = Formatting.Indented;
                 xtw.WriteStartDocument();

                 // Write ROOT node
                 xtw.WriteStartElement("recuperaMember");

                //STUDENT FINGERPRINT
                string[] fpFields = { "STUDENT_FINGERPRINT", "INSTRUCTOR_FINGERPRINT", "SERIAL_NUMBER" };

                // loop over fpFields names and get node value from XML tag name list
                foreach (string fpName in fpFields)
                {
                    // All three names must be present. Item(0) on an empty list returns null and
                    // reading InnerText then throws, which aborts the call before dbFunc runs.
                    XmlNodeList buff = xml.GetElementsByTagName(fpName);
                    string val = buff.Item(0).InnerText;
                    xtw.WriteElementString(fpName, val);
                }


                xtw.WriteEndElement();
                xtw.WriteEndDocument();
                // The writer is flushed and closed before dbFunc so the input file is fully
                // written and released when the transaction runs.
                xtw.Flush();
                xtw.Close();

                WMI wmi = new WMI();
                string[] transac = { "recuperaMember" };

                // The response file is opened as soon as dbFunc returns. If it does not exist,
                // StreamReader throws FileNotFoundException and the method returns an empty
                // string.
                wmi.dbFunc(transac);

                // Recoger respuesta
                log.writeToLog("Cargo el fichero de respuesta...");

                string file = "./Data/Socrates/responseMember.xml";

                //Pass the file path and file name to the StreamReader constructor
                StreamReader sr = new StreamReader(file);
                //Read the whole file
                string request = sr.ReadToEnd();
                //Close the file
                sr.Close();

                log.writeToLog("El fichero contiene\n" + request);

                strResponse = request;

                // Eliminar el fichero de respuesta
                log.writeToLog("Elimino el fichero de respuesta " + file);
                // Deleting the response after it is read means a later call cannot pick up this
                // old file if no new one is written.
                if (File.Exists(file))
                {
                    log.writeToLog("El fichero " + file + " existe...");
                    File.Delete(file);
                }

                log.writeToLog("FIN recuperaMemberSQLite");
            }
            catch (Exception e)
            {
                // Closes a writer left open by a failure in field copying, so the input file is
                // not kept locked.
                if (xtw != null) xtw.Close();
                log.writeToLog("Error recuperaMemberSQLite:\n" + e.Message + "\n"+ e.StackTrace);
                log.closeLog();
                Console.WriteLine("Error recuperaMemberSQLite:\n" + e.Message + "\n" + e.StackTrace);
            }
            log.closeLog();
            return strResponse;
        }

        /// <summary>
        /// Writes nine profile fields taken from serverResponse, followed by the two fingerprint
        /// fields and SERIAL_NUMBER from message, into anadeMember.xml. It then runs the
        /// anadeMember transaction. No response file is read and nothing is returned; failures are
        /// only logged and printed.
        /// </summary>
        public void anadeNuevoMemberSQLite(string serverResponse, string message)
        {
            LOG log = new LOG();
            log.setLogFile("./Data/Socrates/anadeMember.log");
            log.openLogFile(false);

            XmlTextWriter xtw = null;
            try
            {
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(serverResponse);
                log.writeToLog("SERVERRESPONSE\n" + serverResponse);

                xtw = new XmlTextWriter("./Data/Socrates/anadeMember.xml", Encoding.UTF8);
                xtw.Formatting = Formatting.Indented;
                xtw.WriteStartDocument();

                // Write ROOT node
                xtw.WriteStartElement("anadeMember");

                //STUDENT FINGERPRINT
                string[] fpFields = { "STUDENT_ID","STUDENT_NAME","STUDENT_AGE","STUDENT_GENDER","STUDENT_POSTAL_CODE", "STUDENT_PICTURE", "INSTRUCTOR_ID", "INSTRUCTOR_NAME", "INSTRUCTOR_PICTURE"};

                // loop over fpFields names and get node value from XML tag name list
                foreach (string fpName in fpFields)
                {
                    // Each of the nine names is required. The first one missing throws and stops
                    // the call before dbFunc, and the catch closes the partly written
                    // anadeMember.xml.
                    XmlNodeList buff = xml.GetElementsByTagName(fpName);
                    string val = buff.Item(0).InnerText;
                    xtw.WriteElementString(fpName, val);
                }

                // Leemos el parametro Message
                XmlDocument xmlMessage = new XmlDocument();
                // message is parsed only after the profile fields are written, so a malformed
                // message also leaves a partial input file and no transaction run.
                xmlMessage.LoadXml(message);
                log.writeToLog("MESSAGE\n" + message);

                string[] fpFields2 = { "STUDENT_FINGERPRINT", "INSTRUCTOR_FINGERPRINT", "SERIAL_NUMBER" };

                foreach (string fpName in fpFields2)
                {
                    XmlNodeList fingerNodeList = xmlMessage.GetElementsByTagName(fpName);
                    string fingerValue = fingerNodeList.Item(0).InnerText;
                    xtw.WriteElementString(fpName, fingerValue);
                }


                xtw.WriteEndElement();
                xtw.WriteEndDocument();
                xtw.Flush();
                xtw.Close();

                WMI wmi = new WMI();
                string[] transac = { "anadeMember" };

                wmi.dbFunc(transac);

                log.writeToLog("FIN anadeMembersSQLite");
            }
            catch (Exception e)
            {
                if (xtw != null) xtw.Close();
                log.writeToLog("Error anadeMembersSQLite:\n" + e.Message + "\n" + e.StackTrace);
                log.closeLog();
                Console.WriteLine("Error anadeMembersSQLite:\n" + e.Message + "\n" + e.StackTrace);
            }
            log.closeLog();
        }

        /// <summary>
        /// Sends the two fingerprint fields, SERIAL_NUMBER and offLine to the actFingerPrint
        /// transaction. It then reads STUDENT_ID and INSTRUCTOR_ID from responseActFingerPrint.xml
        /// and appends both to the caller's request XML. Failures are logged and printed, not
        /// thrown.
        /// </summary>
        public void actFingerPrint(ref string request, string offLine)
        {
            LOG log = new LOG();
            log.setLogFile("./Data/Socrates/actFingerPrint.log");
            log.openLogFile(false);
            XmlTextWriter xtw = null;
            try
            {
                // The writer is opened before request is parsed, so a malformed request still
                // leaves a partial actFingerPrint.xml behind.
                xtw = new XmlTextWriter("./Data/Socrates/actFingerPrint.xml", Encoding.UTF8);
                xtw.Formatting = Formatting.Indented;
                xtw.WriteStartDocument();

                // Write ROOT node
                xtw.WriteStartElement("actFingerPrint");

                //FINGERPRINT
                XmlDocument xmlMessage = new XmlDocument();
                xmlMessage.LoadXml(request);
                log.writeToLog("MESSAGE\n" + request);

                string[] fpFields = { "STUDENT_FINGERPRINT", "INSTRUCTOR_FINGERPRINT", "SERIAL_NUMBER"};

                // loop over fpFields names and get node value from XML tag name list
                foreach (string fpName in fpFields)
                {
                    XmlNodeList fingerNodeList = xmlMessage.GetElementsByTagName(fpName);
                    string fingerValue = fingerNodeList.Item(0).InnerText;
                    xtw.WriteElementString(fpName, fingerValue);
                }

                // offLine is written as given, as the last child of the root after the three
                // copied fields.
                xtw.WriteElementString("OFFLINE", offLine);
                xtw.WriteEndElement();
                xtw.WriteEndDocument();
                xtw.Flush();
                xtw.Close();

                WMI wmi = new WMI();
                string[] transac = { "actFingerPrint" };

                wmi.dbFunc(transac);

                // Recoger respuesta
                string pathFicheroRes = "./Data/Socrates/responseActFingerPrint.xml";

                // If dbFunc produced no response file, this throws FileNotFoundException and
                // request stays unchanged.
                StreamReader sr = new StreamReader(pathFicheroRes);
                string request2 = sr.ReadToEnd();
                sr.Close();

                XmlDocument xmlResp = new XmlDocument();
                xmlResp.LoadXml(request2);

                // Both ids must be present in the response. A missing one throws before request is
                // replaced, and the response file is then not deleted.
                XmlNodeList idAlumnos = xmlResp.GetElementsByTagName("STUDENT_ID");
                string valAID = idAlumnos.Item(0).InnerText;
            
                XmlNodeList idInstructores = xmlResp.GetElementsByTagName("INSTRUCTOR_ID");
                string valIID = idInstructores.Item(0).InnerText;

                // Add ids
                XmlDocument reqToreturn = new XmlDocument();
                // The ids go at the end of the caller's own root. For example, <R><X/></R> with
                // ids 7 and 9 becomes <R><X
                // /><STUDENT_ID>7</STUDENT_ID><INSTRUCTOR_ID>9</INSTRUCTOR_ID></R>.
                reqToreturn.LoadXml(request);
                
                XmlElement elemAID = reqToreturn.CreateElement("STUDENT_ID");
                elemAID.AppendChild(reqToreturn.CreateTextNode(valAID));
                reqToreturn.DocumentElement.AppendChild(elemAID);

                XmlElement elemIID = reqToreturn.CreateElement("INSTRUCTOR_ID");
                elemIID.AppendChild(reqToreturn.CreateTextNode(valIID));
                reqToreturn.DocumentElement.AppendChild(elemIID);

                // request is replaced only here, so any exception before this line leaves the
                // caller's string as it was.
                request = reqToreturn.OuterXml;


                // Eliminar el fichero de respuesta
                if (File.Exists(pathFicheroRes))
                {
                    File.Delete(pathFicheroRes);
                }
                log.writeToLog("FIN actFingerPrint");
            }
            catch (Exception e)
            {
                if (xtw != null) xtw.Close();
                log.writeToLog("Error actFingerPrint:\n" + e.Message + "\n" + e.StackTrace);
                log.closeLog();
                Console.WriteLine("Error actFingerPrint:\n" + e.Message + "\n" + e.StackTrace);
            }
            log.closeLog();
        }

        /// <summary>
        /// Builds the same anadeMember.xml input as anadeNuevoMemberSQLite, with the same root,
        /// fields and order, but runs the actBBDD transaction. The two methods differ only in the
        /// transaction name and the log file.
        /// </summary>
        public void actBBDDSQLite(string serverResponse, string message)
        {
            LOG log = new LOG();
            log.setLogFile("./Data/Socrates/actBBDDSQLite.log");
            log.openLogFile(false);

            XmlTextWriter xtw = null;
            try
            {
                XmlDocument xml = new XmlDocument();
                xml.LoadXml(serverResponse);
                log.writeToLog("SERVERRESPONSE\n" + serverResponse);

                // Same path as in anadeNuevoMemberSQLite, so the two methods overwrite each
                // other's input file.
                xtw = new XmlTextWriter("./Data/Socrates/anadeMember.xml", Encoding.UTF8);
                xtw.Formatting = Formatting.Indented;
                xtw.WriteStartDocument();

                // Write ROOT node
                xtw.WriteStartElement("anadeMember");

                //STUDENT FINGERPRINT
                string[] fpFields = {"STUDENT_ID", "STUDENT_NAME", "STUDENT_AGE", "STUDENT_GENDER", "STUDENT_POSTAL_CODE", "STUDENT_PICTURE", "INSTRUCTOR_ID", "INSTRUCTOR_NAME", "INSTRUCTOR_PICTURE"};

                // loop over fpFields names and get node value from XML tag name list
                foreach (string fpName in fpFields)
                {
                    XmlNodeList buff = xml.GetElementsByTagName(fpName);
                    string val = buff.Item(0).InnerText;
                    xtw.WriteElementString(fpName, val);
                }

                // Leemos el parametro Message
                XmlDocument xmlMessage = new XmlDocument();
                xmlMessage.LoadXml(message);
                log.writeToLog("MESSAGE\n" + message);

                string[] fpFields2 = { "STUDENT_FINGERPRINT", "INSTRUCTOR_FINGERPRINT", "SERIAL_NUMBER" };

                foreach (string fpName in fpFields2)
                {
                    XmlNodeList fingerNodeList = xmlMessage.GetElementsByTagName(fpName);
                    string fingerValue = fingerNodeList.Item(0).InnerText;
                    xtw.WriteElementString(fpName, fingerValue);
                }

                xtw.WriteEndElement();
                xtw.WriteEndDocument();
                xtw.Flush();
                xtw.Close();

                WMI wmi = new WMI();
                string[] transac = { "actBBDD" };

                wmi.dbFunc(transac);

                log.writeToLog("FIN actBBDDSQLite");
            }
            catch (Exception e)
            {
                if (xtw != null) xtw.Close();
                log.writeToLog("Error actBBDDSQLite:\n" + e.Message + "\n" + e.StackTrace);
                log.closeLog();
                Console.WriteLine("Error actBBDDSQLite:\n" + e.Message + "\n" + e.StackTrace);
            }
            log.closeLog();
        }


        /// <summary>
        /// tipo "session_begin" selects the newSession transaction and returns the SESSION_ID from
        /// its response. Any other tipo selects endSession, writes xmlOut unchanged and returns an
        /// empty string. There is no catch, so exceptions reach the caller; the finally block only
        /// closes the log.
        /// </summary>
        public string creaSesionSQLite(string xmlOut, string tipo, string message)
        {
            LOG log = new LOG();
            log.setLogFile("./Data/Socrates/creaSesionSQLite.log");
            log.openLogFile(false);
            try
            {
                string xmlPath;
                string[] transac = new string[1];

                // The comparison is exact and case-sensitive, so "Session_Begin" or a null tipo
                // takes the endSession branch.
                if (tipo == "session_begin")
                {
                    xmlPath = "./Data/Socrates/newSession.xml";

                    transac[0] = "newSession";


                    //Añadir los datos FP de xmlOut
                    XmlDocument xmlMessage = new XmlDocument();
                    // message is parsed only when a session begins; for endSession it is ignored.
                    xmlMessage.LoadXml(message);

                    XmlNodeList aidList = xmlMessage.GetElementsByTagName("STUDENT_FINGERPRINT");
                    string valAID = aidList.Item(0).InnerText;

                    XmlNodeList iidList = xmlMessage.GetElementsByTagName("INSTRUCTOR_FINGERPRINT");
                    string valIID = iidList.Item(0).InnerText;

                    log.writeToLog("valAID: " + valAID + " >> valIID: " + valIID);

                    // Add ids
                    XmlDocument reqToreturn = new XmlDocument();
                    reqToreturn.LoadXml(xmlOut);

                    // AID and IID carry the fingerprint texts from message and are appended at the
                    // end of xmlOut's root. For example, <S/> with fingerprints f1 and f2 becomes
                    // <S><AID>f1</AID><IID>f2</IID></S>.
                    XmlElement elemAID = reqToreturn.CreateElement("AID");
                    elemAID.AppendChild(reqToreturn.CreateTextNode(valAID));
                    reqToreturn.DocumentElement.AppendChild(elemAID);

                    XmlElement elemIID = reqToreturn.CreateElement("IID");
                    elemIID.AppendChild(reqToreturn.CreateTextNode(valIID));
                    reqToreturn.DocumentElement.AppendChild(elemIID);
                    xmlOut = reqToreturn.OuterXml;

                    log.writeToLog("xmlOut\n" + xmlOut);
            
                }
                else
                {
                    xmlPath = "./Data/Socrates/endSession.xml";

                    transac[0] = "endSession";
                }

                // File.CreateText overwrites any earlier file, and WriteLine adds a line break
                // after the XML.
                StreamWriter sw = File.CreateText(xmlPath);
                sw.WriteLine(xmlOut);
                sw.Close();

                // -- SAVE SESSION -- 
                WMI wmi = new WMI();


                wmi.dbFunc(transac);

                // Stays empty for endSession, which reads no response file.
                string sessionId ="";
            
                // Recoger respuesta
                if (tipo=="session_begin") 
                {
                    string file = "./Data/Socrates/newSessionResponse.xml";
                    //Pass the file path and file name to the StreamReader constructor
                    StreamReader sr = new StreamReader(file);
                    //Read the whole file
                    string request = sr.ReadToEnd();
                    //Close the file
                    sr.Close();

                    XmlDocument xmlRequest = new XmlDocument();
                    xmlRequest.LoadXml(request);

                    XmlNodeList sess_msg = xmlRequest.GetElementsByTagName("SESSION_ID");
                    // Takes the first SESSION_ID at any depth. A response without one throws to
                    // the caller, and the response file is then not deleted.
                    sessionId = sess_msg.Item(0).InnerText;

                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }

                return sessionId;
            }
            finally
            {
                log.closeLog();
            }
        }

        /// <summary>
        /// Writes message unchanged to saveStudentPicture.xml, runs the saveStudentPicture
        /// transaction and returns the first STUDENT_ID in the response. There is no try block: a
        /// missing response file or a response without STUDENT_ID throws to the caller. In the
        /// second case the response file is not deleted.
        /// </summary>
        public string saveStudentPicture(string message)
        {
            LOG log = new LOG();
            log.setLogFile("./Data/Socrates/saveStudentPicture.log");
            log.openLogFile(false);

            string xmlPath;
            string[] transac = { "saveStudentPicture" };

            xmlPath = "./Data/Socrates/saveStudentPicture.xml";


            StreamWriter sw = File.CreateText(xmlPath);
            sw.WriteLine(message);
            sw.Close();

            // -- SAVE PICTURE -- 
            WMI wmi = new WMI();
            wmi.dbFunc(transac);

            string studentId = "";

            // Recoger respuesta
            string file = "./Data/Socrates/saveStudentPictureResponse.xml";
            //Pass the file path and file name to the StreamReader constructor
            StreamReader sr = new StreamReader(file);
            //Read the whole file
            string request = sr.ReadToEnd();
            //Close the file
            sr.Close();

            XmlDocument xmlRequest = new XmlDocument();
            xmlRequest.LoadXml(request);

            XmlNodeList studentIdList = xmlRequest.GetElementsByTagName("STUDENT_ID");
            studentId = studentIdList.Item(0).InnerText;

            if (File.Exists(file))
            {
                File.Delete(file);
            }

            log.closeLog();


            return studentId;

        }


        #region Acctive user

        /// <summary>
        /// Writes message unchanged to checkUserActive.xml, runs the checkUserActive transaction
        /// and returns the raw text of the response file. Any exception is logged and printed, and
        /// the method then returns an empty string.
        /// </summary>
        public string checkUserActiveSQLite(string message)
        {
            LOG log = new LOG();
            log.setLogFile("./Data/Socrates/checkUserActive.log");
            log.openLogFile(false);

            string strResponse = "";
            try
            {
             
                string xmlPath = "./Data/Socrates/checkUserActive.xml";

                // Creamos el xmlin 
                log.writeToLog("Creo el xml de entrada...");

                StreamWriter sw = File.CreateText(xmlPath);
                sw.WriteLine(message);
                sw.Close();

                // Ejecutamos la BBDD 
                WMI wmi = new WMI();
                string[] transac = { "checkUserActive" };
                wmi.dbFunc(transac);

                // Recogemos respuesta
                log.writeToLog("Cargo el xml de respuesta...");

                // The response file name puts Active before User, the reverse of the input file
                // checkUserActive.xml.
                string file = "./Data/Socrates/checkActiveUserResponse.xml";

                //Cargamos el contenido
                StreamReader sr = new StreamReader(file);
                string request = sr.ReadToEnd();
                sr.Close();

                log.writeToLog("El fichero contiene\n" + request);

                // Apuntamos la respueta
                strResponse = request;

                // Eliminar el fichero de respuesta
                log.writeToLog("Elimino el fichero de respuesta " + file);
                if (File.Exists(file))
                {
                    log.writeToLog("El fichero "+ file +" existe...");
                    File.Delete(file);
                }

                log.writeToLog("FIN checkUserActiveSQLite");
            }
            catch (Exception e)
            {
                log.writeToLog("Error checkUserActiveSQLite:\n" + e.Message + "\n" + e.StackTrace);
                log.closeLog();
                Console.WriteLine("Error checkUserActiveSQLite:\n" + e.Message + "\n" + e.StackTrace);
            }
            log.closeLog();
            return strResponse;
        }

        /// <summary>
        /// Writes message unchanged to insertUserActive.xml and runs the insertUserActive
        /// transaction. No response file is read, and failures are only logged and printed.
        /// </summary>
        public void insertActiveUserSQLite(string message) 
        {
            LOG log = new LOG();
            log.setLogFile("./Data/Socrates/insertUserActive.log");
            log.openLogFile(false);

            try
            {

                string xmlPath = "./Data/Socrates/insertUserActive.xml";

                // Creamos el xmlin 
                log.writeToLog("Creo el xml de entrada...");

                StreamWriter sw = File.CreateText(xmlPath);
                sw.WriteLine(message);
                sw.Close();

                // Ejecutamos la BBDD 
                WMI wmi = new WMI();
                string[] transac = { "insertUserActive" };
                wmi.dbFunc(transac);

                log.writeToLog("FIN insertActiveUserSQLite");
            }
            catch (Exception e)
            {
                log.writeToLog("Error insertActiveUserSQLite:\n" + e.Message + "\n" + e.StackTrace);
                log.closeLog();
                Console.WriteLine("Error insertActiveUserSQLite:\n" + e.Message + "\n" + e.StackTrace);
            }
            log.closeLog();
        }

        /// <summary>
        /// Takes no input file. Runs logoutUserActive and returns the raw text of its response
        /// file, or an empty string if any step throws. Nothing is written to the log on success.
        /// </summary>
        public string checkLogoutSQLite()
        {
            LOG log = new LOG();
            log.setLogFile("./Data/Socrates/logoutUserActive.log");
            log.openLogFile(false);

            string strResponse = "";
            try
            {
                // Ejecutamos la BBDD 
                WMI wmi = new WMI();
                string[] transac = { "logoutUserActive"  };
                wmi.dbFunc(transac);

                // Recogemos respuesta
                string file = "./Data/Socrates/logoutUserActiveResponse.xml";

                //Cargamos el contenido
                StreamReader sr = new StreamReader(file);
                string request = sr.ReadToEnd();
                sr.Close();

                // Apuntamos la respueta
                strResponse = request;

                // Eliminar el fichero de respuesta
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            catch (Exception e)
            {
                log.writeToLog("Error checkLogoutSQLite:\n" + e.Message + "\n" + e.StackTrace);
                log.closeLog();
                Console.WriteLine("Error checkLogoutSQLite:\n" + e.Message + "\n" + e.StackTrace);
            }
            log.closeLog();
            return strResponse;
        }

        /// <summary>
        /// Runs the refreshUserActive transaction without an input or response file. strResponse is
        /// never assigned, so the method returns an empty string in every case.
        /// </summary>
        public string refreshUserActive()
        {
            LOG log = new LOG();
            log.setLogFile("./Data/Socrates/refreshUserActive.log");
            log.openLogFile(false);

            string strResponse = "";
            try
            {
                // Ejecutamos la BBDD 
                WMI wmi = new WMI();
                string[] transac = { "refreshUserActive" };
                wmi.dbFunc(transac);


                log.writeToLog("FIN refreshUserActive");
            }
            catch (Exception e)
            {
                log.writeToLog("Error refreshUserActive:\n" + e.Message + "\n" + e.StackTrace);
                log.closeLog();
                Console.WriteLine("Error refreshUserActive:\n" + e.Message + "\n" + e.StackTrace);
            }
            log.closeLog();
            return strResponse;
        }
        #endregion
        #endregion

        /// <summary>
        /// Builds a SOAP login4Response for a guest from settings held in localDB. When
        /// guest_allowed is exactly "false", or when any step throws, it returns the fixed err
        /// envelope instead.
        /// </summary>
        public string readFromCerberusCache()
        {
            // Creamos el log
            LOG log = new LOG();
            log.setLogFile("./Data/Socrates/CerberusCache.log");
            log.openLogFile(false);

            log.writeToLog("Comienzo [readFromCerberusCache]");

            string xmlOut = string.Empty;

            // Fixed refusal envelope with RETURN_CODE 5522. The catch returns it too, so a caller
            // cannot tell a failed read from a refused guest.
            string err = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><SOAP-ENV:Envelope SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:tns=\"urn:fenbetoWSDL\"><SOAP-ENV:Body><ns1:login4Response xmlns:ns1=\"http://tempuri.org\"><login4 xsi:type=\"tns:login_response4\"><RETURN_CODE xsi:type=\"xsd:int\">5522</RETURN_CODE><RETURN_MESSAGE xsi:type=\"xsd:string\">Sesión en modo invitado no permitida</RETURN_MESSAGE></login4></ns1:login4Response></SOAP-ENV:Body></SOAP-ENV:Envelope>";

            // Try / catch
            try
            {
                string guest_allowed = "false";
                string guest_name = "";
                string guest_formative_plan = "";
                string lectures = "";
                int guest_session_time = 0;
                int guest_free_practice_state = 0;
                int guest_alcohol_test_state = 0;

                // Buscamos la información en la BBDD local
                guest_allowed = localDB.selectElements("guest_allowed");
                guest_name = localDB.selectElements("guest_name");
                // Convert.ToInt16 accepts -32768 to 32767. For example, "40000" throws
                // OverflowException and "abc" throws FormatException, both ending in err, while a
                // null string gives 0.
                guest_session_time = Convert.ToInt16( localDB.selectElements("guest_session_time") );
                guest_free_practice_state = Convert.ToInt16(localDB.selectElements("guest_free_practice_state"));
                guest_alcohol_test_state = Convert.ToInt16(localDB.selectElements("guest_alcohol_test_state"));

                guest_formative_plan = localDB.selectElements("guest_formative_plan");
                // Only the &lt; and &gt; entities are turned back into < and >. Others, such as
                // &amp;, stay as stored.
                guest_formative_plan = guest_formative_plan.Replace("&lt;", "<");
                guest_formative_plan = guest_formative_plan.Replace("&gt;", ">");


                // Comprobamos el acceso
                if (guest_allowed == "false")
                {
                    log.writeToLog("guest_allowed desactivado");
                    xmlOut = err;
                }
                else
                {
                    log.writeToLog("guest_allowed activado");

                    // Wrapping the plan in LECTURES gives the stored fragment a single root.
                    // LoadXml below throws for a malformed plan, which sends the method to err.
                    guest_formative_plan = "<?xml version=\"1.0\"?><LECTURES>" + guest_formative_plan + "</LECTURES>";
                    log.writeToLog(guest_formative_plan);

                    XmlDocument xmlLectures = new XmlDocument();
                    xmlLectures.LoadXml(guest_formative_plan);

                    // Each string returned is treated as the contents of one LECTURE and wrapped
                    // back in that element below.
                    string[] lecsList = SMKCOM.XML.getAllElements(guest_formative_plan, "LECTURE");

                    for (int l = 0; l < lecsList.Length; l++)
                    {
                        // cada lectura es la formativa....
                        string lecture = "<?xml version=\"1.0\"?><LECTURE>" + lecsList[l] + "</LECTURE>";
                        log.writeToLog(lecture);

                        XmlDocument xmlLecture = new XmlDocument();
                        xmlLecture.LoadXml(lecture);
                        // The lecture text is split on commas: the first item becomes LECTURE_ID
                        // and each later item a UNIT_ID, with no trimming. For "12,3,4" the output
                        // is lecture 12 holding units 3 and 4. For "12" it is lecture 12 with no
                        // units.
                        string[] unitsList = SMKCOM.XML.getElement(lecture, "LECTURE").Split(',');

                        // State, score, star and objective values are fixed at zero with a maximum
                        // score of 10; only the ids come from the plan.
                        string formUnit = "<LECTURE xsi:type=\"tns:lecture4\">" +
                                                    "<LECTURE_STATE xsi:type=\"xsd:int\">0</LECTURE_STATE>" +
                                                    "<LECTURE_ID xsi:type=\"xsd:int\">" + unitsList[0] + "</LECTURE_ID>" +
                                                    "<LECTURE_CALIFICATION xsi:type=\"xsd:int\">0</LECTURE_CALIFICATION>" +
                                                    "<LECTURE_SCORE xsi:type=\"xsd:int\">0</LECTURE_SCORE>" +
                                                    "<LECTURE_STARS xsi:type=\"xsd:int\">0</LECTURE_STARS>" +
                                                    "<LECTURE_SCOREMAX xsi:type=\"xsd:int\">10</LECTURE_SCOREMAX>" +
                                                    "<LECTURE_OBJECTIVES xsi:type=\"xsd:int\">0</LECTURE_OBJECTIVES>" +
                                                    "<LECTURE_OBJECTIVESMAX xsi:type=\"xsd:int\">0</LECTURE_OBJECTIVESMAX>" +
                                                    "<HIDE_RESULTS xsi:type=\"xsd:boolean\">false</HIDE_RESULTS>";
                        for (int u = 1; u < unitsList.Length; u++)
                        {
                            string unit = String.Concat(  "<UNIT xsi:type=\"tns:unit\">",
                                                            "<UNIT_STATE xsi:type=\"xsd:int\">0</UNIT_STATE>",
                                                            "<UNIT_ID xsi:type=\"xsd:int\">", unitsList[u], "</UNIT_ID>",
                                                            "<UNIT_CALIFICATION xsi:type=\"xsd:int\">0</UNIT_CALIFICATION>",
                                                            "<UNIT_SCORE xsi:type=\"xsd:int\">0</UNIT_SCORE>",
                                                            "<UNIT_STARS xsi:type=\"xsd:int\">0</UNIT_STARS>",
                                                            "<UNIT_SCOREMAX xsi:type=\"xsd:int\">10</UNIT_SCOREMAX>",
                                                            "<UNIT_OBJECTIVES xsi:type=\"xsd:int\">0</UNIT_OBJECTIVES>",
                                                            "<UNIT_OBJECTIVESMAX xsi:type=\"xsd:int\">0</UNIT_OBJECTIVESMAX>",
                                                        "</UNIT>");
                            formUnit += unit; 
                        }
                        formUnit += "</LECTURE>";
                        // Lectures are concatenated in the order the plan lists them.
                        lectures += formUnit;
                    }


             
                    // Each run joined by + is built first, then Concat joins the pieces, turning
                    // the three int settings into decimal text. guest_name and the lecture markup
                    // are inserted as raw text, and STUDENT_ID is fixed at -1000.
                    xmlOut = String.Concat("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                                    "<SOAP-ENV:Envelope SOAP-ENV:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:SOAP-ENC=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:tns=\"urn:fenbetoWSDL\">" +
                                                        "<SOAP-ENV:Body>" +
                                                            "<ns1:login4Response xmlns:ns1=\"http://tempuri.org\">" +
                                                                "<login4 xsi:type=\"tns:login_response4\">" +
                                                                "<STUDENT_PROFILE xsi:type=\"tns:studentProfile\">" +
                                                                    "<STUDENT_ID xsi:type=\"xsd:string\">-1000</STUDENT_ID>" +
                                                                    "<STUDENT_NAME xsi:type=\"xsd:string\">", guest_name, "</STUDENT_NAME>" +
                                                                    "<STUDENT_AGE xsi:type=\"xsd:int\">0</STUDENT_AGE>" +
                                                                    "<STUDENT_GENDER xsi:type=\"xsd:int\">0</STUDENT_GENDER>" +
                                                                    "<STUDENT_POSTAL_CODE xsi:type=\"xsd:string\">-</STUDENT_POSTAL_CODE>" +
                                                                    "<STUDENT_PICTURE xsi:type=\"xsd:string\"></STUDENT_PICTURE>" +
                                                                "</STUDENT_PROFILE>" +
                                                                "<INSTRUCTOR_PROFILE xsi:type=\"tns:instructorProfile\">" +
                                                                    "<INSTRUCTOR_ID xsi:type=\"xsd:string\"></INSTRUCTOR_ID>" +
                                                                    "<INSTRUCTOR_NAME xsi:type=\"xsd:string\"></INSTRUCTOR_NAME>" +
                                                                    "<INSTRUCTOR_PICTURE xsi:type=\"xsd:string\"></INSTRUCTOR_PICTURE>" +
                                                                "</INSTRUCTOR_PROFILE>" +
                                                                "<SESSION_TIME xsi:type=\"xsd:string\">", guest_session_time, "</SESSION_TIME>" +
                                                                "<FREE_EXERCISE xsi:type=\"tns:freeExerciseState\">" +
                                                                    "<FREE_EXERCISE_STATE xsi:type=\"xsd:int\">", guest_free_practice_state, "</FREE_EXERCISE_STATE>" +
                                                                "</FREE_EXERCISE>" +
                                                                "<ALCOHOL_TEST xsi:type=\"tns:alcoholTest\">" +
                                                                    "<ALCOHOL_TEST_STATE xsi:type=\"xsd:int\">", guest_alcohol_test_state, "</ALCOHOL_TEST_STATE>" +
                                                                "</ALCOHOL_TEST>" +
                                                                "<LECTURE_EXERCISE xsi:type=\"tns:lectureExercise\">" +
                                                                    "<LECTURE_EXERCISE_STATE xsi:type=\"int\">0</LECTURE_EXERCISE_STATE>" +
                                                                        lectures +
                                                                "</LECTURE_EXERCISE>" +
                                                                "<RETURN_CODE xsi:type=\"xsd:int\">0</RETURN_CODE>" +
                                                                "<RETURN_MESSAGE xsi:type=\"xsd:string\">Mensaje OK</RETURN_MESSAGE>" +
                                                                "</login4>" +
                                                            "</ns1:login4Response>" +
                                                        "</SOAP-ENV:Body>" +
                                                    "</SOAP-ENV:Envelope>");

                }
                log.writeToLog("xmlOut: " + xmlOut);
                log.writeToLog("Fin [readFromCerberusCache]");
                // The log is closed here on success and in the catch on failure.
                log.closeLog();
            }
            catch (Exception e)
            {
                log.writeToLog("Excepción capturada [readFromCerberusCache]");
                log.writeToLog(e.Message + "\n" + e.StackTrace);
                log.closeLog();
                Console.WriteLine("Comienzo [readFromCerberusCache]");
                // Any exception, whether from the cache, number conversion or plan parsing,
                // replaces a partly built reply with err.
                xmlOut = err; 
            }

            // Devolvemos la respuesta en xmlOut
            return xmlOut;
        }
    }
}
