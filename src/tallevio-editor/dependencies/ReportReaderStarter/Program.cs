/*
 * Starts a report-reader helper process and relays text between it and this process's console. It
 * first checks the global assembly cache for nine report-engine assemblies. If every one meets a
 * minimum version, it writes a binding-redirect config for ReportReaderNET.exe and runs that as
 * one long-lived child, feeding it console lines through its stdin. Otherwise it launches
 * ReportReader.exe once per input line, passing the tab-separated fields as arguments. Static
 * fields hold the current child, its streams and a daemon flag, which the relay threads check
 * under one lock. When the long-lived child ends, the next command falls back to the per-command
 * mode.
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ReportReaderStarter
{
    class Program
    {
        /// <summary>
        /// Writes a timestamp and picks the mode. When the first argument is -init (any case), it
        /// stops right after the version check. Otherwise it runs the chosen mode until stdin ends
        /// or a "stop" line arrives.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                // The log is recreated on every start, so it holds only this run's timestamp plus
                // any version failures that getDllInfo appends later. Write failures are ignored.
                using (TextWriter tw = File.CreateText(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ReportReaderStart.log")))
                {
                    tw.Write(DateTime.Now.ToString() + "\n");
                }
            }
            catch (Exception)
            {
            }

            try
            {
                // useNewReportReader is reused as the out target of every lookup, and useNETReader
                // ANDs all nine results together. A single assembly below the minimum, for example
                // Shared at 11.5.2000 with the rest at 13.x, selects the old reader.
                bool useNewReportReader = false;
                bool useNETReader = true;
                // Each returned string is the version prefix of the newest cache folder, or null
                // when no folder was found.
                String engineVersion = getDllInfo("CrystalDecisions.CrystalReports.Engine", out useNewReportReader);
                useNETReader = useNETReader && useNewReportReader;
                String clientDocVersion = getDllInfo("CrystalDecisions.ReportAppServer.ClientDoc", out useNewReportReader);
                useNETReader = useNETReader && useNewReportReader;
                String datadefmodelVersion = getDllInfo("CrystalDecisions.ReportAppServer.DataDefModel", out useNewReportReader);
                useNETReader = useNETReader && useNewReportReader;
                String reportdefmodelVersion = getDllInfo("CrystalDecisions.ReportAppServer.ReportDefModel", out useNewReportReader);
                useNETReader = useNETReader && useNewReportReader;
                String sharedVersion = getDllInfo("CrystalDecisions.Shared", out useNewReportReader);
                useNETReader = useNETReader && useNewReportReader;
                String controllerVersion = getDllInfo("CrystalDecisions.ReportAppServer.Controllers", out useNewReportReader);
                useNETReader = useNETReader && useNewReportReader;
                String commonObjectVersion = getDllInfo("CrystalDecisions.ReportAppServer.CommonObjectModel", out useNewReportReader);
                useNETReader = useNETReader && useNewReportReader;
                String cubeDefModelVersion = getDllInfo("CrystalDecisions.ReportAppServer.CubeDefModel", out useNewReportReader);
                useNETReader = useNETReader && useNewReportReader;
                String commLayerVersion = getDllInfo("CrystalDecisions.ReportAppServer.CommLayer", out useNewReportReader);
                useNETReader = useNETReader && useNewReportReader;

                // Must be set before any relay thread starts, because those threads read it when
                // the child's streams close.
                daemon = useNETReader;
                if (useNETReader)
                {
                    // The config is written before the -init check, so -init refreshes
                    // ReportReaderNET.exe.config without starting any process.
                    checkAndWriteConfigXml(engineVersion, clientDocVersion, datadefmodelVersion, reportdefmodelVersion, sharedVersion, controllerVersion, commonObjectVersion, cubeDefModelVersion, commLayerVersion);
                    if (args.Length > 0 && args[0].ToLower().Equals("-init"))
                    {
                        // Just trigger the DLL version check, do not start anything.
                        return;
                    }
                    // Starts the child and its two output-relay threads. The input thread then
                    // forwards console lines, but only after a one-second pause. Joining keeps
                    // Main alive until the input thread ends.
                    startNETReader();
                    input = new Thread(consumeInputStream);
                    Thread.Sleep(1000);
                    input.Start();
                    input.Join();
                }
                else
                {
                    if (args.Length > 0 && args[0].ToLower().Equals("-init"))
                    {
                        // Just trigger the DLL version check, do not start anything.
                        return;
                    }
                    // Runs on the main thread, handling one command per stdin line until end of
                    // input or "stop".
                    startOldReader();
                }
            }
            catch (Exception e)
            {
                // The error text is followed by an EOT character so the caller sees the end of the
                // response. A still-running child is then killed, and any failure while killing it
                // is ignored.
                Console.Error.WriteLine(e.Message + (char)4);
                if (readerProcess != null && !readerProcess.HasExited)
                {
                    try
                    {
                        readerProcess.Kill();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Thread that runs consumeInputStream in the long-lived mode.
        /// </summary>
        private static Thread input;

        // Used to start the older version of ReportReader.exe
        private static void startOldReader()
        {
            // A null command makes the loop read its first command from stdin.
            startOldReaderWithCommand(null);
        }

        // Used to start the older version of ReportReader.exe.
        // Unfortunately C# does not offer an easy way to do it with a ParameterizedThreadStart from a non-void method.
        private static void startOldReaderWithCommand(Object cmd)
        {
            // From here on the long-running .NET ReportReader is no longer used;
            // every command starts a new ReportReader process.
            daemon = false;
            String initCommand = null;
            // Callers pass only a string or null, so the cast holds.
            if (cmd != null) initCommand = (String)cmd;
            while (true)
            {
                if (initCommand == null)
                {
                    // ReadLine returns null at end of input, which ends the loop just as "stop"
                    // does.
                    initCommand = Console.In.ReadLine();
                }
                if (initCommand == null || initCommand.Equals("stop"))
                {
                    break;
                }

                // A leading "GET\t" is stripped. For example, "GET\ta.rpt\tout dir" becomes the
                // arguments a.rpt "out dir".
                if (initCommand.StartsWith("GET\t"))
                {
                    initCommand = initCommand.Substring("GET\t".Length);
                }

                // RemoveEmptyEntries drops the empty fields produced by consecutive tabs. A field
                // containing a space is wrapped in quotes; quotes inside a field are left as they
                // are.
                String[] argsArray = initCommand.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                String argsFlat = "";
                foreach (String arg in argsArray)
                {
                    String tmp = arg;
                    if (tmp.Contains(" "))
                        tmp = "\"" + tmp + "\"";
                    if (argsFlat.Length > 0)
                        argsFlat += " ";
                    argsFlat += tmp;
                }

                // Stdout and stderr are redirected so the relay threads can copy them; stdin is
                // not redirected, so this child gets no further input.
                ProcessStartInfo myStartInfo = new ProcessStartInfo("ReportReader.exe", argsFlat);
                myStartInfo.CreateNoWindow = true;
                myStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                myStartInfo.RedirectStandardOutput = true;
                myStartInfo.RedirectStandardError = true;
                myStartInfo.UseShellExecute = false;
                readerProcess = Process.Start(myStartInfo);

                // Both threads read the static errStream and outStream fields, which are assigned
                // before either thread is started.
                Thread errorThread = new Thread(consumeErrorStream);
                Thread outputThread = new Thread(consumeOutputStream);

                errStream = readerProcess.StandardError;
                outStream = readerProcess.StandardOutput;

                errorThread.Start();
                outputThread.Start();

                // Waiting for exit and then joining both relays ensures all of the child's output
                // is copied before the EOT markers, so a marker never precedes trailing output.
                readerProcess.WaitForExit();
                outputThread.Join();
                errorThread.Join();
                Console.Out.WriteLine((char)4); // Send EOT byte to Eclipse to signal that this command is finished
                Console.Error.WriteLine((char)4); // Send EOT byte to Eclipse to signal that this command is finished
                // Now, repeat everything for the next command. Set initCommand to null, because
                // if we entered this method from Main, we relied on that variable for just one command.
                initCommand = null;
            }
        }

        /// <summary>
        /// Streams of the current child, read by the relay threads and replaced on each launch.
        /// </summary>
        private static StreamReader errStream = null;
        private static StreamReader outStream = null;
        /// <summary>
        /// Stdin of the long-lived child. It is null when there is none, or after that child has
        /// exited and a relay thread has cleared it.
        /// </summary>
        private static StreamWriter inStream = null;
        /// <summary>
        /// True only while the long-lived child is in use; the per-command mode sets it to false on
        /// entry.
        /// </summary>
        private static bool daemon = false;
        private static Process readerProcess = null;
        /// <summary>
        /// Guards inStream, the launch of the long-lived child, the relays' end-of-stream checks
        /// and the input thread's writes.
        /// </summary>
        private static Object inStreamLock = new Object();

        // Used to start the new version of ReportReader.exe
        private static void startNETReader()
        {
            // Holding the lock while starting means the relays' end-of-stream check and the input
            // thread's writes never see a partly set-up child.
            lock (inStreamLock)
            {
                ProcessStartInfo myStartInfo = new ProcessStartInfo("ReportReaderNET.exe", "-r");
                myStartInfo.CreateNoWindow = true;
                myStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                myStartInfo.RedirectStandardOutput = true;
                myStartInfo.RedirectStandardError = true;
                myStartInfo.RedirectStandardInput = true;
                myStartInfo.UseShellExecute = false;
                readerProcess = Process.Start(myStartInfo);
                
                errStream = readerProcess.StandardError;
                outStream = readerProcess.StandardOutput;
                inStream = readerProcess.StandardInput;
                // AutoFlush sends each command line to the child as soon as it is written.
                inStream.AutoFlush = true;

                Thread errorThread = new Thread(consumeErrorStream);
                Thread outputThread = new Thread(consumeOutputStream);

                errorThread.Start();
                outputThread.Start();
            }
        }

        /// <summary>
        /// Copies the child's stderr line by line. At end of stream, and under the lock, it clears
        /// inStream when the long-lived child has exited, so the input thread's next command goes
        /// to the per-command mode.
        /// </summary>
        private static void consumeErrorStream()
        {
            try
            {
                while (true)
                {
                    String output = errStream.ReadLine();
                    if (output == null)
                    {
                        lock (inStreamLock)
                        {
                            if (daemon && readerProcess.HasExited && inStream != null)
                            {
                                // The ReportReaderNET finished, however not unexpectedly.
                                // We want to start it again
                                inStream = null;
                            }
                            return;
                        }
                    }
                    // A line ending in "FATAL" followed by EOT is dropped. Every other line is
                    // written and flushed at once.
                    if (!output.EndsWith("FATAL" + (char)4))
                    {
                        Console.Error.WriteLine(output);
                        Console.Error.Flush();
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // On thread abort, whatever remains on the child's stderr is copied before the
                // thread ends.
                Console.Error.WriteLine(errStream.ReadToEnd());
                Console.Error.Flush();
            }
        }

        /// <summary>
        /// Copies the child's stdout one character at a time, so text without a trailing newline,
        /// such as an EOT marker, reaches the console at once. End of stream is handled the same
        /// way as in consumeErrorStream.
        /// </summary>
        private static void consumeOutputStream()
        {
            try
            {
                while (true)
                {
                    // Read returns -1 only at end of stream. Any other value is a single
                    // character.
                    int c = outStream.Read();
                    if (c == -1)
                    {
                        lock (inStreamLock)
                        {
                            if (daemon && readerProcess.HasExited && inStream != null)
                            {
                                // The ReportReaderNET finished, however not unexpectedly.
                                // We want to start it again
                                inStream = null;
                            }
                            return;
                        }
                    }
                    Console.Out.Write((char)c);
                    Console.Out.Flush();
                }
            }
            catch (ThreadAbortException)
            {
                // On thread abort, the rest of stdout is copied, with a newline added.
                Console.Out.WriteLine(outStream.ReadToEnd());
                Console.Out.Flush();
            }
        }

        /// <summary>
        /// Forwards each stdin line to the long-lived child. At end of input it sends "stop" if the
        /// child's stdin is still set. After forwarding a "stop" line, the loop ends.
        /// </summary>
        private static void consumeInputStream()
        {
            while (true)
            {
                String cmd = Console.In.ReadLine();
                lock (inStreamLock)
                {
                    if (cmd == null)
                    {
                        if (inStream != null)
                            inStream.WriteLine("stop");
                        break;
                    }
                    // HasExited also covers a child that has exited before a relay has cleared
                    // inStream. This command is handed to a new per-command thread, which then
                    // reads all further stdin lines itself, so this loop ends.
                    if (inStream == null || (daemon && readerProcess.HasExited))
                    {
                        new Thread(new ParameterizedThreadStart(startOldReaderWithCommand)).Start(cmd);
                        break;
                    }
                    inStream.WriteLine(cmd);
                    if (cmd.Equals("stop"))
                        break;
                }
            }
        }

        /// <summary>
        /// Lists the version folders for dllName under both the GAC_MSIL and GAC directories of
        /// %windir%\assembly. It keeps the highest major.minor.build and returns that folder's name
        /// up to its first '_'. The out flag is true for major above 11, or for major 11 with minor
        /// at least 5 and build at least 3300.
        /// </summary>
        private static String getDllInfo(String dllName, out bool useNewReportReader)
        {
            // Prefixing "" turns an unset windir into an empty string rather than null. A missing
            // directory raises DirectoryNotFoundException, a subclass of IOException, so it leaves
            // the list unchanged.
            String gacBasePath = Path.Combine("" + Environment.GetEnvironmentVariable("windir"), "assembly", "GAC_MSIL", dllName);
            String result = null;
            // Starting at -1 lets the first folder win. With no folders, result stays null and the
            // version reads -1.-1.-1, which selects the old reader.
            int[] version = { -1, -1, -1 };
            List<String> gacVersions = new List<String>();
            try
            {
                gacVersions.AddRange(Directory.GetDirectories(gacBasePath));
            }
            catch (IOException)
            {
            }
            gacBasePath = Path.Combine("" + Environment.GetEnvironmentVariable("windir"), "assembly", "GAC", dllName);
            try
            {
                gacVersions.AddRange(Directory.GetDirectories(gacBasePath));
            }
            catch (IOException)
            {
            }

            foreach (String versionPath in gacVersions)
            {
                String subfolderstr = Path.GetFileName(versionPath);
                // Matches the first four dot-separated numbers in the full path, but only the
                // first three are compared. For example, "13.0.2000.0__x" gives 13, 0 and 2000.
                // short.Parse throws for parts above 32767.
                Match v = Regex.Match(versionPath, @"(\d+)\.(\d+)\.(\d+)\.(\d+)"); // we need the different parts individually
                int vMajor = short.Parse(v.Groups[1].Value);
                int vMinor = short.Parse(v.Groups[2].Value);
                int vPatch = short.Parse(v.Groups[3].Value);
                // Because the build check uses >=, an equal version found later replaces the
                // earlier one. A version present in both directories therefore takes its name from
                // the GAC folder, which is listed second.
                if (vMajor > version[0] || (vMajor == version[0] && (vMinor > version[1] || (vMinor == version[1] && vPatch >= version[2]))))
                {
                    // For example, folder "13.0.2000.0__x" yields "13.0.2000.0", the value used as
                    // newVersion in the config.
                    result = subfolderstr.Substring(0, subfolderstr.IndexOf('_'));
                    version[0] = vMajor;
                    version[1] = vMinor;
                    version[2] = vPatch;
                }
            }
            int x = version[0];
            int y = version[1];
            int z = version[2];

            // Examples: 12.0.1100 passes here, 11.5.3300 passes the next test, and 11.0.5000 fails
            // both.
            if (x > 11)
            {
                useNewReportReader = true;
                return result;
            }
            else if (x == 11 && y >= 5 && z >= 3300)
            {
                useNewReportReader = true;
                return result;
            }
            else
            {
                // The shortfall is appended to the log. The found version string is still
                // returned, but Main uses it only in the long-lived mode.
                string message = "Could not find required DLL version for " + dllName + ":\n" + "Only found " + x + "." + y + "." + z + "\n";
                try
                {
                    using (StreamWriter w = File.AppendText(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ReportReaderStart.log")))
                    {
                        w.Write(message);
                    }
                }
                catch (Exception)
                {
                }
                // Old Version (has to be built for .NET 2.0 for Crystal Reports 2008 (and also for correct odbc-driver)
                useNewReportReader = false;
            }
            return result;
        }

        /// <summary>
        /// Builds an assembly-binding config that redirects versions 12.0.1100.0, 12.0.2000.0 and
        /// 13.0.2000.0 of each listed assembly to the version found in the cache. The engine
        /// version is also placed in a leading XML comment. It writes the result as
        /// ReportReaderNET.exe.config next to this executable, replacing any existing file; .NET
        /// reads that file when ReportReaderNET.exe starts.
        /// </summary>
        private static void checkAndWriteConfigXml(String engineVersion, String clientDocVersion, String datadefmodelVersion, String reportdefmodelVersion, String sharedVersion, String controllerVersion, String commonObjectVersion, String cubeDefModelVersion, String commLayerVersion)
        {
            String result =
                "<?xml version=\"1.0\"?>\n<!-- " + engineVersion + " (do not remove this comment!) -->\n" +
                "<configuration>\n" +
                "  <runtime>\n" +
                "    <assemblyBinding xmlns=\"urn:schemas-microsoft-com:asm.v1\">\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.CrystalReports.Engine\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"12.0.1100.0\" newVersion=\"\n" + engineVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.ReportAppServer.ClientDoc\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"12.0.1100.0\" newVersion=\"\n" + clientDocVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.ReportAppServer.DataDefModel\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"12.0.1100.0\" newVersion=\"\n" + datadefmodelVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.ReportAppServer.ReportDefModel\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"12.0.1100.0\" newVersion=\"\n" + reportdefmodelVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.ReportAppServer.Controllers\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"12.0.1100.0\" newVersion=\"\n" + controllerVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.ReportAppServer.CommonObjectModel\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"12.0.1100.0\" newVersion=\"\n" + commonObjectVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.ReportAppServer.CubeDefModel\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"12.0.1100.0\" newVersion=\"\n" + cubeDefModelVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.ReportAppServer.CommLayer\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"12.0.1100.0\" newVersion=\"\n" + commLayerVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.CrystalReports.Engine\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"12.0.2000.0\" newVersion=\"\n" + engineVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.ReportAppServer.ClientDoc\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"12.0.2000.0\" newVersion=\"\n" + clientDocVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.ReportAppServer.DataDefModel\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"12.0.2000.0\" newVersion=\"\n" + datadefmodelVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.ReportAppServer.ReportDefModel\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"12.0.2000.0\" newVersion=\"\n" + reportdefmodelVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.Shared\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"12.0.2000.0\" newVersion=\"\n" + sharedVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.ReportAppServer.Controllers\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"12.0.2000.0\" newVersion=\"\n" + controllerVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.ReportAppServer.CommonObjectModel\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"12.0.2000.0\" newVersion=\"\n" + commonObjectVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.ReportAppServer.CubeDefModel\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"12.0.2000.0\" newVersion=\"\n" + cubeDefModelVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.ReportAppServer.CommLayer\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"12.0.2000.0\" newVersion=\"\n" + commLayerVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.CrystalReports.Engine\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"13.0.2000.0\" newVersion=\"\n" + engineVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.ReportAppServer.ClientDoc\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"13.0.2000.0\" newVersion=\"\n" + clientDocVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.ReportAppServer.DataDefModel\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"13.0.2000.0\" newVersion=\"\n" + datadefmodelVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.ReportAppServer.ReportDefModel\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"13.0.2000.0\" newVersion=\"\n" + reportdefmodelVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.Shared\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"13.0.2000.0\" newVersion=\"\n" + sharedVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.ReportAppServer.Controllers\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"13.0.2000.0\" newVersion=\"\n" + controllerVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.ReportAppServer.CommonObjectModel\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"13.0.2000.0\" newVersion=\"\n" + commonObjectVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.ReportAppServer.CubeDefModel\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"13.0.2000.0\" newVersion=\"\n" + cubeDefModelVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "      <dependentAssembly>\n" +
                "        <assemblyIdentity name=\"CrystalDecisions.ReportAppServer.CommLayer\" publicKeyToken=\"692fbea5521e1304\" />\n" +
                "        <bindingRedirect oldVersion=\"13.0.2000.0\" newVersion=\"\n" + commLayerVersion + "\" />\n" +
                "      </dependentAssembly>\n" +
                "    </assemblyBinding>\n" +
                "  </runtime>\n" +
                "</configuration>";
            try{
                // File.CreateText overwrites the config on every call, so it always reflects the
                // versions from the current check.
                using (TextWriter tw = File.CreateText(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ReportReaderNET.exe.config")))
                {
                    tw.Write(result);
                }
            }
            catch(IOException)
            {
            }
        }
    }
}
