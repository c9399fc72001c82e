/*
 * Exercise XMLControl's SQLite member and active-user storage, its fingerprint lookups and its
 * encrypted member cache, along with the Encryption file helpers and ConfigValues parsing and
 * checking of ini files. Each test works in the temporary Data copy prepared by WorkFolder.
 */
using System.IO;
using SMKCOM;
using TelviRel;
using TorleRen;
using Xunit;

namespace Socrates.Tests
{
    /**
     * Las llamadas públicas de XMLControl, el cifrado y el fichero de configuración.
     * */
    public class XMLControlTests : WorkFolder
    {
        [Fact]
        public void membersAreStoredAndFoundByFingerprints()
        {
            storeMember();
            XMLControl xml = new XMLControl();
            // The student fingerprint matches, but FP-X matches no instructor.
            string request = message("login2", "STUDENT_FINGERPRINT", "FP-S", "INSTRUCTOR_FINGERPRINT", "FP-X", "SERIAL_NUMBER", "PSA1");
            Assert.Equal("Ana", XML.getElement(xml.recuperaMemberSQLite(request), "STUDENT_NAME"));
            // The test expects the known print to be turned into STUDENT_ID 1001 and the unknown
            // instructor print into -1.
            xml.actFingerPrint(ref request, "1");
            Assert.Equal("1001", XML.getElement(request, "STUDENT_ID"));
            Assert.Equal("-1", XML.getElement(request, "INSTRUCTOR_ID"));

            // Same student id with a new name.
            xml.actBBDDSQLite(message("login2", "STUDENT_ID", "1001", "STUDENT_NAME", "Eva", "STUDENT_AGE", "31", "STUDENT_GENDER", "1",
                "STUDENT_POSTAL_CODE", "28001", "STUDENT_PICTURE", "", "INSTRUCTOR_ID", "2001", "INSTRUCTOR_NAME", "Luis", "INSTRUCTOR_PICTURE", ""),
                message("login2", "STUDENT_FINGERPRINT", "FP-S", "INSTRUCTOR_FINGERPRINT", "FP-I", "SERIAL_NUMBER", "PSA1"));
            Assert.Equal("Eva", XML.getElement(xml.recuperaMemberSQLite(request), "STUDENT_NAME"));
            // The row count stays at 1, so actBBDDSQLite updated the existing student instead of
            // adding one.
            Assert.Equal(1L, sql("SELECT COUNT(*) FROM students"));

            // A student with no instructor fingerprint at all.
            request = message("login2", "STUDENT_FINGERPRINT", "FP-O", "INSTRUCTOR_FINGERPRINT", "", "SERIAL_NUMBER", "PSA1");
            xml.anadeNuevoMemberSQLite(message("login2", "STUDENT_ID", "1002", "STUDENT_NAME", "Sol", "STUDENT_AGE", "20", "STUDENT_GENDER", "0",
                "STUDENT_POSTAL_CODE", "28002", "STUDENT_PICTURE", "", "INSTRUCTOR_ID", "", "INSTRUCTOR_NAME", "", "INSTRUCTOR_PICTURE", ""), request);
            xml.actFingerPrint(ref request, "1");
            Assert.Equal("1002", XML.getElement(request, "STUDENT_ID"));
            // An empty instructor print also resolves to -1.
            Assert.Equal("-1", XML.getElement(request, "INSTRUCTOR_ID"));
        }

        [Fact]
        public void activeUserIsInsertedCheckedRefreshedAndLoggedOut()
        {
            XMLControl xml = new XMLControl();
            xml.insertActiveUserSQLite(message("login4", "STUDENT_ID", "1001", "INSTRUCTOR_ID", "2001", "SERIAL_NUMBER", "PSA1"));
            // RETURN_CODE 0 means the student is active and 1 means not, as this pair of checks
            // expects.
            Assert.Equal("0", XML.getElement(xml.checkUserActiveSQLite(message("login4", "STUDENT_ID", "1001")), "RETURN_CODE"));
            Assert.Equal("1", XML.getElement(xml.checkUserActiveSQLite(message("login4", "STUDENT_ID", "1002")), "RETURN_CODE"));
            // Backdates the row so that the refresh can be seen.
            sql("UPDATE active_user SET time = '2000-01-01 00:00:00'");
            xml.refreshUserActive();
            Assert.NotEqual("2000-01-01 00:00:00", sql("SELECT time FROM active_user"));
            // After checkLogoutSQLite reports student 1001, the next check shows that student is
            // no longer active.
            Assert.Equal("1001", XML.getElement(xml.checkLogoutSQLite(), "STUDENT_ID"));
            Assert.Equal("1", XML.getElement(xml.checkUserActiveSQLite(message("login4", "STUDENT_ID", "1001")), "RETURN_CODE"));
        }

