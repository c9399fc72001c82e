using System;
using System.Collections.Generic;
using System.IO;
using System.Management;

namespace TelviRel
{
    /**
     * Class encargada de leer y parsear el fichero de ini de configuración
     * */
    public class ConfigValues
    {
        //Fichero .ini de configuración
        private string configFile = "";
        //Puntos inicio de servicio de atenticación
        private string endPoint = "";
        //Directorio de logs del SFM
        private string dataDir = "";
        //Host OP (Para las comunicaciones a tráves de módem)
        private string host = "";
        //Punto de inicio servicio MVBBPortType
        private string fpService = "";
        //Punto inicio servicio lavelIIIOperationsPortType
        private string fpEndPoint = "";
        //Punto de inicio servicio dbFuncs o integrador
        private string dbFuncsEndPoint = "";
        //Punto de inicio servicio Prosimulador
        private string prosimuladorEndPoint = "";
        //Punto de inicio servicio SessionProsimulador
        private string sessionPSEndPoint = "";
        //Punto de inicio servicio sfm_logs
        private string sfm_logsEndPoint = "";
        //Ruta de la carpeta sfm_logs del SFM Socrates
        private string dir = "";
        //Ip del servidor FTP
        private string ftp = "";
        //User del servidor FTP
        private string ftp_user = "";
        //Pass del servidor FTP
        private string ftp_pass = "";
        //Ruta de la carpeta sfm_logs del SFM SFM
        private string sfm_dir = "";
        //Ip del servidor FTP del SFM
        private string sfm_ftp = "";
        //User del servidor FTP del SFM
        private string sfm_ftp_user = "";
        //Pass del servidor FTP del SFM
        private string sfm_ftp_pass = "";
        //Variables de studentIds
        private List<string> variables = new List<string>();

        /**
         * Datos del fichero .ini
         * */
        public ConfigValues()
        {
        }

        /**
         * Getter and Setter
         * */
        public void setConfigFile(string fileName) {
            this.configFile = fileName;
        }
        /// <summary>
        /// An empty path falls back to Data/socrates.ini. The fallback is stored in the field, so
        /// later calls return the same value even if setConfigFile is never called. The path is
        /// relative to the current working directory.
        /// </summary>
        public string getConfigFile() {
            if (this.configFile == "") {
                this.configFile = "Data/socrates.ini";
            }
            return this.configFile;
        }
        public void setEndPoint(string newEndPoint) {
            this.endPoint = newEndPoint;
        }
        public string getEndPoint() {
            return this.endPoint;
        }
        public void setDataDir(string newDataDir) {
            // If the directory is not found, "../../" is prefixed, the same fallback
            // readConfigFile uses for the ini file. The prefixed path is stored even when it does
            // not exist either, so a missing folder only shows up later, when it is listed.
            if (!Directory.Exists(newDataDir)) {
                newDataDir = "../../" + newDataDir;
            }
            // The resolved path is printed to the console on every call, including every value
            // line of a [dataDir] section.
            Console.WriteLine(newDataDir);
            this.dataDir = newDataDir;
        }
        public string getDataDir() {
            return this.dataDir;
        }
        public void setHost(string newHost) {
            this.host = newHost;
        }
        public string getHost() {
            return this.host;
        }
        public void setFpService(string newFPServ) {
            this.fpService = newFPServ;
        }
        public string getFPService() {
            return this.fpService;
        }
        public void setFpEndPoint(string newFPEP) { 
            this.fpEndPoint = newFPEP;
        }
        public string getFpEndPoint() {
            return this.fpEndPoint;
        }
        public void setDBFuncsEndPoint(string newDFEP) {
            this.dbFuncsEndPoint = newDFEP;
        }
        public string getDBFuncsEndPoint() {
            return this.dbFuncsEndPoint;
        }
        public void setProsimuladorEndPoint(string newPREP) {
            this.prosimuladorEndPoint = newPREP;
        }
        public string getProsimuladorEndPoint() {
            return this.prosimuladorEndPoint;
        }
        public void setSessionPSEndPoint(string newSPEP) { 
            this.sessionPSEndPoint = newSPEP;
        }
        public string getSessionPSEndPoint() {
            return this.sessionPSEndPoint;
        }
        public void setSFM_logsEndPoint(string newSLEP) {
            sfm_logsEndPoint = newSLEP;
        }
        public string getSFM_logsEndPoint() {
            return sfm_logsEndPoint;
        }
        public void setDir(string newDir) {
            this.dir = newDir;
        }
        public string getDir() {
            return this.dir;
        }
        public void setFTP(string newFTP) {
            this.ftp = newFTP;
        }
        public string getFtp() {
            return this.ftp;
        }
        public void setFTP_User(string newFTPU) {
            this.ftp_user = newFTPU;
        }
        public string getFTP_User() {
            return this.ftp_user;
        }
        public void setFTP_Pass(string newFTPP) {
            this.ftp_pass = newFTPP;
        }
        public string getFTP_Pass() {
            return this.ftp_pass;
        }
        public void setSFMDir(string newDir) {
            this.sfm_dir = newDir;
        }
        public string getSFMDir() {
            return this.sfm_dir;
        }
        public void setSFMFTP(string newFTP) {
            this.sfm_ftp = newFTP;
        }
        public string getSFMFtp() {
            return this.sfm_ftp;
        }
        public void setSFMFTP_User(string newFTPU) {
            this.sfm_ftp_user = newFTPU;
        }
        public string getSFMFTP_User() {
            return this.sfm_ftp_user;
        }
        public void setSFMFTP_Pass(string newFTPP) {
            this.sfm_ftp_pass = newFTPP;
        }
        public string getSFMFTP_Pass() {
            return this.sfm_ftp_pass;
        }
        public void addVariable(string newVariable) {
            this.variables.Add(newVariable);
        }
        /// <summary>
        /// The live list is returned, so changes a caller makes show up in this instance. Values
        /// also accumulate if readConfigFile runs more than once.
        /// </summary>
        public List<string> getVariables() {
            return this.variables;
        }

