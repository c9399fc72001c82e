/*
 * xUnit tests of sendSOAPMessage, called through the send helper, whose first list entry is the
 * first answer passed to the callback. Test names marked online call the helper standIn first;
 * those marked online error pass it 5. The offline ones call neither and rely on the local
 * database and the cache flag set by cerberusCache. Answers are checked with XML.getOperation,
 * getElement and getAllElements.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SMKCOM;
using TelviRel;
using Xunit;

namespace Socrates.Tests
{
    /**
     * Las llamadas del simulador: sendSOAPMessage en línea, con error del servicio y sin conexión.
     * */
    public class SoapTests : WorkFolder
    {
        /// <summary>
        /// Carries both fingerprints, so the local session row stores FP-S as student_fingerprint.
        /// </summary>
        private static readonly string SESSION_BEGIN = message("session_begin4", "SERIAL_NUMBER", "PSA1", "STUDENT_ID", "1001",
            "INSTRUCTOR_ID", "2001", "STUDENT_FINGERPRINT", "FP-S", "INSTRUCTOR_FINGERPRINT", "FP-I");

        [Fact]
        public void onlineCallReachesTheServiceAndTheCallbackGetsTheTransformedAnswer()
        {
            standIn();
            string answer = send(message("login4", "SERIAL_NUMBER", "PSA1", "STUDENT_FINGERPRINT", "FP-S"))[0];
            // The answer's root element names the operation, so it is expected to be login4 again.
            Assert.Equal("login4", XML.getOperation(answer));
            Assert.Equal("PSA1", XML.getElement(answer, "SERIAL_NUMBER"));
            Assert.Equal("0", XML.getElement(answer, "RETURN_CODE"));
        }

        [Fact]
        public void onlineErrorLogin4AnswersTheGuestFromTheCerberusCache()
        {
            // With the cache flag "true", a failing login4 gets the guest answer, with STUDENT_ID
            // -1000 and RETURN_CODE 0.
            cerberusCache("true");
            standIn(5);
            string answer = send(message("login4", "SERIAL_NUMBER", "PSA1"))[0];
            Assert.Equal("-1000", XML.getElement(answer, "STUDENT_ID"));
            Assert.Equal("Invitado", XML.getElement(answer, "STUDENT_NAME"));
            Assert.Equal("0", XML.getElement(answer, "RETURN_CODE"));
        }

        [Fact]
        public void onlineErrorSessionBegin4AndEnd4OpenAndCloseALocalSession()
        {
            standIn(5);
            string id = XML.getElement(send(SESSION_BEGIN)[0], "SESSION_ID");
            // The session was stored in the local sessions table, under the id returned in
            // SESSION_ID.
            Assert.Equal("1001", sql("SELECT student_id FROM sessions WHERE id = " + id));
            Assert.Equal("0", XML.getElement(send(message("session_end4", "SESSION_ID", id))[0], "RETURN_CODE"));
            // end_time reads back as a string instead of DBNull once the session is closed.
            Assert.IsType<string>(sql("SELECT end_time FROM sessions WHERE id = " + id));
        }

        [Fact]
        public void offlineLogin4AnswersTheGuestOnlyWhenTheCacheAllowsIt()
        {
            // Without a cache flag, and again with "false", login4 is expected to answer
            // RETURN_CODE 5522.
            Assert.Equal("5522", XML.getElement(send(message("login4"))[0], "RETURN_CODE"));
            cerberusCache("false");
            Assert.Equal("5522", XML.getElement(send(message("login4"))[0], "RETURN_CODE"));
            cerberusCache("true");
            string answer = send(message("login4"))[0];
            Assert.Equal("Invitado", XML.getElement(answer, "STUDENT_NAME"));
            Assert.Equal("12", XML.getElement(answer, "LECTURE_ID"));
            // getAllElements returns every UNIT_ID in document order.
            Assert.Equal(new[] { "3", "4" }, XML.getAllElements(answer, "UNIT_ID"));
        }

        [Fact]
        public void offlineLoginFindsTheStoredMemberAndAnswers666ForAnUnknownOne()
        {
            storeMember();
            string answer = send(message("login2", "SERIAL_NUMBER", "PSA1", "STUDENT_FINGERPRINT", "FP-S", "INSTRUCTOR_FINGERPRINT", "FP-I"))[0];
            Assert.Equal("0", XML.getElement(answer, "RETURN_CODE"));
            Assert.Equal("Ana", XML.getElement(answer, "STUDENT_NAME"));
            Assert.Equal("Luis", XML.getElement(answer, "INSTRUCTOR_NAME"));
            answer = send(message("login3", "SERIAL_NUMBER", "PSA1", "STUDENT_FINGERPRINT", "FP-X", "INSTRUCTOR_FINGERPRINT", "FP-I"))[0];
            // An unknown student fingerprint is expected to give RETURN_CODE 666. It follows the
            // empty responseMember.xml that recuperaMember writes for that case.
            Assert.Equal("666", XML.getElement(answer, "RETURN_CODE"));
        }

        [Fact]
        public void offlineSessionBegin4AndEnd4UseTheLocalDatabase()
        {
            string first = XML.getElement(send(SESSION_BEGIN)[0], "SESSION_ID");
            string second = XML.getElement(send(SESSION_BEGIN)[0], "SESSION_ID");
            // AUTOINCREMENT gives each session a new id.
            Assert.NotEqual(first, second);
            Assert.Equal("0", XML.getElement(send(message("session_end4", "SESSION_ID", second))[0], "RETURN_CODE"));
            Assert.IsType<string>(sql("SELECT end_time FROM sessions WHERE id = " + second));
            // Closing the second session leaves the first one's end_time as DBNull.
            Assert.Equal(System.DBNull.Value, sql("SELECT end_time FROM sessions WHERE id = " + first));
            Assert.Equal("FP-S", sql("SELECT student_fingerprint FROM sessions WHERE id = " + first));
        }

        [Fact]
        public void offlineSaveStudentPicture4KeepsThePictureInTheLocalDatabase()
        {
            storeMember();
            string answer = send(message("save_student_picture4", "SERIAL_NUMBER", "PSA1", "STUDENT_ID", "1001", "STUDENT_PICTURE", "nueva"))[0];
            Assert.Equal("0", XML.getElement(answer, "RETURN_CODE"));
            // The picture is updated by STUDENT_ID in the row that storeMember wrote.
            Assert.Equal("nueva", sql("SELECT STUDENT_PICTURE FROM students WHERE STUDENT_ID = '1001'"));
        }

        [Fact]
        public void logout4AnswersTheLocalLogoutOfTheActiveUser()
        {
            new XMLControl().insertActiveUserSQLite(message("login4", "STUDENT_ID", "1001", "SERIAL_NUMBER", "PSA1"));
            List<string> answers = send(message("logout4", "SERIAL_NUMBER", "PSA1"));
            Assert.Equal("1001", XML.getElement(answers[0], "STUDENT_ID"));
            Assert.Equal("0", XML.getElement(answers[0], "RETURN_CODE"));
            // The first logout emptied active_user, so the second one answers RETURN_CODE 1.
            Assert.Equal("1", XML.getElement(send(message("logout4", "SERIAL_NUMBER", "PSA1"))[0], "RETURN_CODE"));
            // Waits two seconds so that any late second callback for the first call would reach
            // answers before the single-answer check.
            Thread.Sleep(2000);
            Assert.Single(answers);
        }

        [Fact]
        public void wrongDataFolderInTheIniGivesAnEmptyAnswer()
        {
            // The Replace matches only a "\n" line break after [dataDir]. The test then expects
            // the call to answer "" with the data folder pointing to a missing path.
            File.WriteAllText("Data/socrates.ini", File.ReadAllText("Data/socrates.ini").Replace("[dataDir]\nData", "[dataDir]\nNoExiste"));
            Assert.Equal("", send(message("login4", "SERIAL_NUMBER", "PSA1"))[0]);
        }
    }
}
