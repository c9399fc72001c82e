using System;
using System.Net;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Timers;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Management;
using Microsoft.Win32;
using SMKCOM;

namespace TelviRel
{
    /**
     * Clase ReadSessions, clase encargada de leer los direcotrios de logs, de jaltalor y ficheros fuera de este directorio 
     * y enviarlos a procesar, también de dar permisos y compartir carpetas e ir metiendo ficheros en este directorio compartido.
     * */
    public class ReadSessions
    {
        //Objeto encargado de obtener los datos del fichero .ini de configuración.
        ConfigValues cfg;
        //Objeto encargade de enviar mensajes SOAP.
        socratesSOAP soap;

        /**
         * Constructor por defecto, lee el fichero de configuración.
         * */
        public ReadSessions()
        {
            //Leemos el fichero de configuraciones.
            cfg = new ConfigValues();
            // The read result is ignored and checkIniFile is not called. A missing file or section
            // leaves the getters returning "" and fails only when that value is used.
            cfg.readConfigFile(cfg.getConfigFile());
        }

        #region leer ficheros de logs SFM

        /**
         * Método que procesa el directorio de logs genera del SFM, filePath, y los envía a los distintos métodos 
         * en función de su extensión.
         * 
         * @param format Define la extensión del fichero, xml. 
         * 
         * @return : 
         * 0 => OK
         * 3 => KO
         * */
        public int readDataDir(string format) {
            //Obtenemos los ficheros del directorio de logs generado por el SFM
            string[] filePaths = Directory.GetFiles(cfg.getDataDir());
            //Inicializamos la variable donde guardaremos el resultado de cada fichero.
            int result = 0;
            foreach (string filePath in filePaths) {
                //Obtenemos la extensión del fichero leído
                String extension = filePath.Substring(filePath.Length - 3, 3);
                //Procesamos por su tipo.
                if (extension == format) {
                    if(format == "xml") result = readXMLFile(filePath);
                    if (format == "tsn") result = readTransactionLog(filePath);
                }
            }//foreach
            //Si se produce un error, lo devolveremos, sino los ficheros ya se han procesado en sus métodos correspondientes.
            if (result == 3 || result == 2){
                return result;
            } else {
                return 0;
            }
        }

        /**
         * Método que lee el fichero xml que le han indicado y lo envía a procesar.
         * 
         * @param filePath
         * @return 
         * 0 => OK
         * 3 => KO
         * */
        public int readXMLFile(string filePath) {
            //Abrimos el fichero
            StreamReader sr = new StreamReader(filePath);
            try {
                soap = new socratesSOAP();
                // The file is deleted only after sendSOAPMessage returns without throwing. The
                // completion callback is empty, so the reply content does not decide whether the
                // file is kept.
                soap.sendSOAPMessage(sr.ReadToEnd(), new SocratesRequestCompleted(this.SocratesRequestCompleted));
                //Cerramos el fichero.
                sr.Close();
                //Borramos el fichero.
                File.Delete(filePath);
            } catch (Exception e) {
                sr.Close();
                Console.WriteLine("Error readXMLFile: " + e.Message + "\n" + e.StackTrace);
                // A failed file stays in the folder and is retried on later runs, until its last
                // write time is more than 10 days old. Then the next failure deletes it unsent.
                // For example, a file last written 11 days ago is removed on its first failure.
                if (File.GetLastWriteTime(filePath) < System.DateTime.Now.AddDays(-10))
                {
                    File.Delete(filePath);
                    Console.WriteLine("Fichero " + filePath + " eliminado por tener mas de 10 días de antigüedad.");
                }
                else
                {
                    Console.WriteLine("El Fichero " + filePath + " fue creado: " + File.GetLastWriteTime(filePath));
                }
                return 3;
            }
            return 0;
        }

        private void SocratesRequestCompleted(String message) 
        { 
        
        }