        //Inicializo a falso todos los valores del registro
        private bool isEndPoint = false;
        /// <summary>
        /// The is* flags, starting with isEndPoint above, say which section the reader is in. After
        /// a header exactly one of them is true, and it decides which setter receives the value
        /// lines that follow.
        /// </summary>
        private bool isVariable = false;
        private bool isDataDir = false;
        private bool isHost = false;
        private bool isFPService = false;
        private bool isFPEndPoint = false;
        private bool isDBFuncsEndPoint = false;
        private bool isProsimuladorEndPoint = false;
        private bool isSessionPSEndPoint = false;
        private bool isSFM_logsEndPoint = false;
        private bool isDir = false;
        private bool isFTP = false;
        private bool isFTP_user = false;
        private bool isFTP_pass = false;
        private bool isSFMDir = false;
        private bool isSFMFTP = false;
        private bool isSFMFTP_user = false;
        private bool isSFMFTP_pass = false;

        //Controlo la obligatoriedad de las variables
        private bool hasEndPoint = false;
        /// <summary>
        /// The has* flags only record that a section header was seen, so a header with no value
        /// line still counts as present. They are never reset, so a second readConfigFile keeps the
        /// flags from the first.
        /// </summary>
        private bool hasDataDir = false;
        private bool hasVariables = false;
        private bool hasHost = false;
        private bool hasFPService = false;
        private bool hasFPEndPoint = false;
        private bool hasDBFuncsEndPoint = false;
        private bool hasProsimuladorEndPoint = false;
        private bool hasSessionPSEndPoint = false;
        private bool hasSFM_logsEndPoint = false;
        private bool hasDir = false;
        private bool hasFTP = false;
        private bool hasFTP_user = false;
        private bool hasFTP_pass = false;
        private bool hasSFMDir = false;
        private bool hasSFMFTP = false;
        private bool hasSFMFTP_user = false;
        private bool hasSFMFTP_pass = false;

        /******************************
         * Queremos obtener las variables que se encuentran en el fichero .ini, para ello 
         * nos servimos del tag barra y leemos a continuación la línea donde se encuentra, esta línea 
         * a su vez podemos hacer un split by = y obtener de esta manera la variable o el contenido de la variable.
         * 
         * Ejm.
         * 
         * endPoint = "http://192.168.1.11/lavelIIIOperationsPort" =>
         * array = array("endPoint","http://192.168.1.11/lavelIIIOperationsPort") =>
         * $variable = $array[0]
         * $contenido = $array[1]
         * 
         * *******************/

        /**
         * Metodo que coge el tipo de contenido de la variable actual. Ejm:
         * config [endPoint = "http://192.168.1.11/lavelIIIOperationsPort"]
         * 
         * @param <&dataChange>
         * */
        private void setDataType(ref bool dataChange) {
            //Reset all var
            this.isEndPoint = false;
            // The flag passed by ref is one of these same fields, so it is cleared here and only
            // becomes true again through the assignment below. If the assignment moved above the
            // reset, every flag would end false and the section's values would be dropped.
            this.isVariable = false;
            this.isDataDir = false;
            this.isHost = false;
            this.isFPService = false;
            this.isFPEndPoint = false;
            this.isDBFuncsEndPoint = false;
            this.isProsimuladorEndPoint = false;
            this.isSessionPSEndPoint = false;
            this.isSFM_logsEndPoint = false;
            this.isDir = false;
            this.isFTP = false;
            this.isFTP_pass = false;
            this.isFTP_user = false;
            this.isSFMDir = false;
            this.isSFMFTP = false;
            this.isSFMFTP_pass = false;
            this.isSFMFTP_user = false;
            //Set var modify
            dataChange = true;
        }