        [Fact]
        public void insertMembersWritesTheEncryptedFingerprintCache()
        {
            new XMLControl().insertMembers("<members><member><id>1001</id><name>Ana</name><fp>FP-S</fp></member>" +
                "<member><id>1002</id><name>Eva</name><fp>FP-E</fp></member></members>");
            // After decryption the cache holds both members, the first memberId is 1001, and the
            // raw file does not contain the id in plain text.
            string cache = Encryption.ReadEncryptedFile("Data/Socrates/socrates.db");
            Assert.Equal(2, XML.getAllElements(cache, "member").Length);
            Assert.Equal("1001", XML.getElement(cache, "memberId"));
            Assert.DoesNotContain("1001", File.ReadAllText("Data/Socrates/socrates.db"));
        }

        [Fact]
        public void getIdfromFPRules()
        {
            XMLControl xml = new XMLControl();
            string request = message("login4", "SERIAL_NUMBER", "PSA1");
            // A request without any fingerprint field gives ERROR_FIELD_NOT_FOUND. With the last
            // argument 0, a student print gives ERROR_UNKNOWN_USER.
            Assert.Equal((int)TorleRen.ErrorNum.ERROR_FIELD_NOT_FOUND, xml.getIdfromFP(ref request, (int)UserType.MEMBER_STUDENT, 1));
            request = message("login4", "STUDENT_FINGERPRINT", "FP-S");
            Assert.Equal((int)TorleRen.ErrorNum.ERROR_UNKNOWN_USER, xml.getIdfromFP(ref request, (int)UserType.MEMBER_STUDENT, 0));
            request = message("login4", "INSTRUCTOR_FINGERPRINT", "FP-I");
            // A raw type of 1 with an instructor print returns OK and writes INSTRUCTOR_ID -1.
            Assert.Equal((int)TorleRen.ErrorNum.OK, xml.getIdfromFP(ref request, 1, 1));
            Assert.Equal("-1", XML.getElement(request, "INSTRUCTOR_ID"));
        }

        [Fact]
        public void encryptedFilesAreWrittenReadAndDecrypted()
        {
            Assert.True(Encryption.WriteEncryptedFile("secreto.db", "<cache>hola</cache>"));
            Assert.DoesNotContain("hola", File.ReadAllText("secreto.db"));
            Assert.Equal("<cache>hola</cache>", Encryption.ReadEncryptedFile("secreto.db"));
            // The target comes first and the encrypted source second. The result is the decrypted
            // text.
            Assert.True(Encryption.WriteUnencryptedFile("claro.xml", "secreto.db"));
            Assert.Equal("<cache>hola</cache>", File.ReadAllText("claro.xml"));
            // Empty content is refused.
            Assert.False(Encryption.WriteEncryptedFile("vacio.db", ""));
        }

        [Fact]
        public void configFileIsReadAndEachMissingSectionHasItsCode()
        {
            // A missing file gives 1.
            Assert.Equal(1, new ConfigValues().readConfigFile("Data/falta.ini"));
            string[] sections = { "[dataDir]", "[endPoint]", "[host]", "[fpService]", "[fpEndPoint]", "[dbFuncsEndPoint]", "[prosimuladorEndPoint]",
                "[sessionsPSEndPoint]", "[sfm_logsEndPoint]", "[dir]", "[ftp]", "[ftp_user]", "[ftp_pass]", "[dir_sfm]", "[ftp_sfm]", "[ftp_user_sfm]", "[ftp_pass_sfm]" };
            // Codes line up with sections. The _sfm variants of dir, ftp, ftp_user and ftp_pass
            // reuse codes 18 to 21.
            int[] codes = { 7, 8, 9, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 18, 19, 20, 21 };
            string ini = File.ReadAllText("Data/socrates.ini");
            for (int i = 0; i < sections.Length; i++)
            {
                // Removes just the header and its "\n". Reading still succeeds, and checkIniFile
                // reports that section's code.
                File.WriteAllText("Data/parcial.ini", ini.Replace(sections[i] + "\n", ""));
                ConfigValues partial = new ConfigValues();
                Assert.Equal(0, partial.readConfigFile("Data/parcial.ini"));
                Assert.Equal(codes[i], partial.checkIniFile());
            }
            ConfigValues cfg = new ConfigValues();
            // The default config file reads and checks with code 0, and its variables include
            // login4=login4.
            Assert.Equal(0, cfg.readConfigFile(cfg.getConfigFile()));
            Assert.Equal(0, cfg.checkIniFile());
            Assert.Contains("login4=login4", cfg.getVariables());
        }
    }
}
