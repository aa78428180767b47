/*
 * Serves LEDM data through a separate launcher process reached over a named pipe. The constructor
 * starts UnifiedIoLauncher.exe from this assembly's directory, passing a pipe id. It then makes up
 * to ten attempts to open a WCF channel to that id's endpoint and call Initialize with the source
 * and host. VerifyAddress and GetLedmData forward to that channel. Dispose kills the launcher if
 * it is still running, then closes or aborts the channel.
 */
using System;
using System.Diagnostics;
using System.IO;
using HP.SSF.Common;
using HP.SupportFramework.Common.Security;
using VellaTia.Contracts;
using System.ServiceModel;
using System.Threading;
using System.ServiceModel.Channels;

namespace VellaTia.Harvesters
{
    /// <summary>
    /// Implements the <see cref="ILedmIo"/> harvester interface through a unified IO launcher process.
    /// </summary>
    public class UnifiedLedmIo : ILedmIo
    {
        /// <summary>
        /// Proxy from the last connection attempt. It stays null when the launcher could not be
        /// started.
        /// </summary>
        readonly IUnifiedIoContract _proxy;
        Process _process;

        /// <summary>
        /// Constructs a new harvester bound to a host.
        /// </summary>
        /// <param name="source">The LEDM harvest source type; over WS-Discovery or LEDM.</param>
        /// <param name="host">The device's IP address.</param>
        public UnifiedLedmIo(UnifiedLedmSource source, string host)
        {
            // A configured UnifiedIoGuid is used when present, otherwise a fresh GUID. The same
            // string is both the launcher argument and the pipe endpoint id, so the two always
            // agree.
            var guid = SsfConfigurationManager.AppSettings["UnifiedIoGuid"] ?? System.Guid.NewGuid().ToString();
            DebugLog.LogDebugMessage($"[UnifiedLedmIo] Starting UnifiedIoLauncher with guid '{guid}'");
            if (!StartLauncher(guid)) return;

            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("[UnifiedLedmIo] Start UnifiedIoLauncher successfully");

            // Retries only while the endpoint is not yet listening, sleeping one second each time,
            // so the wait is bounded at about ten seconds. Any other error stops retrying at once,
            // and after ten misses the last proxy is kept uninitialized.
            for (var i = 0; i < 10; i++)
            {
                // The quotas allow near-maximal string content but cap a whole message at 655,360
                // bytes (10 × 64 × 1024).
                var factory = new ChannelFactory<IUnifiedIoContract>(
                    new NetNamedPipeBinding
                    {
                        ReaderQuotas = { MaxStringContentLength = Int32.MaxValue - 1 },
                        MaxReceivedMessageSize = 10 * 64 * 1024
                    },
                    new EndpointAddress(UnifiedIoEndpoint.GetServiceEndpoint(guid)));
                // Each attempt builds a new factory; a fault on it is only logged.
                factory.Faulted += OnChannelFaulted;
                // The ten-minute operation timeout applies to each call forwarded to the launcher.
                _proxy = factory.CreateChannel();
                ((IContextChannel)_proxy).OperationTimeout = new TimeSpan(0, 10, 0);
                try
                {
                    _proxy.Initialize(source, host);
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage($"[UnifiedLedmIo] Call _proxy.Initialize() succeed.");
                    break;
                }
                catch (EndpointNotFoundException e)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("[UnifiedLedmIo] [" + i + "] EndpointNotFoundException: " + e.Message);
                    Thread.Sleep(1000);
                    continue;
                }
                catch (Exception e)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("[UnifiedLedmIo] [" + i + "] Exception: " + e.Message);
                    break;
                }
            }
        }

        /// <summary>
        /// Logs the faulted object and event arguments; the proxy is left in place.
        /// </summary>
        void OnChannelFaulted(object sender, EventArgs args)
        {
            DebugLog.LogDebugMessage(string.Format("Unified IO faulted: {0}, {1}", sender, args));
        }

        /// <summary>
        /// Finds the launcher beside this assembly and requires it to exist, pass the signature
        /// check and pass the file name format check. It then starts the launcher hidden with the
        /// pipe id as its only argument and waits one second before returning true.
        /// </summary>
        bool StartLauncher(string guid)
        {
            // CodeBase is a URI, so LocalPath converts it to a file path before the directory is
            // taken.
            var assemblyPath = Path.GetDirectoryName(new Uri(typeof(UnifiedLedmIo).Assembly.CodeBase).LocalPath);
            if (assemblyPath == null)
            {
                Console.WriteLine("Cannot find UnifiedIO launcher directory");
                DebugLog.LogDebugMessage("Cannot find UnifiedIO launcher directory");
                return false;
            }
            var launcherPath = Path.Combine(assemblyPath,"UnifiedIoLauncher.exe");
            // These log lines run both checks before the existence test, so they also run for a
            // missing launcher.
            DebugLog.LogDebugMessage("VerifyHPSignature" + WinTrust.VerifyHPSignature(launcherPath));
            DebugLog.LogDebugMessage("IsValidFileFormat" + FileNameValidator.IsValidFileFormat(launcherPath));
            if (!File.Exists(launcherPath) || !WinTrust.VerifyHPSignature(launcherPath) 
                || !FileNameValidator.IsValidFileFormat(launcherPath) )
            {
                Console.WriteLine("UnifiedIoLauncher.exe could not be found: '{0}'", launcherPath);
                DebugLog.LogDebugMessage(string.Format("UnifiedIoLauncher.exe could not be found: '{0}'", launcherPath));
                return false;
            }
            var psi = new ProcessStartInfo
            {
                Arguments = guid,
                FileName = launcherPath,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            // _process is kept so that Dispose can stop the launcher.
            _process = Process.Start(psi);
            // The pause gives the launcher time to open its pipe; slower starts are covered by the
            // retry loop in the constructor.
            Thread.Sleep(1000);
            return true;
        }

        /// <inheritdoc />
        public bool VerifyAddress()
        {
            // Forwarded over the pipe to the launcher, which performs the check.
            return _proxy.VerifyAddress();
        }

        /// <inheritdoc />
        public string GetLedmData(string ledmFilePath)
        {
            return _proxy.GetLedmData(ledmFilePath);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // The launcher is stopped before the channel is shut down.
            if (_process != null)
            {
                if (!_process.HasExited) _process.Kill();
                _process.Dispose();
            }

            var communicationObject = _proxy as ICommunicationObject;

            try
            {
                if (communicationObject != null)
                {
                    // A faulted channel is aborted rather than closed. A communication or timeout
                    // error from Close also falls back to Abort.
                    if (communicationObject.State != CommunicationState.Faulted)
                    {
                        communicationObject.Close();
                    }
                    else
                    {
                        communicationObject.Abort();
                    }
                }
            }
            catch (CommunicationException)
            {
                if (communicationObject != null)
                {
                    communicationObject.Abort();
                }
            }
            catch (TimeoutException)
            {
                if (communicationObject != null)
                {
                    communicationObject.Abort();
                }
            }
            catch (System.Exception)
            {
                if (communicationObject != null)
                {
                    communicationObject.Abort();
                }
                // Other exceptions are rethrown after the channel has been aborted.
                throw;
            }
        }
    }
}