        /**
         * Método que lee el fichero tsn (transaction log) que le han indicado y lo envía a procesar.
         * 
         * @param filePath 
         * @return 
         * 0 => OK
         * 3 => KO
         * */
        public int readTransactionLog(string filePath)
        {
            //Debug
            LOG log = new LOG();
            // Each call opens and closes its own log, so a directory of N tsn files opens the log
            // N times.
            log.setLogFile("Data/Socrates/readTransactionLog.log");
            log.openLogFile(false);
            log.writeToLog("Comprobando fichero " + filePath);
            //Abrimos el fichero
            StreamReader sr = new StreamReader(filePath);
            try {
                //Leemos el fichero previamente abierto.
                string fichero = sr.ReadToEnd();
                // The full file content goes into the log before sending, so the log grows by the
                // size of every file processed.
                log.writeToLog("Enviando fichero a performSOAPOperation >> " + fichero + " >> sendLog >> " + cfg.getSFM_logsEndPoint());
                // SOAP envía el fichero al servidor
                SOAP.performSOAPOperation(fichero, "sendLog", cfg.getSFM_logsEndPoint());
                //Cerramos el fichero.
                sr.Close();
                log.writeToLog("Cierro el fichero " + filePath);
                //Borramos el fichero.
                File.Delete(filePath);
                log.writeToLog("Fichero " + filePath + " eliminado");
            }catch(Exception e){
                sr.Close();
                log.writeToLog("Error readTransactionLog: " + e.Message + "\n" + e.StackTrace);
                if (File.GetLastWriteTime(filePath) < System.DateTime.Now.AddDays(-10))
                {
                    File.Delete(filePath);
                    log.writeToLog("Fichero " + filePath + " eliminado por tener mas de 10 días de antigüedad.");
                }
                else
                {
                    log.writeToLog("El Fichero " + filePath + " fue creado: " + File.GetLastWriteTime(filePath));
                }
                log.closeLog();
                return 3;
            }
            log.closeLog();
            return 0;
        }

        #endregion

        #region SQLite

        /**
         * Método que actualiza la tabla de sesiones en SQLite, para asi controlar el tiempo 
         * que una sesión debe estar abierta en la dll y eliminarla si pasa del limite. TableId = 3 
         * que es por defecto en SQLite.
         * 
         * @return 
         * 0 => OK
         * 2 => KO
         * */
        public int updateSesionSQLite()
        {
            LOG log = new LOG();
            log.setLogFile("./Data/Socrates/updateSesionSQLite.log");
            log.openLogFile(false);
            try
            {
                // The work is done in WMI.dbFunc, selected by the single name in the array. Any
                // exception from it becomes return code 2.
                WMI wmi = new WMI();
                string[] arraymessage = { "updateSesionSQLite" };
                wmi.dbFunc(arraymessage);
                log.writeToLog("FIN updateSesionSQLite");
            }
            catch (Exception e)
            {
                log.writeToLog("Error updateSesionSQLite:" + "\n" + e.Message + "\n" + e.StackTrace);
                log.closeLog();
                Console.WriteLine("Error updateSesionSQLite:" + "\n" + e.Message + "\n" + e.StackTrace);
                return 2;
            }
            log.closeLog();
            return 0;
        }

        /**
         * Método que lee los ficheros smklog de SQLite y los envía al SFM.
         * 
         * @return 
         * 0 => OK
         * 2 => KO
         * */
        public int sendLogsSQLite()
        {
            LOG log = new LOG();
            log.setLogFile("./Data/Socrates/sendLogSQLite.log");
            log.openLogFile(false);
            try
            {
                WMI wmi = new WMI();
                string[] arraymessage = { "sendLogsSQLite" };
                wmi.dbFunc(arraymessage);
                log.writeToLog("FIN sendLogsSQLite");
            }
            catch (Exception e)
            {
                log.writeToLog("Error sendLogsSQLite:" + "\n" + e.Message + "\n" + e.StackTrace);
                log.closeLog();
                return 2;
            }
            log.closeLog();
            return 0;
        }

