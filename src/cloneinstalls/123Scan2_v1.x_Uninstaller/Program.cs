/*
 * Silently uninstalls whichever of two InstallShield product installs is registered, checking the
 * second GUID only if the first is absent. Main picks the cached setup folder from the registry
 * and copies its files into a new temp folder made by GetTempDirectory. It writes a response file
 * there, runs the copied setup.exe hidden, and waits for it to finish. Then it deletes the temp
 * folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace _123Scan2_v1.x_Uninstaller
{
    static class Program
    {
        [STAThread]
        static int Main()
        {
            // Both stay empty until a branch below fills them; dst_folder is set only inside the
            // try, so cleanup relies on the copy step having run.
            string src_folder = "";
            string dst_folder = "";

            // Uninstall Configurations
            string unsetup_configurations = "[{E3B49C8F-A50B-4A7D-9FE9-9251D0DC7E22}-DlgOrder]"  + Environment.NewLine +
                                          "Dlg0={E3B49C8F-A50B-4A7D-9FE9-9251D0DC7E22}-SprintfBox-0" + Environment.NewLine +
                                          "Count=2" + Environment.NewLine +
                                          "Dlg1={E3B49C8F-A50B-4A7D-9FE9-9251D0DC7E22}-SdFinish-0" + Environment.NewLine +
                                          "[{E3B49C8F-A50B-4A7D-9FE9-9251D0DC7E22}-SprintfBox-0]" + Environment.NewLine +
                                          "Result=1" + Environment.NewLine +
                                          "[{E3B49C8F-A50B-4A7D-9FE9-9251D0DC7E22}-SdFinish-0]" + Environment.NewLine +
                                          "Result=1" + Environment.NewLine +
                                          "bOpt1=0" + Environment.NewLine +
                                          "bOpt2=0" + Environment.NewLine;

            // Find correct Uninstall Information
            if(Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\InstallShield_{BB2E0B1C-100C-46FC-93FC-B322A33038BF}", "Contact", "NoName") != null)
            {
                // The template names its dialog sections after the other product code, so the
                // whole text is rewritten, e.g. "[{E3B4…}-DlgOrder]" becomes "[{BB2E…}-DlgOrder]",
                // to match the product this setup.exe removes.
                unsetup_configurations = unsetup_configurations.Replace("{E3B49C8F-A50B-4A7D-9FE9-9251D0DC7E22}", "{BB2E0B1C-100C-46FC-93FC-B322A33038BF}");
                src_folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) +
                    "\\InstallShield Installation Information\\{BB2E0B1C-100C-46FC-93FC-B322A33038BF}";
            }
            else if (Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\InstallShield_{E3B49C8F-A50B-4A7D-9FE9-9251D0DC7E22}", "Contact", "NoName") != null)
            {
                src_folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) +
                    "\\InstallShield Installation Information\\{E3B49C8F-A50B-4A7D-9FE9-9251D0DC7E22}";
            }
            else
            {
                // Neither registry key exists, so nothing is installed; this counts as success.
                return 0;
            }

            // Copy Uninstall Files
            try
            {
                // Setup runs from a copy, not from the cached folder, which the uninstall may
                // itself remove.
                dst_folder = GetTempDirectory();
                foreach (string srcpath in Directory.GetFiles(src_folder))
                    File.Copy(srcpath, dst_folder + "\\" + Path.GetFileName(srcpath));
                // The response file answers each dialog the template lists in advance, so the
                // silent run needs no input.
                File.WriteAllText(dst_folder + "\\unsetup.iss", unsetup_configurations);

                // Run Uninstall
                Process p = new Process();
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                p.StartInfo.FileName = dst_folder + "\\setup.exe";
                // The /f1 path is quoted so a temp path with spaces stays one argument.
                p.StartInfo.Arguments = " -l0x0409  -removeonly /s /f1\"" + dst_folder + "\\unsetup.iss\" /w /SMS /clone_wait";

                p.Start();
                // Blocks until setup exits; its exit code is not read, and the folder must not be
                // deleted while it runs.
                p.WaitForExit();
            }
            catch (Exception)
            {
                // Any failure to copy, write or launch ends here, before cleanup, leaving the temp
                // folder behind.
                return -1;
            }

            // Remove Temporary File
            try
            {
                Directory.Delete(dst_folder, true);
            }
            catch (Exception)
            {
                // A cleanup failure still reports success, since the uninstall has already run.
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Returns the full path of a newly created, empty folder under the user's temp path.
        /// </summary>
        private static string GetTempDirectory()
        {
            // Get temporary directory name that no exist
            string tempdir;
            // Retries with new random names until one matches neither a file nor a folder.
            do
            {
                tempdir = Path.GetRandomFileName();
                tempdir = Path.GetTempPath() + tempdir;
            } while (File.Exists(tempdir) || Directory.Exists(tempdir));

            // Make temporary directory
            Directory.CreateDirectory(tempdir);
            return tempdir;
        }
    }
}
