/*
 * Integration tests that launch the built uninstaller under Mono against a registry and temp
 * folder kept inside a fresh work directory, then check its exit code and captured output. Run
 * seeds the uninstall key, optionally fills the uninstall folder, and starts the process. Dispose
 * deletes the work directory and the uninstall folder, so each test starts clean.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    // Runs the built uninstaller under Mono, with the stand-in setup.exe in the product's uninstall folder.
    public class UninstallerTests : IDisposable
    {
        const string Code = "{BB2E0B1C-100C-46FC-93FC-B322A33038BF}";
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../"));
        static readonly string UninstallFolder = "/InstallShield Installation Information/" + Code;
        readonly string work = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(work, true);
            if (Directory.Exists(UninstallFolder))
                Directory.Delete(UninstallFolder, true);
        }

        (int, string) Run(bool installed)
        {
            // Mono keeps each registry key as a folder under MONO_REGISTRY_PATH, with the key's
            // values in values.xml, so this path is the lower-cased InstallShield uninstall key
            // for Code.
            string key = Path.Combine(work, "reg/LocalMachine/software/microsoft/windows/currentversion/uninstall/installshield_" + Code.ToLower());
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"Contact\" type=\"string\">Zebra</value></values>");
            Directory.CreateDirectory(Path.Combine(work, "tmp"));
            if (installed)
            {
                Directory.CreateDirectory(UninstallFolder);
                // This setup.exe echoes its arguments and then the /f1 response file, so the
                // uninstaller's call to it shows up in the captured output.
                File.Copy(Path.Combine(Root, "stubs/setup/bin/Debug/net48/setup.exe"), UninstallFolder + "/setup.exe");
                File.WriteAllText(UninstallFolder + "/data1.hdr", "data");
            }
            var start = new ProcessStartInfo("mono", Path.Combine(Root, "src/cloneinstalls/123Scan2_v1.x_Uninstaller/bin/Debug/net48/123Scan2_v1.x_Uninstaller.exe"));
            start.RedirectStandardOutput = true;
            start.Environment["MONO_IOMAP"] = "all";
            start.Environment["MONO_REGISTRY_PATH"] = Path.Combine(work, "reg");
            // Pointing TMPDIR at the work directory lets the first test check that the temporary
            // copy is gone afterwards.
            start.Environment["TMPDIR"] = Path.Combine(work, "tmp");
            using var p = Process.Start(start);
            // Reading all output before WaitForExit keeps a full pipe from stalling the child.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return (p.ExitCode, output);
        }

        [Fact]
        public void UninstallsThroughSetupWithResponseFileAndRemovesTemporaryCopy()
        {
            var (exitCode, output) = Run(true);

            Assert.Equal(0, exitCode);
            // The response file path ends in unsetup.iss, and the response file's contents follow
            // on the next lines, where the DlgOrder section is checked.
            Assert.Matches(@"^-l0x0409 -removeonly /s /f1\S*unsetup\.iss /w /SMS /clone_wait", output);
            Assert.Contains("[" + Code + "-DlgOrder]", output);
            Assert.DoesNotContain("{E3B49C8F-A50B-4A7D-9FE9-9251D0DC7E22}", output);
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(work, "tmp")));
        }

        [Fact]
        public void FailsWhenUninstallFilesCannotBeCopied()
        {
            var (exitCode, output) = Run(false);

            // With no uninstall folder, the uninstaller exits with 255 and setup.exe never prints
            // anything.
            Assert.Equal(255, exitCode);
            Assert.Equal("", output);
        }
    }
}