        /**
         * Método de prueba que envía un log de ejemplo tantas veces como se indique.
         * 
         * @param repeticiones Número de envíos.
         * */
        public void testeSendLog(int repeticiones)
        {
            LOG log = new LOG();
            log.setLogFile("./Data/Socrates/testeSendLog.log");
            log.openLogFile(false);
            string respuesta = "";
            // Zero or negative repetitions send nothing. An exception in one iteration is logged
            // and the loop goes on with the next.
            for (int entrada = 1; entrada <= repeticiones; entrada++)
            {
                try
                {
                    log.writeToLog("Entrada número:" + entrada + " de Sendlog");
                    respuesta = LOG.sendLog("PSA2014000985", "CZC3302H7B", "Versi?n: 1.201408191120 [session_end].Net - WebService a dll", "<SIMULATOR_FINISH_RESPONSE><RETURN_CODE>00</RETURN_CODE><RETURN_MESSAGE>Opera??o executada com sucesso.</RETURN_MESSAGE><BEGIN_TIME>2016-06-09 10:39:54</BEGIN_TIME><END_TIME>2014-10-01 11:10:53</END_TIME></SIMULATOR_FINISH_RESPONSE>", "", "webservice", true);
                    log.writeToLog("Respuesta de SendLog: " + respuesta);
                }
                catch (Exception e)
                {
                    log.writeToLog("Error testeSendLog:" + e);
                }
            }
            log.closeLog();
        }

        #endregion

        #region leer ficheros de logs SFM-logs

        /**
         * Método que lee los ficheros sfmlog o smkr del directorio Temp y los envía al SFM.
         * 
         * @param fileType Tipo de archivo a procesar, sfmlog o smkr.
         * @param extension Extensión del archivo a importar, smklog o csv.
         *
         * @return 
         * 0 => OK
         * 3 => KO
         * */
        public int readLogFiles(string fileType, string extension)
        {
            //Debug
            LOG log = new LOG();
            log.setLogFile("./Data/Socrates/read" + fileType + ".log");
            log.openLogFile(false);
            //Serán los resultados del envío del fichero si van mal mostraran con un valor distinto de 0
            int result = 0;
            try
            {
                // Empty arguments throw inside the try, so the caller gets 6 rather than an
                // exception. That code also hides any upload result already set in this call.
                if (fileType == "" || extension == "")
                {
                    throw new Exception("Parámetros vacíos");
                }
                //Obtenemos los ficheros del directorio de logs generado por El SFM
                string[] filePaths;
                String path = "./Temp";
                // Only "smklog" goes to the SFM FTP settings; every other extension uses the
                // Socrates settings.
                string dest = (extension == "smklog") ? "SFM" : "Socrates";
                filePaths = Directory.GetFiles(path);
                foreach (string filePath in filePaths)
                {
                    log.writeToLog("Procesando archivo: " + filePath);
                    //Divido el fichero por el nombre y la extensión
                    String[] splitExt = {"."};
                    // The whole path is split on '.', and the last piece counts as the extension.
                    // "./Temp/run.1.smklog" gives "smklog". A name with no dot gives a piece that
                    // still contains '/', which never equals a real extension.
                    string[] file = filePath.Split(splitExt, StringSplitOptions.RemoveEmptyEntries);
                    string ext = file[file.Length - 1];
                    log.writeToLog("Su extensión es: " + ext);
                    //Lo comparo con el que me han pasado por argumentos
                    if (extension == ext)
                    {
                        log.writeToLog("Enviando fichero: " + filePath);
                        // On success sendFTPFile deletes the local file itself. On failure the
                        // file stays for a later run unless it is older than 10 days.
                        result = sendFTPFile(filePath, dest);
                        if (result == 3)
                        {
                            log.writeToLog("Error al enviar el fichero: " + filePath + " si fue modificado hace mas de 10 días, se procederá a su borrado.");
                        }
                        else
                        {
                            log.writeToLog("Fichero " + filePath + "enviado correctamente a " + dest);
                        }
                    }
                    else if ((extension == "csv" || extension == "smkr") && (ext == "csv" || ext == "smkr"))
                    {
                        //Borramos los csv y smkr
                        log.writeToLog("Eliminando fichero: " + filePath);
                        File.Delete(filePath);
                    }
                }//foreach
            }
            catch (Exception e)
            {
                log.writeToLog("Error:" + e.Message);
                result = 6;
            }
            log.closeLog();
            return result;
        }