        /**
         * Metodo que lee el fichero de configuración y lo divide por contenido.
         * */
        public int readConfigFile(string filePath) {
            // Lookup order is the given path, then "../../" plus the path. Only when both are
            // missing is INI_NOT_FOUND returned, before any field is touched.
            if (!File.Exists(filePath)) {
                if (File.Exists("../../" + filePath)) {
                    filePath = "../../" + filePath;
                } else {
                    return (int)ErrorNum.JALTALOR_INI_NOT_FOUND;
                }
            }
            string line;
            // Fichero
            StreamReader read = new StreamReader(filePath);
            while ((line = read.ReadLine()) != null) {
                // Empty lines are skipped and do not close the current section. Lines made only of
                // spaces are not empty here and are stored as values.
                if (line == "") {
                    /* Nothing to do */
                } else if (line == "[dataDir]") {
                    setDataType(ref this.isDataDir);
                    this.hasDataDir = true;
                } else if (line == "[endPoint]") {
                    setDataType(ref this.isEndPoint);
                    this.hasEndPoint = true;
                } else if (line == "[host]") {
                    setDataType(ref this.isHost);
                    this.hasHost = true;
                } else if (line == "[variables]") {
                    setDataType(ref this.isVariable);
                    this.hasVariables = true;
                } else if (line == "[fpService]") {
                    setDataType(ref this.isFPService);
                    this.hasFPService = true;
                } else if (line == "[fpEndPoint]") {
                    setDataType(ref this.isFPEndPoint);
                    this.hasFPEndPoint = true;
                } else if (line == "[dbFuncsEndPoint]") {
                    setDataType(ref this.isDBFuncsEndPoint);
                    this.hasDBFuncsEndPoint = true;
                } else if (line == "[prosimuladorEndPoint]") {
                    setDataType(ref this.isProsimuladorEndPoint);
                    this.hasProsimuladorEndPoint = true;
                } else if (line == "[sessionsPSEndPoint]") {
                    setDataType(ref this.isSessionPSEndPoint);
                    this.hasSessionPSEndPoint = true;
                }
                else if (line == "[sfm_logsEndPoint]") {
                    setDataType(ref this.isSFM_logsEndPoint);
                    this.hasSFM_logsEndPoint = true;
                }
                else if (line == "[dir]") {
                    setDataType(ref this.isDir);
                    this.hasDir = true;
                } else if (line == "[ftp]") {
                    setDataType(ref this.isFTP);
                    this.hasFTP = true;
                } else if (line == "[ftp_user]") {
                    setDataType(ref this.isFTP_user);
                    this.hasFTP_user = true;
                } else if (line == "[ftp_pass]") {
                    setDataType(ref this.isFTP_pass);
                    this.hasFTP_pass = true;
                } else if (line == "[dir_sfm]") {
                    setDataType(ref this.isSFMDir);
                    this.hasSFMDir = true;
                } else if (line == "[ftp_sfm]") {
                    setDataType(ref this.isSFMFTP);
                    this.hasSFMFTP = true;
                } else if (line == "[ftp_user_sfm]") {
                    setDataType(ref this.isSFMFTP_user);
                    this.hasSFMFTP_user = true;
                } else if (line == "[ftp_pass_sfm]") {
                    setDataType(ref this.isSFMFTP_pass);
                    this.hasSFMFTP_pass = true;
                } else {
                    // Lines that come before any header are ignored, because every is* flag starts
                    // false. The whole line becomes the value: nothing is split on '=' and quotes
                    // are kept. In single-value sections each new line overwrites the last, so
                    // "[host]", "A", "B" leaves host = "B". Only [variables] keeps every line.
                    // Lines starting with ';' or '#' are not treated as comments.
                    if (this.isDataDir) {
                        setDataDir(line);
                    }
                    if (this.isEndPoint) {
                        setEndPoint(line);
                    }
                    if (this.isHost) {
                        setHost(line);
                    }
                    if (this.isVariable) {
                        addVariable(line);
                    }
                    if (this.isFPService) {
                        setFpService(line);
                    }
                    if (this.isFPEndPoint) {
                        setFpEndPoint(line);
                    }
                    if (this.isDBFuncsEndPoint) {
                        setDBFuncsEndPoint(line);
                    }
                    if (this.isProsimuladorEndPoint) {
                        setProsimuladorEndPoint(line);
                    }
                    if (this.isSessionPSEndPoint) {
                        setSessionPSEndPoint(line);
                    }
                    if (this.isSFM_logsEndPoint) {
                        setSFM_logsEndPoint(line);
                    }
                    if (this.isDir) {
                        setDir(line);
                    }
                    if (this.isFTP) {
                        setFTP(line);
                    }
                    if (this.isFTP_user) {
                        setFTP_User(line);
                    }
                    if (this.isFTP_pass) {
                        setFTP_Pass(line);
                    }
                    if (this.isSFMDir) {
                        setSFMDir(line);
                    }
                    if (this.isSFMFTP) {
                        setSFMFTP(line);
                    }
                    if (this.isSFMFTP_user) {
                        setSFMFTP_User(line);
                    }
                    if (this.isSFMFTP_pass) {
                        setSFMFTP_Pass(line);
                    }
                }
            }//while
            read.Close();
            // OK only means the file was read. Whether the required sections were present is
            // checked separately in checkIniFile.
            return (int)ErrorNum.JALTALOR_OK;
        }

