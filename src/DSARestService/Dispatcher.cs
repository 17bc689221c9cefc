/*
 * Routes a parsed API call to the handler for its method name and turns every outcome into an
 * ApiResponse carrying a status code, an optional message and a data payload. Dispatch checks the
 * requested version and hands any valid one to V1Dispatch, which first rejects HTTP verbs outside
 * the global list, then switches on the method path. Each case checks its own verb with
 * IsSupportedVerb, reads its inputs from the query parameters or a JSON request body, and calls
 * the matching worker class. Exceptions are turned into 400 or 500 responses rather than being
 * thrown to the caller.
 */
using DSACore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DSARestService
{
    public class Dispatcher
    {
        /// <summary>
        /// Verbs any method may use; V1Dispatch checks this list before looking at the method name.
        /// The comparison is case-sensitive, so "get" is refused with 405.
        /// </summary>
        private readonly string[] _supportedVerbs = { "GET", "PATCH", "POST", "PUT" };

        /// <summary>
        /// Pass in a parsed and validated Api call
        /// </summary>
        /// <param name="method"></param>
        /// <returns></returns>
        public ApiResponse Dispatch(ApiMethod method)
        {
            // The outer catch turns anything V1Dispatch lets escape into a 500 whose message holds
            // the whole exception text, stack trace included.
            try
            {
                VersionController v = new VersionController();
                // Any version that VersionController accepts is served by V1Dispatch.
                if (v.ValidVersion(method.Version))
                {
                    return V1Dispatch(method);
                }

                // An unknown version is reported as 404, not 400, so the caller sees it as a
                // missing resource.
                return new ApiResponse(404, $"Dispatcher.Dispatch: API version {method.Version} not supported");
            }
            catch (Exception e)
            {
                return new ApiResponse(500, $"Dispatcher.Dispatch: Unhandled exception: {e}");
            }
        }

        /// <summary>
        /// Fills one ApiResponse and returns it, whatever the outcome. Handlers write their result
        /// or error into resp through Populate, and the switch then falls through to the single
        /// return at the end.
        /// </summary>
        private ApiResponse V1Dispatch(ApiMethod method)
        {
            ApiResponse resp = new ApiResponse();
            // Gate on the global verb list: for example DELETE gets 405 here before any method
            // name is checked.
            if (_supportedVerbs.All(v => v != method.HttpMethod))
            {
                return resp.Populate(405, $"Dispatcher.V1Dispatch: {method.HttpMethod} not supported");
            }

            try
            {
                switch (method.Method)
                {
                    // Test endpoint: for GET ?id=21 the data is {"id": 42}. A missing id and a
                    // non-integer id each give 400, with different messages.
                    case "ping":
                        if (IsSupportedVerb(method, resp, "GET"))
                        {
                            if (method.Parameters.ContainsKey("id"))
                            {
                                if (int.TryParse(method.Parameters["id"], out int id))
                                    resp.Populate(200, null, new Dictionary<string, int> { { "id", id * 2 } });
                                else
                                    resp.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} called with invalid data");
                            }
                            else
                                resp.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} called without id");
                        }
                        break;

                    // Needs no parameters; only the verb is checked.
                    case "hello":
                        if (IsSupportedVerb(method, resp, "GET"))
                            resp.Populate(200, null, new Dictionary<string, string> { { "message", "Hello from the Northwind Driver & Support Assistant" } });
                        break;

                    case "detect/getproductsanddownloads":
                        if (IsSupportedVerb(method, resp, "GET"))
                        {
                            // Both query parameters must be present, or the call gets 400 and no
                            // session is created.
                            if (method.Parameters.ContainsKey("language") && method.Parameters.ContainsKey("country"))
                            {
                                Session session = null;
                                SessionsContainer container = SessionsContainer.GetInstance();

                                try
                                {
                                    // Resolves the user language from the two path values before
                                    // any session exists, so a failure here leaves session null
                                    // and nothing to clean up.
                                    UserLanguage l = DsaApp.Localization.GetUserLanguageFromUriPath(method.Parameters["language"], method.Parameters["country"]);
                                    // The new session is registered in the shared
                                    // SessionsContainer; its Id is what later download, install
                                    // and report calls send back as sessionId.
                                    session = container.AddNewSession(l);

                                    Download d = new Download();
                                    d.ResolveDownloadDirectory(session.Id);

                                    Detect detect = new Detect();
                                    resp.Populate(200, null, detect.GetProductsAndDownloads(l, session));
                                }
                                catch
                                {
                                    // If any step after AddNewSession throws, the half-built
                                    // session is removed from the container so it does not linger.
                                    // The bare throw keeps the original stack trace and lets the
                                    // catch blocks below produce the response.
                                    if (session != null && container.Sessions.ContainsKey(session.Id))
                                        container.Sessions.Remove(session.Id);
                                    throw;
                                }
                            }
                            else
                                resp.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} called without language and/or country");
                        }
                        break;

                    case "download":
                        if (IsSupportedVerb(method, resp, "POST"))
                        {
                            if (method.Parameters.ContainsKey(ApiMethod.RequestBodyKey))
                            {
                                // The POST body is parsed as untyped JSON; it must carry sessionId
                                // and an ids array. Missing or unconvertible fields throw at the
                                // dynamic access or cast, and the catch blocks below map that to
                                // 400 or 500 by exception type.
                                dynamic args = JsonConvert.DeserializeObject(method.Parameters[ApiMethod.RequestBodyKey]);
                                Download d   = new Download();
                                resp.Populate(200, null, d.Start((ulong)args.sessionId, args.ids.ToObject<List<int>>()));
                            }
                            else
                                resp.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} called with no data");
                        }
                        break;

                    case "download/progress":
                        if (IsSupportedVerb(method, resp, "GET"))
                        {
                            if (method.Parameters.ContainsKey("sessionid"))
                            {
                                // The session id comes from the query string here, not from a
                                // body, because this is a GET; a value that is not an unsigned
                                // integer, such as -1, gives 400.
                                if (ulong.TryParse(method.Parameters["sessionid"], out ulong sessionId))
                                {
                                    Download d = new Download();
                                    resp.Populate(200, null, d.GetProgress(sessionId));
                                }
                                else
                                {
                                    // Same result as the Populate calls used elsewhere for bad
                                    // input: status 400 with no data set.
                                    resp.StatusCode = 400;
                                    resp.Message    = $"Dispatcher.V1Dispatch: {method.Method} called with invalid data";
                                }
                            }
                            else
                                resp.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} called without sessionid");
                        }
                        break;

                    case "download/pause":
                        if (IsSupportedVerb(method, resp, "POST"))
                        {
                            if (method.Parameters.ContainsKey(ApiMethod.RequestBodyKey))
                            {
                                // Pause, resume, cancel and retry share one body shape: a
                                // sessionId and a single item id, not a list.
                                dynamic args = JsonConvert.DeserializeObject(method.Parameters[ApiMethod.RequestBodyKey]);
                                Download d = new Download();
                                resp.Populate(200, null, d.Pause((ulong)args.sessionId, (int)args.id));
                            }
                            else
                                resp.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} called with no data");
                        }
                        break;

                    case "download/resume":
                        if (IsSupportedVerb(method, resp, "POST"))
                        {
                            if (method.Parameters.ContainsKey(ApiMethod.RequestBodyKey))
                            {
                                dynamic args = JsonConvert.DeserializeObject(method.Parameters[ApiMethod.RequestBodyKey]);
                                Download d = new Download();
                                resp.Populate(200, null, d.Resume((ulong)args.sessionId, (int)args.id));
                            }
                            else
                                resp.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} called with no data");
                        }
                        break;

                    case "download/cancel":
                        if (IsSupportedVerb(method, resp, "POST"))
                        {
                            if (method.Parameters.ContainsKey(ApiMethod.RequestBodyKey))
                            {
                                dynamic args = JsonConvert.DeserializeObject(method.Parameters[ApiMethod.RequestBodyKey]);
                                Download d = new Download();
                                resp.Populate(200, null, d.Cancel((ulong)args.sessionId, (int)args.id));
                            }
                            else
                                resp.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} called with no data");
                        }
                        break;

                    case "download/retry":
                        if (IsSupportedVerb(method, resp, "POST"))
                        {
                            if (method.Parameters.ContainsKey(ApiMethod.RequestBodyKey))
                            {
                                dynamic args = JsonConvert.DeserializeObject(method.Parameters[ApiMethod.RequestBodyKey]);
                                Download d = new Download();
                                resp.Populate(200, null, d.Retry((ulong)args.sessionId, (int)args.id));
                            }
                            else
                                resp.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} called with no data");
                        }
                        break;

                    // Takes no input; the worker's result is returned as data.
                    case "selfupdate/islatest":
                        if (IsSupportedVerb(method, resp, "GET"))
                        {
                            SelfUpdate u = new SelfUpdate();
                            resp.Populate(200, null, u.IsLatest());
                        }
                        break;

                    case "selfupdate/update":
                        // Accepts PUT or POST. For a POST, the PUT check fails first and writes a
                        // 405 into resp, then the POST check passes, so the outcome relies on the
                        // Populate below setting the status to 200 again.
                        if (IsSupportedVerb(method, resp, "PUT") || IsSupportedVerb(method, resp, "POST"))
                        {
                            SelfUpdate u = new SelfUpdate();
                            resp.Populate(200, null, u.Update());
                        }
                        break;

                    case "install":
                        if (IsSupportedVerb(method, resp, "POST"))
                        {
                            if (method.Parameters.ContainsKey(ApiMethod.RequestBodyKey))
                            {
                                // Same body shape as download: sessionId plus an ids array.
                                dynamic args = JsonConvert.DeserializeObject(method.Parameters[ApiMethod.RequestBodyKey]);
                                Install i    = new Install();
                                resp.Populate(200, null, i.Start((ulong)args.sessionId, args.ids.ToObject<List<int>>()));
                            }
                            else
                                resp.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} called with no data");
                        }
                        break;

                    case "install/progress":
                        if (IsSupportedVerb(method, resp, "GET"))
                        {
                            if (method.Parameters.ContainsKey("sessionid"))
                            {
                                // Mirrors download/progress: the id comes from the query string
                                // and must parse as ulong.
                                if (ulong.TryParse(method.Parameters["sessionid"], out ulong sessionId))
                                {
                                    Install i = new Install();
                                    resp.Populate(200, null, i.GetProgress(sessionId));
                                }
                                else
                                    resp.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} called with invalid data");
                            }
                            else
                                resp.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} called without sessionid");
                        }
                        break;

                    case "install/cancel":
                        if (IsSupportedVerb(method, resp, "POST"))
                        {
                            if (method.Parameters.ContainsKey(ApiMethod.RequestBodyKey))
                            {
                                // Takes a single item id, matching the download control calls.
                                dynamic args = JsonConvert.DeserializeObject(method.Parameters[ApiMethod.RequestBodyKey]);
                                Install i  = new Install();
                                resp.Populate(200, null, i.Cancel((ulong)args.sessionId, (int)args.id));
                            }
                            else
                                resp.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} called with no data");
                        }
                        break;

                    case "report/save":
                        if (IsSupportedVerb(method, resp, "POST"))
                        {
                            if (method.Parameters.ContainsKey(ApiMethod.RequestBodyKey))
                            {
                                // Only sessionId is read from the body; the report for that
                                // session is returned as data.
                                dynamic args = JsonConvert.DeserializeObject(method.Parameters[ApiMethod.RequestBodyKey]);
                                Report r   = new Report();
                                resp.Populate( 200, string.Empty, r.ReportHtml((ulong)args.sessionId));
                            }
                            else
                                resp.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} called with no data");
                        }
                        break;

                    default:
                        // An unrecognised method path is answered with 500 rather than 404, once
                        // the verb has passed the global check.
                        resp.Populate(500, $"Dispatcher.V1Dispatch: {method.Method} not implemented");
                        break;
                }
            }
            catch(ArgumentException a)
            {
                // This handler must stay ahead of the general Exception handler, because C# does
                // not allow a catch of a derived type after one for its base type. Argument errors
                // from the workers are treated as bad client input and get 400.
                resp.Populate(400, $"Dispatcher.V1Dispatch: {method.Method} called with {a.Message}");
            }
            catch(Exception e)
            {
                // Any other failure gets 500, with the full exception text in the message.
                resp.Populate(500, $"Dispatch.V1Dispatch: {method.Method} failed: {e}");
            }

            return resp;
        }

        /// <summary>
        /// Writes a 405 into response when the verb differs, so callers only need to test the
        /// return value and break. The comparison is exact and case-sensitive, like the check on
        /// the global list.
        /// </summary>
        private static bool IsSupportedVerb(ApiMethod method, ApiResponse response, string verb)
        {
            if (method.HttpMethod != verb)
            {
                response.Populate(405, $"Dispatcher.V1Dispatch: {method.Method} does not support {method.HttpMethod}");
                return false;
            }

            return true;
        }
    }
}