        #endregion

        #region enviar ficheros FTP

        /**
         * Método que se encarga de hacer uploading al servidor FTP los ficheros que le lleguen por parámetro
         * o a Socrates o al SFM.
         * 
         * @param filePath Filepath del fichero que se tiene que enviar, viene por parámetro.
         * @param detination Destino del fichero, por defecto Socrates.
         * 
         * 0 => OK
         * 3 => KO
         * */
        public int sendFTPFile(string filePath, string destination = "Socrates")
        {
            //Debug
            LOG log = new LOG();
            log.setLogFile("./Data/Socrates/sendFTPFile.log");
            log.openLogFile(false);
            //0 si todo va correctamente , 3 si ha habido un error.
            int result = 0;
            try
            {
                if (filePath == "")
                {
                    throw new Exception("Parámetros vacíos");
                }
                //Parámetros
                string dirFTP = "";
                string rutaFTP = "";
                string ftpUser = "";
                string ftpPass = "";

                //Leemos los parámetros del fichero de configuración
                log.writeToLog("Conectando con " + destination);
                // Any destination other than exactly "Socrates" uses the SFM settings, so a
                // misspelled destination goes to the SFM server.
                if (destination != "Socrates")
                {
                    dirFTP = cfg.getSFMFtp();
                    rutaFTP = cfg.getSFMDir();
                    ftpUser = cfg.getSFMFTP_User();
                    ftpPass = cfg.getSFMFTP_Pass();
                }
                else
                {
                    dirFTP = cfg.getFtp();
                    rutaFTP = cfg.getDir();
                    ftpUser = cfg.getFTP_User();
                    ftpPass = cfg.getFTP_Pass();
                }
                log.writeToLog("Subiendo al dir " + dirFTP);

                //Datos del fichero a subir
                FileInfo fileInfo = new FileInfo(filePath);
                // The size is in units of 1000 bytes, truncated, and is only written to the log.
                // 999 bytes logs "0" and 2500 bytes logs "2".
                string size = (fileInfo.Length / 1000).ToString();
                string fichero = fileInfo.Name;

                int offset = 0;

                log.writeToLog("El archivo tiene un tamaño de: " + size);
                log.writeToLog("Los datos del envío son:  dirFTP: " + dirFTP + " rutaFTP: " + rutaFTP + " fichero: " + fichero); 
                //Creamos la conexión FTP. dirFTP, rutaFTP, fichero. Protocolo + servidor + ruta + archivo 
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(dirFTP + rutaFTP + fichero);

                //Escribimos el fichero en el buffer:
                request.Method = "STOR"; //Comando FTP
                
                //Autenticación
                request.Credentials = new NetworkCredential(ftpUser, ftpPass);
                request.UsePassive = true;
                request.UseBinary = true;
                request.KeepAlive = false;

                request.Timeout = System.Threading.Timeout.Infinite;
                request.ReadWriteTimeout = System.Threading.Timeout.Infinite;

                //Cargamos el fichero en el buffer
                //Debemos cerrar el FileStream antes de subir el archivo

                FileStream stream = File.OpenRead(filePath);
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                stream.Close();


                //Creamos el stream que utilizaremos para subir
                Stream streamReq = request.GetRequestStream(); 

                //attemptSize => Será el mínimo de los dos valores
                int attemptSize = buffer.Length > 2048 ? 2048 : buffer.Length; 

                //Comenzamos el envío por partes.
                log.writeToLog("Comenzamos el envío");
                while (offset < buffer.Length) {
                    streamReq.Write(buffer, offset, attemptSize); 
                    offset += attemptSize;
                    //attemptSize
                    attemptSize = (buffer.Length - offset) < attemptSize ? buffer.Length - offset : attemptSize;
                }

                //Escribimos el stream en el socket
                streamReq.Flush();
                // Closing the request stream ends the STOR data transfer.
                streamReq.Close(); 

                //Debug
                Console.WriteLine("Archivo enviado correctamente al servidor " + dirFTP);  
                log.writeToLog("Archivo enviado correctamente al servidor " + dirFTP);

                // The local file is removed only after the whole upload finished without an
                // exception.
                if (File.Exists(filePath))
                {
                    Console.WriteLine("Eliminando fichero: " + filePath);
                    log.writeToLog("Eliminando fichero: " + filePath);
                    File.Delete(filePath);
                }
            }
            catch (Exception e)
            {   
                //Debug
                Console.WriteLine("Mensaje Excepción: " + e.Message);
                log.writeToLog("KO : " + e.Message); 
                log.writeToLog("StackTrace: " + e.StackTrace);
                Console.WriteLine("StackTrace: " + e.StackTrace);
                
                // Same retention rule as the other senders: a failed file is kept for retry unless
                // its last write time is more than 10 days old.
                if (File.GetLastWriteTime(filePath) < System.DateTime.Now.AddDays(-10))
                {
                    File.Delete(filePath);
                    Console.WriteLine("Fichero " + filePath + " eliminado por tener mas de 10 días de antigüedad.");
                }
                else
                {
                    Console.WriteLine("El Fichero " + filePath + " fue creado: " + File.GetLastWriteTime(filePath));
                }
                //Return
                result = 3;
            }
            log.closeLog();
            return result;
        }

