/*
 * Checks SysFunc's registry and process helpers, with a new temp folder in dir for each test
 * instance. The registry test uses a fresh key under LocalMachine and expects both calls to fail
 * quietly once the key is deleted. The process tests run small shell scripts whose mark files show
 * which programs ran and with which argument.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using zPublicLibrary;

namespace zPublicLibrary.Tests
{
    public class SysFuncTests
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        [Fact]
        public void RegistryValueWrittenReadsBack()
        {
            string key = @"SOFTWARE\zPublicLibraryTests\" + Guid.NewGuid();
            Registry.LocalMachine.CreateSubKey(key).Close();
            try
            {
                Assert.True(SysFunc.writereg(key, "Port", "1433", RegistryValueKind.String));
                Assert.Equal("1433", SysFunc.readreg(key, "Port"));
                Assert.Equal("", SysFunc.readreg(key, "Missing"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(key);
            }
            // With the key gone, writereg returns false rather than creating the key, and readreg
            // gives an empty string.
            Assert.False(SysFunc.writereg(key, "Port", "1433", RegistryValueKind.String));
            Assert.Equal("", SysFunc.readreg(key, "Port"));
        }

        [Fact]
        public void ExectueAppRunsTheFolderOrTheNamedProgram()
        {
            // Each file is a shell script that writes its first argument to its own .mark file, so
            // a mark file proves the file ran and shows what argument it got.
            foreach (string name in new[] { "a.bat", "b.CMD", "c.exe", "d.txt" })
                File.WriteAllText(Path.Combine(dir, name), "#!/bin/sh\necho \"$1\" > \"" + dir + "/" + name + ".mark\"\n");
            Process.Start(new ProcessStartInfo("chmod", "+x a.bat b.CMD c.exe d.txt") { WorkingDirectory = dir }).WaitForExit();
            // exectue_app is given a folder relative to the application's start folder, so the
            // temp folder is made relative and unescaped from URI form.
            string path = Uri.UnescapeDataString(new Uri(Application.StartupPath + "/").MakeRelativeUri(new Uri(dir + "/")).ToString()).TrimEnd('/');

            // With no file name, every .bat, .cmd and .exe file runs, with the extension matched
            // regardless of case, and d.txt is skipped.
            Assert.Equal("", SysFunc.exectue_app(path, "", "all", true));
            foreach (string name in new[] { "a.bat", "b.CMD", "c.exe" })
                Assert.Equal("all", File.ReadAllText(Path.Combine(dir, name + ".mark")).Trim());
            Assert.False(File.Exists(Path.Combine(dir, "d.txt.mark")));

            Assert.Equal("", SysFunc.exectue_app(path, "b.CMD", "one", true));
            Assert.Equal("one", File.ReadAllText(Path.Combine(dir, "b.CMD.mark")).Trim());
            Assert.Equal("all", File.ReadAllText(Path.Combine(dir, "a.bat.mark")).Trim());

            Assert.NotEqual("", SysFunc.proexe(Path.Combine(dir, "missing.exe"), "", true));
        }

        [Fact]
        public void CmdexeRunsTheCommandLine()
        {
            string file = Path.Combine(dir, "cmd.txt");
            SysFunc.cmdexe("echo done > " + file);
            Assert.True(File.Exists(file));

            string big = Path.Combine(dir, "big.txt");
            // Both output streams get 100000 lines, and the 60-second limit turns a hang on that
            // output into a failure.
            Assert.True(Task.Run(() => SysFunc.cmdexe("seq 100000 && seq 100000 1>&2 && echo done > " + big)).Wait(TimeSpan.FromSeconds(60)));
            Assert.True(File.Exists(big));
        }
    }
}
