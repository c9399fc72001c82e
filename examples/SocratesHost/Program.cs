using System;
using System.IO;
using System.Threading;
using TelviRel;

namespace SocratesHost
{
    /**
     * Ejemplo de programa anfitrión: hace la parte del simulador y nada más.
     *   send <mensaje.xml> : envía el mensaje con sendSOAPMessage y escribe la respuesta.
     *   batch              : el batch de Socrates, cada minuto hasta que se pare.
     * Se ejecuta desde el directorio que contiene Data/.
     * */
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "send")
            {
                // sendSOAPMessage hands the answer to the callback, so the main thread blocks on
                // this event until the first answer arrives.
                ManualResetEvent done = new ManualResetEvent(false);
                string answer = "";
                new socratesSOAP().sendSOAPMessage(File.ReadAllText(args[1]), message =>
                {
                    // WaitOne(0) only tests the event without waiting. A callback after the first
                    // one returns without touching answer, so the first answer is the one printed.
                    if (done.WaitOne(0)) return;
                    answer = message;
                    done.Set();
                });
                done.WaitOne();
                Console.WriteLine(answer);
                return 0;
            }
            if (args.Length == 1 && args[0] == "batch")
            {
                return batch();
            }
            Console.WriteLine("Uso: SocratesHost send <mensaje.xml> | batch");
            return 1;
        }

        /**
         * Comprueba el .ini y ejecuta las pasadas de ReadSessions una vez por minuto.
         * */
        private static int batch()
        {
            ConfigValues cfg = new ConfigValues();
            // checkIniFile runs only when the file was read. The first nonzero code is printed and
            // becomes the exit code.
            int result = cfg.readConfigFile(cfg.getConfigFile());
            if (result == 0)
            {
                result = cfg.checkIniFile();
            }
            if (result != 0)
            {
                Console.WriteLine((ErrorNum)result);
                return result;
            }
            ReadSessions sessions = new ReadSessions();
            // This loop never exits on its own. Each pass prints its own code, and a failing pass
            // does not stop the passes after it.
            while (true)
            {
                print("readDataDir xml", sessions.readDataDir("xml"));
                print("readDataDir tsn", sessions.readDataDir("tsn"));
                print("updateSesionSQLite", sessions.updateSesionSQLite());
                print("sendLogsSQLite", sessions.sendLogsSQLite());
                print("readLogFiles smklog", sessions.readLogFiles("sfmlog", "smklog"));
                print("generateSharedFolder", sessions.generateSharedFolder());
                print("copyFilesIntoSharedFolder", sessions.copyFilesIntoSharedFolder());
                print("cleanSharedFolder", sessions.cleanSharedFolder());
                // La pasada csv también borra de Temp los ficheros smkr
                print("readLogFiles csv", sessions.readLogFiles("smkr", "csv"));
                // The wait comes after the passes, so the first round runs at once. Rounds start
                // one minute plus their own run time apart.
                Thread.Sleep(TimeSpan.FromMinutes(1));
            }
        }

        private static void print(string pass, int result)
        {
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + pass + ": " + (ErrorNum)result);
        }
    }
}