        #endregion

        #region dar permisos a carpetas

        /**
         * Método que realiza la carpeta destino y darle permisos de forma automática.
         * 
         * @return 
         * 0 => OK
         * 22 => KO
         * */
        public int generateSharedFolder() {
            int result = 0;
            LOG log = new LOG();
            log.setLogFile("./Data/Socrates/generateSharedFolder.log");
            log.openLogFile(false);
            try
            {
                //Creamos el directorio
                string directory = "C:/Telemetry";
                string sharedDirectory = "Telemetry";
                string description = "Directorio generado automáticamente por el batch de Socrates.";
                bool exists = Directory.Exists(directory);
                // CreateDirectory runs only when the folder is missing. The access rule below is
                // added again on every call.
                if (!exists) Directory.CreateDirectory(directory);
                //Confguramos el directorio con Todos FullControl
                DirectoryInfo directoryInfo = new DirectoryInfo(directory);
                DirectorySecurity directorySecurity = directoryInfo.GetAccessControl();
                FileSystemAccessRule fileSystemAccessRule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, InheritanceFlags.None, PropagationFlags.None, AccessControlType.Allow);
                directorySecurity.AddAccessRule(fileSystemAccessRule);
                directoryInfo.SetAccessControl(directorySecurity);

                //Para que el directorio sea compartido y establecer el .. FullControl
                //Se hace mediante wmi, lo que ocasiona C:\Telemetry Compartido
                ManagementClass managementClass = new ManagementClass("Win32_Share");
                ManagementBaseObject inParams = managementClass.GetMethodParameters("Create");

                // Modifica este objeto incluyendo los parámetros de entrada
                inParams["Description"] = description; // Descripción del directorio
                inParams["Name"] = sharedDirectory; // Nombre del directorio compatido
                inParams["Path"] = directory; // Ruta del directorio
                inParams["Type"] = 0; // o STYPE_DISKTREE
                inParams["Access"] = null;
                inParams["Password"] = null;

                // Invocamos al método
                ManagementBaseObject outParams = managementClass.InvokeMethod("Create", inParams, null);

                // Comprobamos que el directorio se haya compartido
                uint returnValue = (uint)outParams.Properties["ReturnValue"].Value;
                const uint SHARE_ALREADY_EXISTS = 22; // Duplicate Share - El código 22 significa que ya está compartido
                const uint SHARE_OK = 0; // Successful Request
                // A return of 22 (share already exists) counts as success, so repeated calls do
                // not fail on the Create step.
                if (returnValue != SHARE_OK && returnValue != SHARE_ALREADY_EXISTS)
                {
                    throw new Exception("Imposible crear o compartir el directorio´. Error (" + returnValue + "): " + getCreateShareReturnCodeDescription(returnValue));
                }

                log.writeToLog("Directorio " + directory + " generado con éxito.");
                /* Se establece la DACL del recurso compartido. El formato SDDL es (AceType;AceFlags;Rights;ObjectGuid;InheritObjectGuid;AccountSid)
                * 
                * - AceType = // A allow / D deny 
                *
                * - Rights = SHARE_CHANGE_ACCESS = FA, SHARE_FULL_ACCESS = 1F01FF, SHARE_READ_ACCESS = 1200A9. The least restrictive right, "Full Control" or 1F01FF, will win.
                *
                * - AccountSid = el SID conocido del usuario Todos (S-1-1-0), en un array binario.
                */
                SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null); //usuario Todos, en cualquier idioma de Windows
                byte[] sidArray = new byte[sid.BinaryLength];
                sid.GetBinaryForm(sidArray, 0);

