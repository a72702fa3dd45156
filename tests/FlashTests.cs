/*
 * Exercises Flash's firmware update, algorithm update and service restart against the machine's
 * SSH server, partly through the main form's button handlers and dialogs and partly by calling
 * Flash directly. Each test gets its own main form, which Dispose closes, so no dialog state
 * carries from one test to the next. Results are checked on the local disk under /home/pi and in
 * the form's status list.
 */
using System;
using System.IO;
using HighSpeedDataAnalyzer;
using Xunit;

namespace ECHO.Tests
{
    /// <summary>
    /// The device's SSH side is the OpenSSH server that stubs/device-ssh.sh sets up on this machine.
    /// </summary>
    public class FlashTests : IDisposable
    {
        private readonly EchoForm form = Ui.ShowMainForm();

        public void Dispose() => Ui.Close(form);

        [Fact]
        public void UpdateFirmwareUploadsTheFilesAndBuildsThemOnTheDevice()
        {
            // Deleting the object file first means its presence afterwards proves the build ran
            // during this test, not an earlier one.
            File.Delete("/home/pi/hsda/Analysis.o");
            // The answer is armed before the click because the confirmation opens while the click
            // is handled; dialog() then returns the text that was shown.
            Func<string> dialog = Ui.AnswerDialog("Yes");
            Ui.Click(form, "ButtonUpdate_ClickEventHandler");
            Assert.Contains("Would you like to update Echo's firmware?", dialog());
            Ui.AssertStatus(form, "Firmware Update Result: Success");
            Assert.True(File.Exists("/home/pi/lib/Hsda.h") && File.Exists("/home/pi/hsda/Analysis.o"));
            Assert.Equal(File.ReadAllText(Path.Combine(DeviceStandIn.Root, "src", "firmware", "channel_calibration.csv")),
                File.ReadAllText("/home/pi/hsda/channel_calibration.csv"));
        }

        [Fact]
        public void UpdateAlgorithmShowsTheCompilerErrors()
        {
            // Firmware is installed directly first, whatever order the tests run in, so the
            // algorithm update runs on a freshly updated device.
            Assert.Equal("Success", new Flash().firmwareUpdate());
            string source = Path.Combine(Path.GetTempPath(), "Analysis.c");
            // The missing semicolon after return 0 makes the build fail, so the form must show the
            // compiler output.
            File.WriteAllText(source, "int hsdaAnalyzeCycle(void) { return 0 }\n");
            Func<string> chooser = Ui.AnswerDialog("Open", source, "Please select a Analysis.c file");
            Func<string> error = Ui.AnswerDialog("OK", caption: "Algorithm Modification Error");
            Ui.Click(form, "ButtonAlgorithm_ClickEventHandler");
            // chooser() is waited on before error(), in the order the two dialogs appear.
            chooser();
            Assert.Contains("GCC Compiler Output", error());
            Assert.Contains("error", error());
            Ui.AssertStatus(form, "Algorithm Update Failed");

            // Overwriting the broken source with the repository's Analysis.c shows that a valid
            // file passes through the same path.
            File.Copy(Path.Combine(DeviceStandIn.Root, "src", "firmware", "Analysis.c"), source, true);
            Assert.Equal("Success", new Flash().algorithmUpdate(source));
        }

        [Fact]
        public void RestartApplicationReachesOnlyTheHostWhoseKeyWasFirstSeen()
        {
            Assert.Equal("re-start service sent", new Flash().restartApplication());
            string knownHostFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ECHO", "hsda.local.hostkey");
            string hostKey = File.ReadAllText(knownHostFile);
            // Three arbitrary bytes replace the stored key, so the server's real key no longer
            // matches and the connection must be refused.
            File.WriteAllText(knownHostFile, Convert.ToBase64String(new byte[] { 1, 2, 3 }));
            try
            {
                Assert.Equal("Connection failed", new Flash().restartApplication());
            }
            finally
            {
                // Restoring the real key keeps later connections to the same host working.
                File.WriteAllText(knownHostFile, hostKey);
            }
        }
    }
}
