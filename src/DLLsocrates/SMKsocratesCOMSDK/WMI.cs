/*
 * Runs the simulator's local SQLite transactions. Each dbFunc call opens its own connection
 * through abreBBDD, which creates the directory and the tables if needed. It then picks a
 * transaction from args[0] and reads that transaction's input document from ./Data/Socrates/ with
 * lee and campo. It runs parameterised commands built by comando and writes any answer with
 * responde to another file in the same directory. guardaLog and sendLogs share the logs table: a
 * log that LOG.sendLog could not deliver is stored there, and sendLogs later resends it with keep
 * set to false and deletes it once it is sent. A missing or unreadable input file becomes an empty
 * document, so every field in it reads as "".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.Data.Sqlite;

namespace SMKCOM
{
    /**
     * Base de datos local del simulador (SQLite, Data/Socrates/socrates.sqlite).
     * dbFunc ejecuta la transacción pedida: lee la entrada que el llamante dejó en
     * ./Data/Socrates/<fichero>.xml y deja la respuesta en otro fichero del mismo directorio.
     * */
    public class WMI
    {
        //Directorio de intercambio y fichero de la base de datos
        private const string dir = "./Data/Socrates/";
        /// <summary>
        /// The path is relative to the working directory, so the database and all exchange files
        /// land under the directory the host is started from.
        /// </summary>
        private const string database = dir + "socrates.sqlite";
        //Horas que una sesión puede seguir abierta antes de eliminarla
        private const int HORAS_SESION_ABIERTA = 24;

        //Campos guardados de alumnos e instructores, además de la huella y el SERIAL_NUMBER
        private static readonly string[] STUDENT_FIELDS = { "STUDENT_ID", "STUDENT_NAME", "STUDENT_AGE", "STUDENT_GENDER", "STUDENT_POSTAL_CODE", "STUDENT_PICTURE" };
        /// <summary>
        /// These arrays fix the column order. guardaMiembro uses each entry both as a column name
        /// and as the input tag to read, and leeMiembro reads result column i as campos[i]. Each
        /// entry must therefore match both a table column and an input tag.
        /// </summary>
        private static readonly string[] INSTRUCTOR_FIELDS = { "INSTRUCTOR_ID", "INSTRUCTOR_NAME", "INSTRUCTOR_PICTURE" };

        /**
         * Ejecuta la transacción args[0].
         * 
         * @return 0 => OK, 1 => transacción desconocida
         * */
        public int dbFunc(string[] args)
        {
            // A new connection per call; with Pooling=False, disposing it at the end of the using
            // releases the database file between transactions.
            using (SqliteConnection con = abreBBDD())
            {
                // args must hold at least one element, and only args[0] is read.
                switch (args[0])
                {
                    case "anadeMember":
                    // Both names run the same save from anadeMember.xml. One document can carry a
                    // student, an instructor or both, and each is stored only when its fingerprint
                    // tag is non-empty.
                    case "actBBDD":
                        XmlDocument member = lee("anadeMember.xml");
                        guardaMiembro(con, member, "students", "STUDENT_FINGERPRINT", STUDENT_FIELDS);
                        guardaMiembro(con, member, "instructors", "INSTRUCTOR_FINGERPRINT", INSTRUCTOR_FIELDS);
                        break;
                    case "recuperaMember":
                        recuperaMember(con, lee("recuperaMember.xml"));
                        break;
                    // Example: a known student fingerprint with id 1001 and an unknown instructor
                    // fingerprint give STUDENT_ID 1001 and INSTRUCTOR_ID -1. A missing fingerprint
                    // tag searches for "", which matches no row that guardaMiembro stored, because
                    // guardaMiembro skips empty fingerprints.
                    case "actFingerPrint":
                        XmlDocument fp = lee("actFingerPrint.xml");
                        responde("responseActFingerPrint.xml", "actFingerPrint",
                            "STUDENT_ID", buscaId(con, "students", "STUDENT_ID", "STUDENT_FINGERPRINT", campo(fp, "STUDENT_FINGERPRINT")),
                            "INSTRUCTOR_ID", buscaId(con, "instructors", "INSTRUCTOR_ID", "INSTRUCTOR_FINGERPRINT", campo(fp, "INSTRUCTOR_FINGERPRINT")));
                        break;
                    case "newSession":
                        XmlDocument session = lee("newSession.xml");
                        // The INSERT returns no rows, so ExecuteScalar yields the value of the
                        // following SELECT, which is the new autoincrement id. The AID and IID
                        // tags fill the fingerprint columns. Missing tags are stored as "" and not
                        // as NULL, and end_time stays NULL until endSession.
                        object sessionId = comando(con, "INSERT INTO sessions (student_id, instructor_id, serial_number, begin_time, student_fingerprint, instructor_fingerprint) VALUES ($p0, $p1, $p2, $p3, $p4, $p5); SELECT last_insert_rowid();",
                            campo(session, "STUDENT_ID"), campo(session, "INSTRUCTOR_ID"), campo(session, "SERIAL_NUMBER"), ahora(0), campo(session, "AID"), campo(session, "IID")).ExecuteScalar();
                        responde("newSessionResponse.xml", "newSession", "SESSION_ID", sessionId.ToString());
                        break;
                    case "endSession":
                        // SESSION_ID arrives as text, and the INTEGER affinity of id converts it
                        // for the comparison. An unknown id changes no row, and this transaction
                        // writes no answer file.
                        comando(con, "UPDATE sessions SET end_time = $p0 WHERE id = $p1", ahora(0), campo(lee("endSession.xml"), "SESSION_ID")).ExecuteNonQuery();
                        break;
                    case "updateSesionSQLite":
                        // The cutoff is the time 24 hours ago, in the same fixed-width format as
                        // begin_time, so string comparison follows time order. A session begun at
                        // 2000-01-01 00:00:00 with no end_time is deleted, while closed sessions
                        // are kept whatever their age.
                        comando(con, "DELETE FROM sessions WHERE end_time IS NULL AND begin_time < $p0", ahora(-HORAS_SESION_ABIERTA)).ExecuteNonQuery();
                        break;
                    case "saveStudentPicture":
                        XmlDocument picture = lee("saveStudentPicture.xml");
                        // An unknown STUDENT_ID updates nothing, and the answer still echoes that
                        // id.
                        comando(con, "UPDATE students SET STUDENT_PICTURE = $p0 WHERE STUDENT_ID = $p1", campo(picture, "STUDENT_PICTURE"), campo(picture, "STUDENT_ID")).ExecuteNonQuery();
                        responde("saveStudentPictureResponse.xml", "saveStudentPicture", "STUDENT_ID", campo(picture, "STUDENT_ID"));
                        break;
                    case "insertUserActive":
                        XmlDocument user = lee("insertUserActive.xml");
                        // Deleting before inserting, in a single command, keeps at most one row in
                        // active_user.
                        comando(con, "DELETE FROM active_user; INSERT INTO active_user (student_id, instructor_id, serial_number, time) VALUES ($p0, $p1, $p2, $p3)",
                            campo(user, "STUDENT_ID"), campo(user, "INSTRUCTOR_ID"), campo(user, "SERIAL_NUMBER"), ahora(0)).ExecuteNonQuery();
                        break;
                    case "checkUserActive":
                        string studentId = campo(lee("checkUserActive.xml"), "STUDENT_ID");
                        // SQLite returns COUNT as a 64-bit integer, hence the cast to long.
                        // RETURN_CODE is "0" when the student is active and "1" otherwise.
                        long activos = (long)comando(con, "SELECT COUNT(*) FROM active_user WHERE student_id = $p0", studentId).ExecuteScalar();
                        responde("checkActiveUserResponse.xml", "checkUserActive", "STUDENT_ID", studentId, "RETURN_CODE", activos > 0 ? "0" : "1");
                        break;
                    case "logoutUserActive":
                        // The user is read before the DELETE so the answer can name who was logged
                        // out. insertUserActive never stores NULL, so the result is null only when
                        // the table is empty, and that case gives RETURN_CODE 1.
                        object activo = comando(con, "SELECT student_id FROM active_user").ExecuteScalar();
                        comando(con, "DELETE FROM active_user").ExecuteNonQuery();
                        responde("logoutUserActiveResponse.xml", "logout4",
                            "STUDENT_ID", activo == null ? "" : activo.ToString(),
                            "RETURN_CODE", activo == null ? "1" : "0",
                            "RETURN_MESSAGE", activo == null ? "No hay usuario activo" : "Mensaje OK");
                        break;
                    case "refreshUserActive":
                        // Updates every row, which is at most one because of insertUserActive.
                        comando(con, "UPDATE active_user SET time = $p0", ahora(0)).ExecuteNonQuery();
                        break;
                    case "sendLogsSQLite":
                        sendLogs(con);
                        break;
                    default:
                        // An unknown transaction writes no file, but abreBBDD has already run, so
                        // the tables exist and the using still disposes the connection.
                        return 1;
                }
            }
            return 0;
        }

        /**
         * Guarda un log que no se pudo enviar, para que sendLogsSQLite lo reenvíe.
         * */
        internal void guardaLog(string serialNumber, string hwid, string header, string message, string extra, string origin)
        {
            // Uses its own connection, so it can be called from LOG.sendLog outside any dbFunc
            // call.
            using (SqliteConnection con = abreBBDD())
            {
                comando(con, "INSERT INTO logs (serial_number, hwid, header, message, extra, origin) VALUES ($p0, $p1, $p2, $p3, $p4, $p5)",
                    serialNumber, hwid, header, message, extra, origin).ExecuteNonQuery();
            }
        }

        /**
         * Abre la base de datos y crea sus tablas si no existen.
         * */
        private static SqliteConnection abreBBDD()
        {
            // Has no effect if the directory already exists.
            Directory.CreateDirectory(dir);
            SqliteConnection con = new SqliteConnection("Data Source=" + database + ";Pooling=False");
            con.Open();
            // Runs on every open. students and instructors are keyed by fingerprint, which is what
            // makes INSERT OR REPLACE in guardaMiembro replace a member's whole row.
            comando(con,
                "CREATE TABLE IF NOT EXISTS students (STUDENT_FINGERPRINT TEXT PRIMARY KEY, STUDENT_ID TEXT, STUDENT_NAME TEXT, STUDENT_AGE TEXT, STUDENT_GENDER TEXT, STUDENT_POSTAL_CODE TEXT, STUDENT_PICTURE TEXT, SERIAL_NUMBER TEXT);" +
                "CREATE TABLE IF NOT EXISTS instructors (INSTRUCTOR_FINGERPRINT TEXT PRIMARY KEY, INSTRUCTOR_ID TEXT, INSTRUCTOR_NAME TEXT, INSTRUCTOR_PICTURE TEXT, SERIAL_NUMBER TEXT);" +
                "CREATE TABLE IF NOT EXISTS sessions (id INTEGER PRIMARY KEY AUTOINCREMENT, student_id TEXT, instructor_id TEXT, serial_number TEXT, begin_time TEXT, end_time TEXT, student_fingerprint TEXT, instructor_fingerprint TEXT);" +
                "CREATE TABLE IF NOT EXISTS active_user (student_id TEXT, instructor_id TEXT, serial_number TEXT, time TEXT);" +
                "CREATE TABLE IF NOT EXISTS logs (id INTEGER PRIMARY KEY AUTOINCREMENT, serial_number TEXT, hwid TEXT, header TEXT, message TEXT, extra TEXT, origin TEXT);").ExecuteNonQuery();
            return con;
        }

        /**
         * Guarda o reemplaza el alumno o el instructor del documento, por su huella; sin huella no guarda nada.
         * */
        private static void guardaMiembro(SqliteConnection con, XmlDocument doc, string tabla, string huella, string[] campos)
        {
            // Also returns when the input file was missing, because the empty document yields "".
            if (campo(doc, huella) == "")
            {
                return;
            }
            // For a student this gives 6 fields plus the fingerprint and SERIAL_NUMBER, so 8
            // columns bound to $p0 to $p7.
            List<string> columnas = new List<string>(campos) { huella, "SERIAL_NUMBER" };
            List<string> valores = new List<string>();
            for (int i = 0; i < columnas.Count; i++)
            {
                valores.Add("$p" + i);
            }
            // A repeated fingerprint replaces the whole row. Tags missing from the document are
            // stored as "".
            comando(con, "INSERT OR REPLACE INTO " + tabla + " (" + string.Join(", ", columnas) + ") VALUES (" + string.Join(", ", valores) + ")",
                columnas.ConvertAll(c => (object)campo(doc, c)).ToArray()).ExecuteNonQuery();
        }

        /**
         * Busca alumno e instructor por sus huellas; un alumno desconocido deja la respuesta vacía.
         * */
        private static void recuperaMember(SqliteConnection con, XmlDocument doc)
        {
            List<string> respuesta = new List<string>();
            // An unknown student leaves responseMember.xml empty and skips the instructor lookup.
            if (!leeMiembro(con, "students", STUDENT_FIELDS, "STUDENT_FINGERPRINT", campo(doc, "STUDENT_FINGERPRINT"), respuesta))
            {
                File.WriteAllText(dir + "responseMember.xml", "");
                return;
            }
            // The instructor result is ignored. An unknown instructor only adds empty fields, and
            // the answer still carries RETURN_CODE 0.
            leeMiembro(con, "instructors", INSTRUCTOR_FIELDS, "INSTRUCTOR_FINGERPRINT", campo(doc, "INSTRUCTOR_FINGERPRINT"), respuesta);
            respuesta.AddRange(new string[] { "RETURN_CODE", "0", "RETURN_MESSAGE", "Mensaje OK" });
            responde("responseMember.xml", "responseMember", respuesta.ToArray());
        }

        /**
         * Añade a la respuesta los campos guardados del miembro con esa huella (vacíos si no está).
         * 
         * @return true si se ha encontrado
         * */
        private static bool leeMiembro(SqliteConnection con, string tabla, string[] campos, string huella, string valor, List<string> respuesta)
        {
            // The fingerprint is the primary key, so only the first row needs to be read.
            using (SqliteDataReader reader = comando(con, "SELECT " + string.Join(", ", campos) + " FROM " + tabla + " WHERE " + huella + " = $p0", valor).ExecuteReader())
            {
                bool encontrado = reader.Read();
                for (int i = 0; i < campos.Length; i++)
                {
                    respuesta.Add(campos[i]);
                    // When no row is found, every field name is still added with an empty value,
                    // so the answer keeps the same shape.
                    respuesta.Add(encontrado ? reader.GetString(i) : "");
                }
                return encontrado;
            }
        }

        /**
         * Devuelve el id del miembro con esa huella, o -1 si no se conoce.
         * */
        private static string buscaId(SqliteConnection con, string tabla, string id, string huella, string valor)
        {
            // ExecuteScalar gives null when no row matches, and that becomes "-1".
            object resultado = comando(con, "SELECT " + id + " FROM " + tabla + " WHERE " + huella + " = $p0", valor).ExecuteScalar();
            return resultado == null ? "-1" : resultado.ToString();
        }

        /**
         * Envía cada log guardado y borra los que se han enviado; los demás se quedan para la próxima vez.
         * */
        private static void sendLogs(SqliteConnection con)
        {
            // All rows are read first, so the reader is closed before any DELETE runs on the same
            // connection.
            List<string[]> logs = new List<string[]>();
            using (SqliteDataReader reader = comando(con, "SELECT id, serial_number, hwid, header, message, extra, origin FROM logs").ExecuteReader())
            {
                while (reader.Read())
                {
                    string[] log = new string[7];
                    for (int i = 0; i < log.Length; i++)
                    {
                        // The integer id is read as text too, and it is bound as text in the
                        // DELETE below.
                        log[i] = reader.GetString(i);
                    }
                    logs.Add(log);
                }
            }
            foreach (string[] log in logs)
            {
                try
                {
                    // keep is false so a failed send throws here instead of storing the log a
                    // second time.
                    LOG.sendLog(log[1], log[2], log[3], log[4], log[5], log[6], false);
                    // Runs only after sendLog returned, so a log that fails stays in the table for
                    // the next pass.
                    comando(con, "DELETE FROM logs WHERE id = $p0", log[0]).ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    // One failed log does not stop the others from being sent.
                    Console.WriteLine("Error sendLogsSQLite: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Values bind in order to $p0, $p1 and so on, and a null value is stored as SQL NULL
        /// through DBNull.
        /// </summary>
        private static SqliteCommand comando(SqliteConnection con, string sql, params object[] valores)
        {
            SqliteCommand cmd = con.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < valores.Length; i++)
            {
                cmd.Parameters.AddWithValue("$p" + i, valores[i] ?? DBNull.Value);
            }
            return cmd;
        }

        /**
         * Lee el fichero de entrada; si falta o no es XML, devuelve un documento vacío.
         * */
        private static XmlDocument lee(string fichero)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                // The path is relative, like dir. A missing file or malformed XML leaves doc empty
                // instead of throwing.
                doc.Load(dir + fichero);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error leyendo " + fichero + ": " + e.Message);
            }
            return doc;
        }

        private static string campo(XmlDocument doc, string tag)
        {
            // Matches the tag at any depth and takes the first one in document order. An empty
            // document gives "".
            XmlNodeList nodes = doc.GetElementsByTagName(tag);
            return nodes.Count > 0 ? nodes.Item(0).InnerText : "";
        }

        /**
         * Escribe la respuesta: un elemento raíz con los pares nombre, valor dados.
         * */
        private static void responde(string fichero, string raiz, params string[] campos)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = doc.CreateElement(raiz);
            doc.AppendChild(root);
            // campos must alternate name and value. An odd count makes campos[i + 1] go out of
            // range.
            for (int i = 0; i < campos.Length; i += 2)
            {
                // Example: responde("newSessionResponse.xml", "newSession", "SESSION_ID", "7")
                // writes <newSession><SESSION_ID>7</SESSION_ID></newSession>, replacing any
                // earlier file.
                root.AppendChild(doc.CreateElement(campos[i])).InnerText = campos[i + 1];
            }
            doc.Save(dir + fichero);
        }

        private static string ahora(int horas)
        {
            // Local time in a sortable fixed-width format. ahora(-24) is the cutoff used by
            // updateSesionSQLite.
            return DateTime.Now.AddHours(horas).ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