                // Create a Trustee
                ManagementObject trustee = new ManagementClass(new ManagementPath("Win32_Trustee"), null);
                trustee["Name"] = "Todos"; //el usuario
                trustee["SID"] = sidArray;

                // Create ace
                ManagementObject ace = new ManagementClass(new ManagementPath("Win32_Ace"), null);
                ace["AccessMask"] = 2032127; // SHARE_FULL_CHANGE_PERMISSION - decodes as 00001111 11111111 00000001 11111111
                ace["AceFlags"] = AceFlags.ContainerInherit | AceFlags.ObjectInherit;
                ace["AceType"] = AceType.AccessAllowed;
                ace["Trustee"] = trustee;

                // Create ACL (DACL, more specifically)
                ManagementObject secDescriptor = new ManagementClass(new ManagementPath("Win32_SecurityDescriptor"), null);
                secDescriptor["ControlFlags"] = (int)(ControlFlags.DiscretionaryAclPresent);
                secDescriptor["DACL"] = new object[] { ace };
                ManagementClass shareManager = new ManagementClass("Win32_Share");
                // The share is looked up by the same Name passed to Create, so the two values must
                // stay equal.
                ManagementObject share = new ManagementObject(shareManager.Path + ".Name='" + sharedDirectory + "'");
                share.InvokeMethod("SetShareInfo", new object[] { Int32.MaxValue, description, secDescriptor });

                // Columna M del KB-3062591
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Lsa", true);
                if (regKey != null)
                {
                    regKey.SetValue("LimitBlankPasswordUse", 0, RegistryValueKind.DWord);
                    regKey.Close();
                }
            }
            catch (Exception e)
            {
                log.writeToLog("Error generateSharedFolder:" + e);
                result = (int)ErrorNum.JALTALOR_SHARED_FOLDER_GENERATION_ERROR;
            }

