/*
 * Starts the external AlsaVelDialogSimulator executable on a .DSGen file through a single shared
 * instance. Simulate checks the license and then hands off to SimulateClient, which builds the
 * child's environment variables and command line. SimulateClient also prepends the editor's clr
 * and bin folders to PATH, starts the process without waiting for it, and turns any failure into a
 * status code. PATH is changed for the host process too, and that changed value is copied into the
 * child's start info.
 */
using System;
using System.Reflection;
using System.Diagnostics;

using com.quavanex.alsavel.codegen.Infra.Interfaces;

namespace com.quavanex.alsavel.codegen.Infra
{
    internal class VSDPackVersionSimulator
    {     
        /// <summary>
        /// Created on the first GetInstance call and reused by every later call.
        /// </summary>
        private static VSDPackVersionSimulator _instance;

        public static VSDPackVersionSimulator GetInstance()
        {
            lock (typeof(VSDPackVersionSimulator))
            {
                // The null test is inside the lock, so concurrent first callers still end up
                // sharing one instance.
                if (null == _instance)
                {
                    _instance = new VSDPackVersionSimulator();
                }
            }

            return _instance;
        }

        private VSDPackVersionSimulator()
        {
        }

        /// <summary>
        /// Throws a VSDErrorException with the localized "LicenseNotAuthorized" message when the
        /// license check fails; otherwise the result comes from SimulateClient.
        /// </summary>
        public DSAddinInterop.ExecutionStatus Simulate(IServiceProvider iServiceProvider, String iDSGenFilePath, VSDIDDSimulationConfig iSimulationConfig)
        {
            bool isInternal = QuavaNex.VisualStudio.CATWSInterop.CatLicenseManager.IsInternal();
            {
                bool licenseVerified = QuavaNex.VisualStudio.CATWSInterop.CatLicenseManager.VerifyLicense();
                if (!licenseVerified)
                    throw new VSDErrorException(VSDGlobalResourceHandler.GetMessage("VSDPlatformMsg", "LicenseNotAuthorized"));

                return SimulateClient(iDSGenFilePath, iSimulationConfig);
            }
        }

        private DSAddinInterop.ExecutionStatus SimulateClient(String iDSGenFilePath, VSDIDDSimulationConfig iSimulationConfig)
        {
            try
            {
                Process process = new Process();
                process.StartInfo.UseShellExecute = false;

                // Set environment variables if not done yet
                if (!process.StartInfo.EnvironmentVariables.ContainsKey("DIALOGLOOK"))
                    process.StartInfo.EnvironmentVariables.Add("DIALOGLOOK", "P2");

                if (!process.StartInfo.EnvironmentVariables.ContainsKey("CNEXTOUTPUT"))
                    process.StartInfo.EnvironmentVariables.Add("CNEXTOUTPUT", "console");

                // A message catalog path is passed only when virtual NLS is off; any inherited
                // value is replaced instead of added, because Add throws on an existing key.
                if (iSimulationConfig.MsgcatalogPath != null && !iSimulationConfig.UseVirtualNLS)
                {
                    if (process.StartInfo.EnvironmentVariables.ContainsKey("CATMsgCatalogPath"))
                    {
                        // Remove variable if previously added to avoid exception
                        process.StartInfo.EnvironmentVariables.Remove("CATMsgCatalogPath");
                    }

                    process.StartInfo.EnvironmentVariables.Add("CATMsgCatalogPath", iSimulationConfig.MsgcatalogPath);
                }

                if (iSimulationConfig.UseVirtualNLS)
                {
                    if (process.StartInfo.EnvironmentVariables.ContainsKey("CATNlsTest"))
                    {
                        // Remove variable if previously added to avoid exception
                        process.StartInfo.EnvironmentVariables.Remove("CATNlsTest");
                    }

                    process.StartInfo.EnvironmentVariables.Add("CATNlsTest", "1");
                }

                process.StartInfo.FileName = "AlsaVelDialogSimulator";

                // Add quotes for parameters with space print properly
                string concatenation = iSimulationConfig.Concatenation;
                // Throws if Concatenation is null; the catch below then turns that into
                // eExecInConsoleFailure.
                if (concatenation.Contains(" "))
                {
                    concatenation = "\"" + concatenation + "\"";
                }

                string dsGenFilePath = iDSGenFilePath;
                if (dsGenFilePath != null && dsGenFilePath.Contains(" "))
                {
                    dsGenFilePath = "\"" + dsGenFilePath + "\"";
                }

                // For example, path C:\my dir\a.DSGen, concatenation X and light simulation give
                // "C:\my dir\a.DSGen" -I X -l. A null path yields just " -I X".
                string strArguments = dsGenFilePath + " -I " + concatenation;
                if (iSimulationConfig.LightSimulation)
                {
                    strArguments += " -l";
                }

                process.StartInfo.Arguments = strArguments;

                process.EnableRaisingEvents = true;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;

                // Be sure that DialogSimulator.exe is launched with the environment dir of VSDPlatform
                string envPath = Environment.GetEnvironmentVariable("PATH");
                Assembly editorAssembly = Assembly.GetExecutingAssembly();
                if (null != editorAssembly)
                {
                    // Cuts the assembly path at its last backslash, so ...\win\clr\Lib.dll becomes
                    // ...\win\clr.
                    string editorDllfolder = editorAssembly.Location.Remove(editorAssembly.Location.LastIndexOf(@"\"));
                    if (editorDllfolder.EndsWith("clr"))
                    {
                        // Keeps the text before the last "clr" and appends "bin", so ...\win\clr
                        // becomes ...\win\bin.
                        string binFolder = editorDllfolder.Remove(editorDllfolder.LastIndexOf("clr")) + "bin";
                        if (!envPath.StartsWith(binFolder))
                        {
                            string finalPath = binFolder + ";" + envPath;
                            Environment.SetEnvironmentVariable("PATH", finalPath);
                        }
                    }

                    envPath = Environment.GetEnvironmentVariable("PATH");
                    // Re-read so this check sees any bin prepend. After both steps PATH reads
                    // clr;bin;<old PATH>, and the clr folder is searched first.
                    if (!envPath.StartsWith(editorDllfolder))
                    {
                        string finalPath = editorDllfolder + ";" + envPath;
                        Environment.SetEnvironmentVariable("PATH", finalPath);
                    }
                }
                // The start info copied the environment when it was first read above, before PATH
                // was changed.
                process.StartInfo.EnvironmentVariables["PATH"] = Environment.GetEnvironmentVariable("PATH");

                // Returns without waiting for the simulator to exit.
                if (!process.Start())
                    return DSAddinInterop.ExecutionStatus.eExecInConsoleFailure;
                // The redirected output is drained, so the simulator never blocks on a full pipe.
                process.BeginOutputReadLine();

            }
            catch (Exception)
            {
                // Any exception while building the start info or launching is reported as a
                // console failure, for example when the executable is not found.
                return DSAddinInterop.ExecutionStatus.eExecInConsoleFailure;
            }

            // Success means only that the process was launched, not that the simulation finished.
            return DSAddinInterop.ExecutionStatus.eExecSucceeded;
        }
    }
}
