/*
 * Runs as a Windows service that starts three things in OnStart: an HttpListener that answers the
 * web page's REST calls, a WCF ServiceHost for the Dsa service, and a timer that polls for
 * automatic scans. The listener runs an accept loop on a background task and gives each request
 * its own task. That task adds the CORS headers, dispatches the path and writes the ApiResponse as
 * JSON. OnStop disposes the timer, then closes the listener and the host, which ends the accept
 * loop. Any failure during start is logged and rethrown, so the service does not report a
 * successful start.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DSACommunicationService;
using DSACore;
using DSACore.Refactor.Controllers.Computer;
using DSARestService;
using DSAUtility;
using Newtonsoft.Json;

namespace DSAService
{
    /// <summary>
    /// The DSA background service: the local REST API of the DSA web page, the WCF service of the
    /// helper, the tray and the update service, and the automatic check for driver updates.
    /// </summary>
    public class Service : ServiceBase
    {
        private HttpListener _restListener;
        private ServiceHost _communicationHost;
        private Timer _autoCheckScanTimer;
        private string _webPageOrigin;

        public static void Main()
        {
            Run(new Service());
        }

        public Service()
        {
            ServiceName = "DSAService";
            CanShutdown = true;
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // Logging starts first, so every later step, and any failure in it, can be traced.
                DsaUtility.Logging.Initialize(DsaApp.Settings.LogDirectory);
                DsaUtility.Logging.TraceInformation($"Starting version {GetType().Assembly.GetName().Version}, IsDevBuild: {Common.IsDevBuild()}, IsBetaBuild: {Common.IsBetaBuild()}", GetType());

                StartRestListener();

                _communicationHost = new ServiceHost(typeof(Dsa));
                _communicationHost.Open();
                DsaUtility.Logging.TraceInformation("Communication WCF service started", GetType());

                // The delay and the period come from appSettings; a missing or non-numeric value
                // makes int.Parse throw, which fails the start through the catch below.
                _autoCheckScanTimer = new Timer(_ => AutoCheckScan(), null,
                    int.Parse(ConfigurationManager.AppSettings["AutoCheckScanStartDelayMs"]), int.Parse(ConfigurationManager.AppSettings["AutoCheckScanPollMs"]));
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceError("OnStart failed", ex, GetType());
                throw;
            }
        }

        protected override void OnStop()
        {
            LoggingBaseClass.TraceMethodStart(GetType());
            // The timer goes first, so no new scan is started while the rest shuts down.
            _autoCheckScanTimer?.Dispose();
            // Closing the listener makes the pending GetContext throw and sets IsListening to
            // false, which ends the accept loop.
            _restListener?.Close();
            if (_communicationHost != null)
            {
                try
                {
                    // Close is skipped for a faulted host because it would throw. The finally
                    // block aborts any host that did not reach Closed, whether it was faulted or
                    // its Close failed.
                    if (_communicationHost.State != CommunicationState.Faulted)
                    {
                        _communicationHost.Close();
                    }
                }
                finally
                {
                    if (_communicationHost.State != CommunicationState.Closed)
                    {
                        _communicationHost.Abort();
                    }
                }
            }

            LoggingBaseClass.TraceMethodEnd(GetType());
        }

        private void StartRestListener()
        {
            // RestPort must be present in appSettings and numeric, or int.Parse throws and OnStart
            // fails.
            var port = int.Parse(ConfigurationManager.AppSettings["RestPort"]);
            // The DSA web page of every region is on one host: its origin may read the answers.
            WebController.GetInstance().GetDsaUrl(new CultureInfo("en-GB"), Common.IsProdBuild(), out var dsaUrl);
            // Keeps only the scheme, the host and any non-default port, which is the form a
            // browser sends in the Origin header, so the comparison in HandleRestRequest can be
            // exact.
            _webPageOrigin = new Uri(dsaUrl).GetLeftPart(UriPartial.Authority);

            _restListener = new HttpListener();
            // The listener accepts only requests sent to these two loopback host names on the
            // port.
            _restListener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _restListener.Prefixes.Add($"http://localhost:{port}/");
            _restListener.Start();
            Task.Run(() =>
            {
                while (_restListener.IsListening)
                {
                    try
                    {
                        var context = _restListener.GetContext();
                        // Each request runs on its own task, so a slow answer does not hold up the
                        // next GetContext.
                        Task.Run(() => HandleRestRequest(context));
                    }
                    catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                    {
                        // the listener was closed
                    }
                }
            });
            DsaUtility.Logging.TraceInformation($"REST API listening on port {port}", GetType());
        }

        /// <summary>
        /// Answers /v&lt;version&gt;/&lt;method&gt; with the dispatched ApiResponse as JSON, readable by the DSA web page.
        /// </summary>
        private void HandleRestRequest(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                // CORS headers are sent only for the web page's origin, compared ignoring case;
                // for any other origin a browser will not let the page read the answer.
                if (string.Equals(request.Headers["Origin"], _webPageOrigin, StringComparison.OrdinalIgnoreCase))
                {
                    response.AddHeader("Access-Control-Allow-Origin", _webPageOrigin);
                    response.AddHeader("Access-Control-Allow-Methods", "GET, PATCH, POST, PUT");
                    response.AddHeader("Access-Control-Allow-Headers", "Content-Type");
                    // Vary: Origin keeps caches from reusing an answer that carries these headers
                    // for a different origin.
                    response.AddHeader("Vary", "Origin");
                }

                // Preflight requests get an empty 204 with the headers above; the finally block
                // still closes the response.
                if (request.HttpMethod == "OPTIONS")
                {
                    response.StatusCode = 204;
                    return;
                }

                ApiResponse apiResponse;
                try
                {
                    // The leading slash is removed, so "/v1/name" reaches the dispatcher as
                    // "v1/name".
                    apiResponse = new Dispatcher().Dispatch(new ApiMethod(request.Url.AbsolutePath.TrimStart('/'), request));
                }
                catch (Exception ex)
                {
                    // Any exception from building or dispatching the call becomes a 400 that
                    // carries the exception's message.
                    apiResponse = new ApiResponse(400, ex.Message);
                }

                if (apiResponse.StatusCode >= 400)
                {
                    DsaUtility.Logging.TraceWarning($"{request.HttpMethod} {request.Url.AbsolutePath}: {apiResponse.StatusCode} {apiResponse.Message}", GetType());
                }

                var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(apiResponse));
                response.StatusCode = apiResponse.StatusCode;
                response.ContentType = "application/json; charset=utf-8";
                // The length is set before the body is written, as HttpListenerResponse requires.
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception ex)
            {
                // Failures while writing, for example when the client has already disconnected,
                // are only logged.
                DsaUtility.Logging.TraceError($"Failed to answer {request.Url}", ex, GetType());
            }
            finally
            {
                // Closing in finally sends the response and releases the connection on every path.
                response.Close();
            }
        }

        /// <summary>
        /// Runs a scan that the user did not start when the automatic check frequency's interval has passed.
        /// </summary>
        private void AutoCheckScan()
        {
            try
            {
                // The timer fires once every poll period; IsScanDue decides whether this tick
                // actually runs a scan.
                if (!DsaApp.AutoCheckScan.IsScanDue())
                {
                    return;
                }

                // The culture of the service process is used only when the language setting is
                // SystemDefault.
                var userLanguage = DsaApp.Settings.GetSupportedLanguage(DsaApp.Settings.LanguageSetting, CultureInfo.CurrentCulture.Name);
                DsaUtility.Logging.TraceInformation("Automatic check scan", GetType());
                new DetectionController(new DeviceController(), new DriverController()).DetectProductsAndDrivers(userLanguage, false);
            }
            catch (Exception ex)
            {
                // Exceptions are caught here because one thrown from a timer callback would end
                // the service process.
                DsaUtility.Logging.TraceError("Automatic check scan failed", ex, GetType());
            }
        }
    }
}
