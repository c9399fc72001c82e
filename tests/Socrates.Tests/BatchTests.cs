/*
 * xUnit tests of the ReadSessions passes that the batch host runs every minute. Each test writes
 * its inputs under Data, Temp or C:/Telemetry with relative paths, calls one pass, and checks both
 * the returned code and what happened to the files. Several tests run a pass twice, before and
 * after a helper call, to compare the results with and without that setup.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using SMKCOM;
using TelviRel;
using Xunit;

namespace Socrates.Tests
{
    /**
     * Las llamadas del batch de Socrates: ReadSessions.
     * */
    public class BatchTests : WorkFolder
    {
        [Fact]
        public void pendingMessageFilesAreSentAndDeleted()
        {
            standIn();
            File.WriteAllText("Data/pendiente.xml", message("login4", "SERIAL_NUMBER", "PSA1"));
            Assert.Equal(0, new ReadSessions().readDataDir("xml"));
            Assert.False(File.Exists("Data/pendiente.xml"));
            string log = "";
            // The answer is written to the per-operation log after readDataDir has already
            // returned, so the test polls up to 300 times every 100 ms, about 30 seconds, until
            // SoapResponse appears.
            for (int i = 0; i < 300 && !log.Contains("SoapResponse"); i++)
            {
                Thread.Sleep(100);
                log = File.Exists("Data/Socrates/SocratesDLL_login4.log") ? File.ReadAllText("Data/Socrates/SocratesDLL_login4.log") : "";
            }
            Assert.Contains("<RETURN_CODE>0</RETURN_CODE>", log);
        }

        [Fact]
        public void transactionLogsAreSentOrKeptUntilTenDaysOld()
        {
            // The first pass is expected to return 3. It keeps the fresh file and deletes the one
            // that is 11 days old, which is past the ten days in the test name.
            File.WriteAllText("Data/nueva.tsn", "<transaccion>1</transaccion>");
            File.WriteAllText("Data/vieja.tsn", "<transaccion>2</transaccion>");
            File.SetLastWriteTime("Data/vieja.tsn", DateTime.Now.AddDays(-11));
            ReadSessions sessions = new ReadSessions();
            Assert.Equal(3, sessions.readDataDir("tsn"));
            Assert.True(File.Exists("Data/nueva.tsn"));
            Assert.False(File.Exists("Data/vieja.tsn"));
            standIn();
            // After the helper call the same pass returns 0 and removes the fresh file as well.
            Assert.Equal(0, sessions.readDataDir("tsn"));
            Assert.False(File.Exists("Data/nueva.tsn"));
        }

        [Fact]
        public void updateSesionSQLiteRemovesOnlyStaleOpenSessions()
        {
            XMLControl xml = new XMLControl();
            string begin = message("session_begin4", "STUDENT_ID", "1001", "STUDENT_FINGERPRINT", "FP-S", "INSTRUCTOR_FINGERPRINT", "FP-I");
            // Three sessions are opened from the same begin message, and the third one is then
            // closed.
            string stale = xml.creaSesionSQLite(begin, "session_begin", begin);
            string fresh = xml.creaSesionSQLite(begin, "session_begin", begin);
            string closed = xml.creaSesionSQLite(begin, "session_begin", begin);
            xml.creaSesionSQLite(message("session_end4", "SESSION_ID", closed), "session_end", "");
            // Backdating stale and closed to the year 2000 puts both past the 24-hour cutoff, but
            // only stale has no end_time. The expected result is 2 rows left, without stale.
            sql("UPDATE sessions SET begin_time = '2000-01-01 00:00:00' WHERE id IN (" + stale + ", " + closed + ")");
            Assert.Equal(0, new ReadSessions().updateSesionSQLite());
            Assert.Equal(2L, sql("SELECT COUNT(*) FROM sessions"));
            Assert.Null(sql("SELECT id FROM sessions WHERE id = " + stale));
        }

        [Fact]
        public void logsThatCouldNotBeSentAreKeptAndSentLater()
        {
            // With keep false, the failed send surfaces as WebException; with keep true it returns
            // "" and stores the log.
            Assert.Throws<WebException>(() => LOG.sendLog("PSA1", "HW1", "cabecera", "<m>1</m>", "", "webservice", false));
            Assert.Equal("", LOG.sendLog("PSA1", "HW1", "cabecera", "<m>1</m>", "", "webservice", true));
            ReadSessions sessions = new ReadSessions();
            // The pass returns 0 even though the stored log could not be sent, and the row stays.
            Assert.Equal(0, sessions.sendLogsSQLite());
            Assert.Equal(1L, sql("SELECT COUNT(*) FROM logs"));
            standIn();
            Assert.Equal(0, sessions.sendLogsSQLite());
            Assert.Equal(0L, sql("SELECT COUNT(*) FROM logs"));
            // testeSendLog is expected to write its answer to Data/Socrates/testeSendLog.log.
            sessions.testeSendLog(1);
            Assert.Contains("<RETURN_CODE>0</RETURN_CODE>", File.ReadAllText("Data/Socrates/testeSendLog.log"));
        }

        [Fact]
        public void tempFilesGoByFtpOrStayWhenTheServerIsDown()
        {
            Directory.CreateDirectory("Temp");
            File.WriteAllText("Temp/x.smklog", "log");
            File.WriteAllText("Temp/y.csv", "csv");
            File.WriteAllText("Temp/z.smkt", "telemetria");
            File.WriteAllText("Temp/w.smkr", "repeticion");
            ReadSessions sessions = new ReadSessions();
            // The expected codes are 6 for this call and 3 for each of the next two.
            Assert.Equal(6, sessions.readLogFiles("", "csv"));
            Assert.Equal(3, sessions.readLogFiles("sfmlog", "smklog"));
            Assert.Equal(3, sessions.readLogFiles("smkr", "csv"));
            // The smklog file survives the failed sfmlog pass, while the csv pass removes the smkr
            // file from Temp.
            Assert.True(File.Exists("Temp/x.smklog"));
            Assert.False(File.Exists("Temp/w.smkr"));
            // After ftp(), the smklog file is found under root/ftp/sfm and the csv file under
            // root/ftp/socrates.
            ftp();
            Assert.Equal(0, sessions.readLogFiles("sfmlog", "smklog"));
            Assert.Equal("log", File.ReadAllText(root + "/ftp/sfm/x.smklog"));
            Assert.True(File.Exists("Temp/z.smkt"));
            Assert.Equal(0, sessions.readLogFiles("smkr", "csv"));
            Assert.Equal("csv", File.ReadAllText(root + "/ftp/socrates/y.csv"));
            // Only the smkt file remains in Temp, since no pass here handles it.
            Assert.Equal(new[] { "Temp/z.smkt" }, Directory.GetFiles("Temp"));
        }

        [Fact]
        public void generateSharedFolderLogsTheErrorAndGives22OffWindows()
        {
            // The test expects 22 and the error in the pass's log, while C:/Telemetry still gets
            // created.
            Assert.Equal(22, new ReadSessions().generateSharedFolder());
            Assert.True(Directory.Exists("C:/Telemetry"));
            Assert.Contains("Error generateSharedFolder", File.ReadAllText("Data/Socrates/generateSharedFolder.log"));
        }

        [Fact]
        public void onlySmkrzAndSmktFilesAreCopiedIntoTheSharedFolder()
        {
            Directory.CreateDirectory("Temp");
            Directory.CreateDirectory("C:/Telemetry");
            File.WriteAllText("Temp/a.smkrz", "r");
            File.WriteAllText("Temp/b.smkt", "t");
            File.WriteAllText("Temp/c.smklog", "l");
            // a.smkrz is copied under the same name, b.smkt is copied as b.csv, and c.smklog is
            // not copied.
            Assert.Equal(0, new ReadSessions().copyFilesIntoSharedFolder());
            string[] copied = Directory.GetFiles("C:/Telemetry");
            // Sorting makes the comparison independent of the order GetFiles returns.
            Array.Sort(copied);
            Assert.Equal(new[] { "C:/Telemetry/a.smkrz", "C:/Telemetry/b.csv" }, copied);
        }

        [Fact]
        public void cleanSharedFolderDeletesFilesOlderThanSevenDays()
        {
            Directory.CreateDirectory("C:/Telemetry");
            File.WriteAllText("C:/Telemetry/vieja.csv", "v");
            File.WriteAllText("C:/Telemetry/nueva.csv", "n");
            // Files 8 and 6 days old sit on either side of the seven-day limit in the test name.
            File.SetLastWriteTime("C:/Telemetry/vieja.csv", DateTime.Now.AddDays(-8));
            File.SetLastWriteTime("C:/Telemetry/nueva.csv", DateTime.Now.AddDays(-6));
            Assert.Equal(0, new ReadSessions().cleanSharedFolder());
            Assert.False(File.Exists("C:/Telemetry/vieja.csv"));
            Assert.True(File.Exists("C:/Telemetry/nueva.csv"));
        }
    }
}
