/*
 * Runs the built starter as a child process through dotnet and checks how it picks a report reader
 * from a fake windir assembly tree. Windir builds that tree in a fresh temporary folder, and Run
 * starts the starter with it, feeds it lines on stdin and returns what it printed. Run deletes the
 * log and config beside the starter before each start, so each test reads only its own run's
 * files. Each command's reply ends with an Eot line on both stdout and stderr.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using Xunit;

// The starter writes one log and one config beside itself: its runs must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReportReaderStarter.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Ends each command's reply on stdout and on stderr, and ends the error message when no
        /// reader can be started.
        /// </summary>
        private const char Eot = (char)4;
        private static readonly string Starter = Path.Combine(AppContext.BaseDirectory, "ReportReaderStarter.dll");
        private static readonly string Log = Path.Combine(AppContext.BaseDirectory, "ReportReaderStart.log");
        private static readonly string Config = Path.Combine(AppContext.BaseDirectory, "ReportReaderNET.exe.config");
        /// <summary>
        /// Five levels up from the test output folder; Run puts this folder first on PATH so the
        /// stub readers there are found before any others.
        /// </summary>
        private static readonly string Stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs"));
        private static readonly string[] Assemblies =
        {
            "CrystalDecisions.CrystalReports.Engine", "CrystalDecisions.ReportAppServer.ClientDoc",
            "CrystalDecisions.ReportAppServer.DataDefModel", "CrystalDecisions.ReportAppServer.ReportDefModel",
            "CrystalDecisions.Shared", "CrystalDecisions.ReportAppServer.Controllers",
            "CrystalDecisions.ReportAppServer.CommonObjectModel", "CrystalDecisions.ReportAppServer.CubeDefModel",
            "CrystalDecisions.ReportAppServer.CommLayer"
        };

        // A temporary windir whose GAC_MSIL holds the nine assemblies at 13.0.2000.0, CrystalDecisions.Shared at sharedVersion.
        private static string Windir(string sharedVersion = "13.0.2000.0")
        {
            string windir = Directory.CreateTempSubdirectory().FullName;
            foreach (string name in Assemblies)
            {
                string version = name == "CrystalDecisions.Shared" ? sharedVersion : "13.0.2000.0";
                Directory.CreateDirectory(Path.Combine(windir, "assembly", "GAC_MSIL", name, version + "__692fbea5521e1304"));
            }
            return windir;
        }

        // Runs the built starter as the editor does, with stubs/ first on PATH, types the lines into it
        // and returns all it wrote to stdout and stderr.
        private static (string Out, string Err) Run(string windir, string[] lines, bool init = false, string workDir = null, bool stubs = true)
        {
            // File.Delete does not throw when the file is absent, so a first run needs no
            // existence check.
            File.Delete(Log);
            File.Delete(Config);
            ProcessStartInfo info = new ProcessStartInfo("dotnet");
            info.ArgumentList.Add(Starter);
            if (init)
                info.ArgumentList.Add("-init");
            // Each run gets an empty working directory unless a test supplies one holding its own
            // files.
            info.WorkingDirectory = workDir ?? Directory.CreateTempSubdirectory().FullName;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            if (stubs)
                info.Environment["PATH"] = Stubs + Path.PathSeparator + info.Environment["PATH"];
            // When windir is null, the starter sees whatever windir the test process itself has,
            // if any.
            if (windir != null)
                info.Environment["windir"] = windir;
            using (Process process = Process.Start(info))
            {
                // Both streams are read asynchronously before stdin is written, so a child filling
                // its output pipe cannot block while the test is still writing.
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                foreach (string line in lines)
                    process.StandardInput.WriteLine(line);
                // Closing stdin marks the end of input; the starter is expected to exit after the
                // last line.
                process.StandardInput.Close();
                // Fails the test after 30 seconds rather than hanging on a starter that never
                // exits.
                Assert.True(process.WaitForExit(30000), "the starter did not end");
                return (output.Result, error.Result);
            }
        }

        [Fact]
        public void InitWritesConfigForNewestVersionsAndStartsNoReader()
        {
            string windir = Windir();
            // An older CrystalDecisions.Shared beside 13.0.2000.0 checks that the newest version
            // is the one written to the config.
            Directory.CreateDirectory(Path.Combine(windir, "assembly", "GAC_MSIL", "CrystalDecisions.Shared", "12.0.2000.0__692fbea5521e1304"));
            // Moving CommLayer from GAC_MSIL into GAC checks that GAC is searched too: with no
            // "Could not find" line in the log, it was found there.
            Directory.CreateDirectory(Path.Combine(windir, "assembly", "GAC"));
            Directory.Move(Path.Combine(windir, "assembly", "GAC_MSIL", "CrystalDecisions.ReportAppServer.CommLayer"),
                Path.Combine(windir, "assembly", "GAC", "CrystalDecisions.ReportAppServer.CommLayer"));

            (string output, string error) = Run(windir, new[] { "a\tb" }, init: true);

            Assert.Equal("", output);
            Assert.Equal("", error);
            string config = File.ReadAllText(Config);
            Assert.Contains("<!-- 13.0.2000.0 (do not remove this comment!) -->", config);
            // Counts occurrences of newVersion=" followed by a line break and then 13.0.2000.0.
            Assert.Equal(26, Regex.Matches(config, "newVersion=\"\n13.0.2000.0\"").Count);
            Assert.DoesNotContain("Could not find", File.ReadAllText(Log));
        }

        [Theory]
        [InlineData("11.0.3300.0", false)]
        [InlineData("11.5.3300.0", true)]
        public void InitCountsFrom11_5_3300AsCurrent(string sharedVersion, bool current)
        {
            Run(Windir(sharedVersion), new string[0], init: true);

            Assert.Equal(current, File.Exists(Config));
            // Substring(0, 9) keeps the first nine characters, so "11.0.3300.0" gives "Only found
            // 11.0.3300".
            Assert.Equal(!current, File.ReadAllText(Log).Contains(
                "Could not find required DLL version for CrystalDecisions.Shared:\nOnly found " + sharedVersion.Substring(0, 9)));
        }

        [Fact]
        public void OlderRuntimeRunsReportReaderPerCommand()
        {
            (string output, string error) = Run(null, new[] { "GET\ta\tb c", "x\t\ty" });

            // "GET\ta\tb c" prints a and b c on separate lines with GET dropped, and "x\t\ty"
            // prints x and y, so the empty field between two tabs prints nothing.
            Assert.Equal("a\nb c\n" + Eot + "\nx\ny\n" + Eot + "\n", output);
            Assert.Equal(Eot + "\n" + Eot + "\n", error);
        }

        [Fact]
        public void CurrentRuntimeRelaysCommandsToReportReaderNET()
        {
            // Lines go on unchanged: the ReportReaderNET.exe stand-in echoes the "GET" that ReportReader.exe would not see.
            (string output, string error) = Run(Windir(), new[] { "GET\ta", "c" });

            // Here GET is printed, unlike the ReportReader run above.
            Assert.Equal("GET\na\n" + Eot + "\nc\n" + Eot + "\n", output);
            Assert.Equal(Eot + "\n" + Eot + "\n", error);
        }

        [Fact]
        [UnsupportedOSPlatform("windows")]
        public void FallsBackToReportReaderOnceReportReaderNETHasExited()
        {
            string workDir = Directory.CreateTempSubdirectory().FullName;
            string reader = Path.Combine(workDir, "ReportReaderNET.exe");
            // The script writes one error line ending in Eot to stderr and exits without reading
            // input.
            File.WriteAllText(reader, "#!/bin/sh\nprintf 'broken FATAL\\004\\n' >&2\n");
            File.SetUnixFileMode(reader, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

            (string output, string error) = Run(Windir(), new[] { "a\tb c", "d" }, workDir: workDir);

            // Replies have the ReportReader form, one line per tab-separated field, each followed
            // by Eot on both streams.
            Assert.Equal("a\nb c\n" + Eot + "\nd\n" + Eot + "\n", output);
            Assert.Equal(Eot + "\n" + Eot + "\n", error);
        }

        [Fact]
        public void MissingReaderIsReportedWithEot()
        {
            (string output, string error) = Run(null, new[] { "a" }, stubs: false);

            Assert.Equal("", output);
            // With stubs off PATH there is no reader to start, so stdout stays empty and the whole
            // error message ends with Eot.
            Assert.Matches("^An error occurred trying to start process 'ReportReader.exe'.*" + Eot + "\n$", error);
        }
    }
}