            log.closeLog();
            return result;
        }

        /// Gets the return code description
        private static String getCreateShareReturnCodeDescription(uint returnValue)
        {
            // Return codes of Win32_Share.Create; values not listed are reported as "Unknown".
            switch (returnValue)
            {
                case 0:
                    return "Success";
                case 2:
                    return "Access Denied";
                case 8:
                    return "Unknown Failure";
                case 9:
                    return "Invalid Name";
                case 10:
                    return "Invalid Level";
                case 21:
                    return "Invalid Parameter";
                case 22:
                    return "Duplicate Share";
                case 23:
                    return "Redirect Path";
                case 24:
                    return "Unknown Device or Directory";
                case 25:
                    return "Net Name Not Found";
                default:
                    return "Unknown";
            }
        }
        
        /**
         * Método que copia los ficheros de SAM sistemo SAM a la carpeta compartida desde donde
         * algún SAM podrá leerlos instalados en un único sistema operativo.
         * 
         * @return 
         * 0 => OK
         * 23 => KO
         * */
        public int copyFilesIntoSharedFolder()
        {
            int result = 0;
            LOG log = new LOG();
            log.setLogFile("./Data/Socrates/copyFilesIntoSharedFolder.log");
            log.openLogFile(false);
            try
            {
                //Obtenemos los ficheros del directorio de logs generado por El SFM
                string[] filePaths;
                String path = "./Temp";
                String pathDest = "C:/Telemetry";
                filePaths = Directory.GetFiles(path);
                    
                // The try is outside the loop, so the first file that throws stops the copy of all
                // remaining files and the method returns the copy error code.
                foreach (string filePath in filePaths) {
                    FileInfo fileInfo = new FileInfo(filePath);
                    string file = fileInfo.Name;
                    string ext = fileInfo.Extension;
                    bool copiar = false;

                    log.writeToLog("Procesamos el archivo: " + filePath);

                    //Casos que serán copiados
                    if (ext == ".smkrz" || ext == ".smkt")
                    {
                        copiar = true;
                    }

                    //Los ficheros cumplen requisitos
                    if (copiar)
                    {
                        string dest = pathDest + "/" + file;
                        // Only the destination name changes to .csv; the source keeps its .smkt
                        // name and is not deleted here.
                        if (ext == ".smkt") {
                            //Convierto la extension a csv
                            dest = Path.ChangeExtension(dest, ".csv"); //Path.ChangeExtension throws an ArgumentException if the path specified (input) contains one or more of the invalid characters
                            log.writeToLog(dest + " ha obtenido este resultado a convertirse a .CSV " + dest);
                        }
                        // An existing destination is never overwritten. A source that changes but
                        // keeps its name is not copied again while the old copy remains.
                        if (!File.Exists(dest)) {
                            log.writeToLog("El Archivo " + dest + " se va a comenzar a copiar");
                            File.Copy(filePath, dest); //File.Copy throws an ArgumentException if the path specified (dest) contains one or more of the invalid characters
                            log.writeToLog("El Archivo " + dest + " se ha copiado correctamente.");
                        } else {
                            log.writeToLog("El Archivo " + file + " ya existe en el directorio de destino, no es necesario copiarlo.");
                        }
                    } else {
                        log.writeToLog("El Archivo " + file + " no cumple los requisitos para ser copiado.");
                    }
                }//foreach
            }
            catch (Exception e)
            {
                log.writeToLog("Error copyFilesIntoSharedFolder:" + e);
                result = (int)ErrorNum.JALTALOR_SHARED_FOLDER_COPY_FILES_ERROR;
            }
            log.closeLog();
            return result;
        }

        /**
         * Metodo que elimina un fichero de la carpeta compartida, cuando pase de X tiempo.
         * 
         * @return 
         * 0 => OK
         * 24 => KO
         * */
        public int cleanSharedFolder()
        {
            int result = 0;
            LOG log = new LOG();
            log.setLogFile("./Data/Socrates/cleanSharedFolder.log");
            log.openLogFile(false);
            try
            {
                //Obtenemos los ficheros de la carpeta compartida
                string[] filePaths;
                // This path must match the directory used by generateSharedFolder and
                // copyFilesIntoSharedFolder.
                String pathDest = "C:/Telemetry";
                filePaths = Directory.GetFiles(pathDest);

                foreach (string filePath in filePaths)
                {
                    log.writeToLog("Procesamos el archivo: " + filePath);
                    // Age is taken from the last write time. Files written more than 7 days ago
                    // are deleted; newer ones are kept. An exception on one file stops the loop
                    // for the rest.
                    if (File.GetLastWriteTime(filePath) < System.DateTime.Now.AddDays(-7))
                    {
                        File.Delete(filePath);
                        log.writeToLog("Fichero " + filePath + " eliminado por tener mas de 7 días de antigüedad.");
                    }
                    else
                    {
                        log.writeToLog("Fichero " + filePath + " conservado por tener menos de 7 días de antigüedad.");
                    }
                }//foreach
            }
            catch (Exception e)
            {
                log.writeToLog("Error clearSharedFolder:" + e);
                result = (int)ErrorNum.JALTALOR_SHARED_FOLDER_DELETE_FILES_ERROR;
            }
            log.closeLog();
            return result;
        }

        #endregion
    }
}
