/*
 * Changes software on a device reached at hsda.local over SSH and SFTP, using one client of each
 * built with the same account and host-key check. firmwareUpdate and algorithmUpdate each connect
 * both clients, stop the hsda service, replace files, run make in /home/pi/hsda, start the service
 * again only when make exits with status zero, and disconnect. firmwareUpdate takes every file
 * from resources embedded in the assembly, while algorithmUpdate takes only the analysis source
 * from a local path. restartApplication connects SSH alone and sends one restart command, and each
 * public method reports its outcome as a status string.
 */
using Renci.SshNet;
using Renci.SshNet.Common;
using System;
using System.IO;

namespace HighSpeedDataAnalyzer
{
    class Flash
    {
        private const string USERNAME = "pi";
        private string SEC;
        private SftpClient sftpClient;
        private SshClient sshClient;

        /// <summary>
        /// Only builds the clients; connecting is left to each public method, and the host-key
        /// handler is attached here so it runs during every later handshake.
        /// </summary>
        public Flash()
        {
            char[] ch1 = "<SSH_PASSWORD>".ToCharArray();
            SEC = new string(ch1);
            sftpClient = new SftpClient("hsda.local", USERNAME, SEC);
            sshClient = new SshClient("hsda.local", USERNAME, SEC); 
            sftpClient.HostKeyReceived += CheckHostKey;
            sshClient.HostKeyReceived += CheckHostKey;
        }

        /// <summary>
        /// The device's host key is kept at the first connection, and every later connection
        /// must present the same key, or it fails before the password is sent.
        /// </summary>
        private void CheckHostKey(object sender, HostKeyEventArgs e)
        {
            string hostKey = Convert.ToBase64String(e.HostKey);
            string knownHostFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ECHO", "hsda.local.hostkey");
            // When no key file exists, the received key is written first, so the comparison below
            // compares it with itself and passes; deleting the file makes the next connection
            // accept any key.
            if (!File.Exists(knownHostFile))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(knownHostFile));
                File.WriteAllText(knownHostFile, hostKey);
            }
            // Exact comparison of Base64 text, so an edited file, even one with an added trailing
            // newline, makes every later connection fail.
            e.CanTrust = File.ReadAllText(knownHostFile) == hostKey;
        }

        /// <summary>
        /// Requires sftpClient to be connected; the resource is named by its dotted manifest name,
        /// and an existing remote file is overwritten.
        /// </summary>
        private void uploadResourceFile(string resourcePath, string destinationPath)
        {
            using (var stream = System.Reflection.Assembly.GetExecutingAssembly().
                GetManifestResourceStream(resourcePath)) {
                sftpClient.UploadFile(stream, destinationPath, true);
            }
        }

        /// <summary>
        /// Waits for the command and returns its result; a non-zero exit does not throw, so only
        /// the make steps, which read ExitStatus, notice a failing command.
        /// </summary>
        private SshCommand runCommand(string command)
        {
            return sshClient.RunCommand(command);
        }

        public string firmwareUpdate()
        {
            String result;
            // Both connections must succeed before the device is touched; on failure, whichever
            // client did connect is closed again.
            try {
                sftpClient.Connect();
                sshClient.Connect();
            }
            catch (Exception e){
                DisconnectSFTPandSSH();
                return "Connection failed";
            }
            try {
                runCommand("sudo systemctl stop hsda.service");
                runCommand("rm -rf /home/pi/lib/libecho.so");
                runCommand("rm -rf /home/pi/lib/Hsda.h");
                // The build directory is removed whole, which is why it is recreated with mkdir
                // before the uploads into it.
                runCommand("rm -rf /home/pi/hsda");
                uploadResourceFile("ECHO.firmware.libecho.so", "/home/pi/lib/libecho.so");
                uploadResourceFile("ECHO.firmware.Hsda.h", "/home/pi/lib/Hsda.h");
                sshClient.RunCommand("mkdir /home/pi/hsda");
                uploadResourceFile("ECHO.firmware.analysis_calibration.csv", "/home/pi/hsda/analysis_calibration.csv");
                uploadResourceFile("ECHO.firmware.channel_calibration.csv", "/home/pi/hsda/channel_calibration.csv");
                uploadResourceFile("ECHO.firmware.engine_calibration.csv", "/home/pi/hsda/engine_calibration.csv");
                uploadResourceFile("ECHO.firmware.Analysis.c", "/home/pi/hsda/Analysis.c");
                uploadResourceFile("ECHO.firmware.Makefile", "/home/pi/hsda/Makefile");
                // The ';' runs make even if cd fails, and only make's exit status decides the
                // result.
                var res = runCommand("cd /home/pi/hsda; make");
                if (res.ExitStatus != 0)
                {
                    // On a failed build the service stays stopped and make's stderr is returned.
                    result = "GCC Compiler Output:\n\n " + res.Error;
                }
                else {
                    runCommand("sudo systemctl start hsda.service");
                    result = "Success";
                }
            }
            catch (Exception e)
            {
                DisconnectSFTPandSSH();
                result = "Firmware Update Failed";
            }
            // Also reached after the catch above; the IsConnected checks make the repeated
            // disconnect do nothing.
            DisconnectSFTPandSSH();
            return result;
        }

        /// <summary>
        /// Only Analysis.c is replaced; make reuses whatever other files are already in
        /// /home/pi/hsda.
        /// </summary>
        public string algorithmUpdate(string sourceFile)
        {
            String result;
            try {
                sftpClient.Connect();
                sshClient.Connect();
            }
            catch (Exception e)
            {
                DisconnectSFTPandSSH();
                return "Connection failed";
            }
            try {
                runCommand("sudo systemctl stop hsda.service");
                runCommand("rm -rf /home/pi/hsda/Analysis.c");
                using (var fileStream = File.OpenRead(@sourceFile))
                {
                    sftpClient.UploadFile(fileStream, @"/home/pi/hsda/Analysis.c", true);
                }
                var res = runCommand("cd /home/pi/hsda; make");
                if (res.ExitStatus != 0)
                {
                    result = "GCC Compiler Output:\n\n " + res.Error;
                }
                else
                {
                    runCommand("sudo systemctl start hsda.service");
                    result = "Success";
                }
            }
            catch (Exception e)
            {
                DisconnectSFTPandSSH();
                result = "Failed to write file";
            }
            DisconnectSFTPandSSH();
            return result;
        }

        private void DisconnectSFTPandSSH()
        {
            if (sftpClient.IsConnected)
            {
                sftpClient.Disconnect();
            }
            if (sshClient.IsConnected)
            {
                sshClient.Disconnect();
            }
        }

        /// <summary>
        /// 'sent' only means the command call returned; the remote exit status is not checked.
        /// </summary>
        public string restartApplication()
        {
            try {
                sshClient.Connect();
            }
            catch(Exception e)
            {
                return "Connection failed";
            }
            string cmdStatus;
            try
            {
                runCommand("sudo systemctl restart hsda.service");
                cmdStatus = "re-start service sent";
            }
            catch (Exception e)
            {
                cmdStatus = "re-start service Failed";
            }
            if (sshClient.IsConnected)
            {
                sshClient.Disconnect();
            }
            return cmdStatus;
        }
    }
}
