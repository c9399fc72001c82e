/*
 * Gives each test a fresh temporary folder holding a copy of the top-level files of the build
 * output's Data folder plus an empty Data/Socrates, and makes it the process's current directory
 * until Dispose restores the old one and deletes the folder. Helpers start Python servers and poll
 * their port until it accepts connections, send messages through socratesSOAP and block until the
 * requested callbacks arrive, build flat XML messages, run scalar SQLite queries and seed member
 * and guest-cache data. All relative paths depend on the current directory, which is process-wide,
 * so the assembly attribute turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Data.Sqlite;
using TelviRel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Socrates.Tests
{
    /**
     * Carpeta de trabajo nueva con el Data/ del proyecto, directorio actual mientras dura la prueba,
     * y los servidores que la prueba arranca (el sustituto de Socrates y el FTP), parados al final.
     * */
    public abstract class WorkFolder : IDisposable
    {
        /// <summary>
        /// A new GUID per instance, so every test gets its own folder.
        /// </summary>
        protected readonly string root = Path.Combine(Path.GetTempPath(), "socrates-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured by the field initializer, before the constructor changes the current directory.
        /// </summary>
        private readonly string previous = Directory.GetCurrentDirectory();
        private readonly List<Process> servers = new List<Process>();

        protected WorkFolder()
        {
            // Also creates Data, so the copies below have somewhere to go.
            Directory.CreateDirectory(root + "/Data/Socrates");
            // Only files directly inside Data are copied. Subfolders are not.
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory + "Data"))
            {
                File.Copy(file, root + "/Data/" + Path.GetFileName(file));
            }
            // From here on, paths such as Data/Socrates/socrates.sqlite in sql() resolve inside
            // root.
            Directory.SetCurrentDirectory(root);
        }

        public void Dispose()
        {
            // Servers are stopped before the folder is deleted, since the FTP server serves
            // root/ftp.
            stopServers();
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(root, true);
        }

        protected void standIn(int code = 0)
        {
            // Climbs from the build output toward the repository until a directory with a stubs
            // folder is found.
            string repo = AppContext.BaseDirectory;
            while (!Directory.Exists(repo + "/stubs"))
            {
                // The trailing '/' is trimmed first, so that "/repo/bin/Debug/" becomes
                // "/repo/bin" and not "/repo/bin/Debug" again.
                repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            }
            // The code is passed to the stub script as --code. The stub is expected to listen on
            // port 8765.
            start("python3", repo + "/stubs/socrates_server.py --code " + code, 8765);
        }

        protected void ftp()
        {
            Directory.CreateDirectory(root + "/ftp/socrates");
            Directory.CreateDirectory(root + "/ftp/sfm");
            start("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p 2121 -w -u socrates -P socrates -d " + root + "/ftp", 2121);
        }

        protected void stopServers()
        {
            foreach (Process server in servers)
            {
                // Waiting after Kill ensures the process has exited before the port is reused or
                // the folder deleted.
                server.Kill();
                server.WaitForExit();
            }
            // Clearing the list lets Dispose call this again after a test already did, without
            // touching dead processes.
            servers.Clear();
        }

        private void start(string program, string arguments, int port)
        {
            // The process is recorded before polling, so Dispose still stops it if the wait below
            // throws.
            servers.Add(Process.Start(program, arguments));
            // At most 100 attempts 100 ms apart, roughly ten seconds.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    // A successful connect shows the server is listening. The probe connection is
                    // closed at once.
                    new TcpClient("127.0.0.1", port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new Exception(program + " no escucha en " + port);
        }

        /**
         * Envía el mensaje como el simulador y espera tantas llamadas de vuelta como se indique.
         * */
        protected static List<string> send(string message, int callbacks = 1)
        {
            // Callbacks may run on other threads, hence the lock around the shared list.
            List<string> answers = new List<string>();
            CountdownEvent done = new CountdownEvent(callbacks);
            new socratesSOAP().sendSOAPMessage(message, answer =>
            {
                lock (answers)
                {
                    answers.Add(answer);
                    // Answers past the expected count are still kept but do not signal, because
                    // CountdownEvent.Signal throws once the count has reached zero.
                    if (answers.Count <= callbacks) done.Signal();
                }
            });
            // Fails the test if fewer than the expected callbacks arrive within 60 seconds.
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)));
            return answers;
        }

        protected static string message(string operation, params string[] fields)
        {
            // The fields are name/value pairs. For example, message("login4", "STUDENT_ID",
            // "1001") gives the XML header followed by
            // <login4><STUDENT_ID>1001</STUDENT_ID></login4>. Values are inserted unescaped.
            string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><" + operation + ">";
            for (int i = 0; i < fields.Length; i += 2)
            {
                xml += "<" + fields[i] + ">" + fields[i + 1] + "</" + fields[i] + ">";
            }
            return xml + "</" + operation + ">";
        }

        protected static object sql(string query)
        {
            // Pooling=False makes disposing the connection release the database file instead of
            // leaving it in a pool.
            using (SqliteConnection con = new SqliteConnection("Data Source=Data/Socrates/socrates.sqlite;Pooling=False"))
            {
                con.Open();
                SqliteCommand cmd = con.CreateCommand();
                cmd.CommandText = query;
                // Returns the first column of the first row. SQLite integers come back as long,
                // which is why tests compare against 1L.
                return cmd.ExecuteScalar();
            }
        }

        /**
         * Guarda el alumno 1001 (huella FP-S) y el instructor 2001 (huella FP-I) como lo hace el simulador.
         * */
        protected static void storeMember(string studentName = "Ana")
        {
            // The first message carries identities, names and pictures. The second carries
            // fingerprints and the serial number.
            new XMLControl().anadeNuevoMemberSQLite(
                message("login2", "STUDENT_ID", "1001", "STUDENT_NAME", studentName, "STUDENT_AGE", "30", "STUDENT_GENDER", "1",
                    "STUDENT_POSTAL_CODE", "28001", "STUDENT_PICTURE", "foto", "INSTRUCTOR_ID", "2001", "INSTRUCTOR_NAME", "Luis", "INSTRUCTOR_PICTURE", ""),
                message("login2", "STUDENT_FINGERPRINT", "FP-S", "INSTRUCTOR_FINGERPRINT", "FP-I", "SERIAL_NUMBER", "PSA1"));
        }

        protected static void cerberusCache(string guestAllowed)
        {
            // The guest flag is written verbatim. The formative plan is entity-escaped, so it
            // stays text inside guest_formative_plan.
            Directory.CreateDirectory("Data/Cerberus");
            Encryption.WriteEncryptedFile("Data/Cerberus/localCache.db",
                "<cache><guest_allowed>" + guestAllowed + "</guest_allowed><guest_name>Invitado</guest_name>" +
                "<guest_session_time>30</guest_session_time><guest_free_practice_state>1</guest_free_practice_state>" +
                "<guest_alcohol_test_state>0</guest_alcohol_test_state>" +
                "<guest_formative_plan>&lt;LECTURE&gt;12,3,4&lt;/LECTURE&gt;</guest_formative_plan></cache>");
        }
    }
}