        /**
         * Metodo que comprueba que todas las variables son correctas, que tienen todas sus variables 
         * necesarias y que no es incorrecta
         * */
        public int checkIniFile() {
            // This must run after readConfigFile. Before that every has* flag is false and the
            // result is always WRONG_INI_NO_FOLDER. Sections are checked in this fixed order and
            // only the first missing one is reported. [variables] is not required here.
            if (!this.hasDataDir) {
                return (int)ErrorNum.JALTALOR_WRONG_INI_NO_FOLDER;
            } else if (!this.hasEndPoint) {
                return (int)ErrorNum.JALTALOR_WRONG_INI_NO_ENDPOINT;
            } else if (!this.hasHost) {
                // OP Host
                return (int)ErrorNum.JALTALOR_WRONG_INI_NO_HOST;
            }  else if (!this.hasFPService) {
                // MVBB 
                return (int)ErrorNum.JALTALOR_NO_FP_SERVICE; 
            } else if (!this.hasFPEndPoint) {
                // OP EndP
                return (int)ErrorNum.JALTALOR_NO_FP_END_POINT; 
            } else if (!this.hasDBFuncsEndPoint) {
                // IN EndP
                return (int)ErrorNum.JALTALOR_NO_DF_END_POINT; 
            } else if (!this.hasProsimuladorEndPoint) {
                // PS EndP
                return (int)ErrorNum.JALTALOR_NO_PROSIMULADOR_END_POINT;
            } else if (!this.hasSessionPSEndPoint) {
                // PSS EndP
                return (int)ErrorNum.JALTALOR_NO_SESSIONPS_END_POINT;
            }else if (!this.hasSFM_logsEndPoint) {
                // SFM_logs EndP
                return (int)ErrorNum.JALTALOR_NO_SFMLOGS_END_POINT;
			} else if (!this.hasDir) {
                //Dir directory
                return (int)ErrorNum.JALTALOR_WRONG_DIR_REPLAY_TELEMETRY;
            } else if (!this.hasFTP) {
                // The main FTP block and the SFM FTP block below return the same codes (dir, ftp,
                // user, pass). A caller cannot tell from the code alone which block is missing a
                // section.
                return (int)ErrorNum.JALTALOR_WRONG_FTP_REPLAY_TELEMETRY;
            } else if (!this.hasFTP_user) {
                return (int)ErrorNum.JALTALOR_WRONG_FTP_USER_REPLAY_TELEMETRY;
            } else if (!this.hasFTP_pass) {
                return (int)ErrorNum.JALTALOR_WRONG_FTP_PASS_REPLAY_TELEMETRY;
            } else if (!this.hasSFMDir) {
                //Dir directory
                return (int)ErrorNum.JALTALOR_WRONG_DIR_REPLAY_TELEMETRY;
            } else if (!this.hasSFMFTP) {
                return (int)ErrorNum.JALTALOR_WRONG_FTP_REPLAY_TELEMETRY;
            } else if (!this.hasSFMFTP_user) {
                return (int)ErrorNum.JALTALOR_WRONG_FTP_USER_REPLAY_TELEMETRY;
            } else if (!this.hasSFMFTP_pass) {
                return (int)ErrorNum.JALTALOR_WRONG_FTP_PASS_REPLAY_TELEMETRY;
            } else {
                return (int)ErrorNum.JALTALOR_OK;
            } 
        }
    }
}
