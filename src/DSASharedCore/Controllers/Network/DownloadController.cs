/*
 * Fetches content over HTTP through one shared singleton, using two process-wide HttpClient
 * instances built once in the static constructor: one whose handler can send the default network
 * credentials and one that does not. Each public download first checks the URI with
 * SecurityController, tries the credentialed client, records a telemetry event on any failure, and
 * then retries once with the plain client. Streamed bodies are checked against Content-Length, an
 * optional expected size and an optional MD5 hex hash before they are returned or left on disk.
 * The XML and text wrappers can be fed from a test data folder in non-production builds and copy
 * each fetched body into the log directory.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using DSASharedCore.Interfaces;
using DSASharedCore.Helpers;
using DSASharedCore.Models;

namespace DSASharedCore.Controllers.Network
{
	public class DownloadController : LoggingBaseClass
	{
		/// <summary>
		/// Eagerly created sole instance; the private constructor below stops any other from being
		/// made.
		/// </summary>
		private static readonly DownloadController _instance = new DownloadController();
		public static DownloadController GetInstance()
		{
			return _instance;
		}

		private DownloadController()
		{
		}

		/// <summary>
		/// Per-request timeout in milliseconds applied to both HttpClient instances: 100 * 1000 =
		/// 100 seconds.
		/// </summary>
		public const int RESPONSE_TIMEOUT = 100 * 1000;
		private static string _dsaUserAgent;

		public static string DsaUserAgent
		{
			get { return _dsaUserAgent; }
			// The string form is overwritten, but each set adds another product token to both
			// clients' default User-Agent headers; e.g. setting "1.0" stores "DSA 1.0" and adds
			// DSA/1.0.
			set {
				_dsaUserAgent = "DSA " + value;
				_httpClientNoCredentials.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("DSA", value));
				_httpClientDefaultCredentials.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("DSA", value));
			}
		}

		/// <summary>
		/// Uses the string built by the DsaUserAgent setter, which is null until that setter has
		/// run.
		/// </summary>
		public static void AddUserAgentToHttpWebRequest(HttpWebRequest httpWebRequest)
		{
			httpWebRequest.UserAgent = DsaUserAgent;
		}

		/// <summary>
		/// Both clients are shared by every call for the life of the process.
		/// </summary>
		private static readonly HttpClient _httpClientDefaultCredentials;
		private static readonly HttpClient _httpClientNoCredentials;

		private static readonly FileHelper _fileHelper;

		/// <summary>
		/// Forwards to the shared static FileHelper, so setting it on the singleton affects the
		/// file safety check of every DownloadToFile call.
		/// </summary>
		public IFileSystem FileSystem
		{
			set { _fileHelper.FileSystem = value; }
		}

		/// <summary>
		/// Runs once before first use: sets process-wide ServicePointManager state, then builds the
		/// two clients and the file helper.
		/// </summary>
		static DownloadController()
		{
			ServicePointManager.ServerCertificateValidationCallback = RemoteServerCertificateValidationCallback;
			// TLS 1.2 is forced only when the helper reports that framework version; otherwise the
			// process default protocols stay in place.
			if (Common.IsDotNet462Installed())
			{
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
			}

			// Both handlers share the same default proxy object, so the credentials assigned to it
			// apply to both clients.
			HttpClientHandler localHandler = new HttpClientHandler();
			System.Net.IWebProxy localProxy = WebRequest.DefaultWebProxy;
			if (localProxy != null)
			{
				localProxy.Credentials = CredentialCache.DefaultCredentials;
				localHandler.Proxy = localProxy;
				localHandler.UseProxy = true;
			}
			_httpClientNoCredentials = new HttpClient(localHandler)
				{Timeout = TimeSpan.FromMilliseconds(RESPONSE_TIMEOUT)};

			HttpClientHandler defaultHandler = new HttpClientHandler();
			if (localProxy != null)
			{
				localProxy.Credentials = CredentialCache.DefaultCredentials;
				defaultHandler.Proxy = localProxy;
				defaultHandler.UseProxy = true;
				// Only when a proxy exists does this handler also send the logged-on user's
				// credentials to servers, which is what separates the two clients.
				defaultHandler.Credentials = CredentialCache.DefaultNetworkCredentials;
			}
			_httpClientDefaultCredentials = new HttpClient(defaultHandler)
				{Timeout = TimeSpan.FromMilliseconds(RESPONSE_TIMEOUT)};

			_fileHelper = new FileHelper();
		}

		/// <summary>
		/// Subfolder of the log directory searched by TryGetDataFromTestCache for files named like
		/// the downloaded resource.
		/// </summary>
		private const string TEST_DATA_FOLDER_NAME = @"Test Data\";

		// Windows GUID for the Downloads Folder
		private static Guid _folderDownloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");

		/// <summary>
		/// Shell API that resolves a known-folder GUID to a path in a buffer the caller must free.
		/// </summary>
		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		static extern int SHGetKnownFolderPath(ref Guid id, UInt32 flags, IntPtr token, out IntPtr path);

		/// <summary>
		/// A non-blank caller path is returned as given; null, empty or whitespace falls back to
		/// the user's Downloads folder.
		/// </summary>
		public static string GetDownloadDirectory(string path)
		{
			if (!string.IsNullOrWhiteSpace(path))
			{
				return path;
			}
			return GetUsersDownloadDirectory();
		}

		public static string GetUsersDownloadDirectory()
		{
			string downloadLocation;
			// HRESULT 0 means pPath holds a Unicode path string; any other value takes the
			// fallback branch.
			int hr = SHGetKnownFolderPath(ref _folderDownloads, 0, IntPtr.Zero, out IntPtr pPath);
			if (hr == 0)
			{
				downloadLocation = Marshal.PtrToStringUni(pPath);
			}
			else
			{
				Win32Exception osEx = new Win32Exception();
				DsaSharedCore.Logging.TraceError(
					$"SHGetKnownFolderPath failed with HRESULT {hr}. Error Id: {osEx.NativeErrorCode} Message: {osEx.Message}", 
					null, "", "GetUsersDownloadDirectory");
				// Fallback is a Downloads folder under the default logging directory, created if
				// absent so callers can write to it at once.
				downloadLocation = Path.Combine(DsaSharedCore.Logging.GetDefaultLoggingDirectory(), "Downloads");
				Directory.CreateDirectory(downloadLocation);
			}
			// Runs on both branches to release the shell buffer after its text has been copied
			// into a managed string.
			Marshal.FreeCoTaskMem(pPath);
			return downloadLocation;
		}

		/// <summary>
		/// Returns a parsed document from the test cache when one exists; otherwise downloads the
		/// body with no size or hash check, saves a copy under the derived local name and parses
		/// it. HTTP errors are rewrapped as HttpRequestException with the URI in the message;
		/// anything else becomes a plain Exception carrying the URI.
		/// </summary>
		public async Task<XmlDocument> DownloadXml(Uri contentUri)
		{
			TraceMethodStart($"contentUri: {contentUri}", "DownloadXml");
			Stream content = null;
			try
			{
				// The name is derived first so the same value both keys the test cache and names
				// the saved log copy.
				string localFilename = LocalXmlFilenameFromUri(contentUri);
				string testFileXml = TryGetDataFromTestCache(localFilename);
				if (null != testFileXml)
				{
					XmlDocument testDoc = new XmlDocument();
					testDoc.LoadXml(testFileXml);
					TraceMethodEnd("", "DownloadXml");
					return testDoc;
				}

			    // A fresh CancellationToken is never cancelled, and size 0 with a null hash turns
			    // off the size and hash checks in SaveUriContentsToStream.
			    content = await DownloadToStream(contentUri, 0, null, new CancellationToken());
				string contentXml;
				using (StreamReader reader = new StreamReader(content))
				{
					contentXml = reader.ReadToEnd();
					try
					{
						// Saving the copy is best effort: a failure is logged as a warning and the
						// result is still returned.
						DsaSharedCore.Logging.SaveLogFile(contentXml, localFilename);
					}
					catch (Exception srloexc)
					{
						DsaSharedCore.Logging.TraceWarning($"Failed to save {localFilename}", srloexc, GetType(), "", "DownloadXml");
					}
				}
				XmlDocument document = new XmlDocument();
				document.LoadXml(contentXml);
				TraceMethodEnd("", "DownloadXml");
				return document;
			}
			catch (HttpRequestException hrex)
			{
				// Kept as HttpRequestException so callers can still tell network failures apart;
				// the original becomes the inner exception.
				throw new HttpRequestException($"Failed to load {contentUri}: {hrex.Message}", hrex);
			}
			catch (Exception ex)
			{
				throw new Exception($"Failed to load {contentUri}", ex);
			}
			finally
			{
				// Disposes the downloaded stream even when reading or parsing throws.
				content?.Dispose();
			}
		}

		/// <summary>
		/// Same flow as DownloadXml, but the body is returned as raw text and the local name gets
		/// .json when it has no extension.
		/// </summary>
		public async Task<string> Download(Uri contentUri)
		{
			TraceMethodStart($"contentUri: {contentUri}", "Download");
			Stream content = null;
			try
			{
				string localFilename = LocalJsonFilenameFromUri(contentUri);
				string testFileJson = TryGetDataFromTestCache(localFilename);
				if (null != testFileJson)
				{
					TraceMethodEnd("", "Download");
					return testFileJson;
				}

			    content = await DownloadToStream(contentUri, 0, null, new CancellationToken());
				string contentJson;
				using (StreamReader reader = new StreamReader(content))
				{
					contentJson = reader.ReadToEnd();
					try
					{
						DsaSharedCore.Logging.SaveLogFile(contentJson, localFilename);
					}
					catch (Exception srloexc)
					{
						DsaSharedCore.Logging.TraceWarning($"Failed to save {localFilename}", srloexc, GetType(), "", "Download");
					}
				}
				TraceMethodEnd("", "Download");
				return contentJson;
			}
			catch (HttpRequestException hrex)
			{
				throw new HttpRequestException($"Failed to load {contentUri}: {hrex.Message}", hrex);
			}
			catch (Exception ex)
			{
				throw new Exception($"Failed to load {contentUri}", ex);
			}
			finally
			{
				content?.Dispose();
			}
		}

		/// <summary>
		/// Checks the URI and target path before any network I/O, then writes the body to filename,
		/// verifying Content-Length, the optional expectedSize (0 skips it) and the optional hash.
		/// </summary>
		public async Task DownloadToFile(Uri uri, string filename, long expectedSize, string expectedHash, CancellationToken cancellationToken)
		{
			if (!SecurityController.ValidateUri(uri))
			{
				throw new Exception($"Invalid URL: {uri}");
			}
			// Anything other than SafeFile, as judged by the shared FileHelper, stops the download
			// before the file is created.
			if (_fileHelper.IsFileSafe(filename) != FileHelper.PathSafetyEnum.SafeFile)
			{
				throw new Exception($"{filename} is not safe");
			}

			try
			{
                // First attempt uses the credentialed client; success returns here so the fallback
                // below never runs.
                await SaveUriContentsToFile(_httpClientDefaultCredentials, uri, filename, expectedSize, expectedHash, cancellationToken);
				return;
			}
			catch (Exception ex)
			{
				// Any failure of the first attempt, including a size or hash mismatch, is only
				// recorded in telemetry; the same request is then repeated.
				DsaSharedCore.Telemetry.RecordSingleEvent(TelemetrySession.HandledException, TelemetryEvent.HandledException, new System.Collections.Generic.Dictionary<TelemetryEventDetail, BaseDetailValue>
				{
					{ TelemetryEventDetail.HandledExceptionKind, new TelemetryHandledExceptionKind(TelemetryHandledExceptionKindEnum.DefaultNetworkCredentialFailed) },
					{ TelemetryEventDetail.ExceptionType, new TelemetryStringValue(ex.GetType().ToString()) }
				});
			}
			// Second and last attempt with the client that sends no user credentials; its
			// exceptions reach the caller.
			await SaveUriContentsToFile(_httpClientNoCredentials, uri, filename, expectedSize, expectedHash, cancellationToken);
		}

		/// <summary>
		/// Returns the whole body in a MemoryStream positioned at 0, or null when cancellation is
		/// seen mid-read; same credentialed-then-plain retry as DownloadToFile, without a file
		/// safety check.
		/// </summary>
		public async Task<Stream> DownloadToStream(Uri uri, long expectedSize, string expectedHash, CancellationToken cancellationToken)
		{
			if (!SecurityController.ValidateUri(uri))
			{
				throw new Exception($"Invalid URL: {uri}");
			}

			Stream content;
			try
			{
				content = await SaveUriContentsToStream(_httpClientDefaultCredentials, uri, expectedSize, expectedHash, cancellationToken);
				return content;
			}
			catch (Exception ex)
			{
				DsaSharedCore.Telemetry.RecordSingleEvent(TelemetrySession.HandledException, TelemetryEvent.HandledException, new System.Collections.Generic.Dictionary<TelemetryEventDetail, BaseDetailValue>
				{
					{ TelemetryEventDetail.HandledExceptionKind, new TelemetryHandledExceptionKind(TelemetryHandledExceptionKindEnum.DefaultNetworkCredentialFailed) },
					{ TelemetryEventDetail.ExceptionType, new TelemetryStringValue(ex.GetType().ToString()) }
				});
			}
			content = await SaveUriContentsToStream(_httpClientNoCredentials, uri, expectedSize, expectedHash, cancellationToken);
			return content;
		}

		/// <summary>
		/// Streams the response to filename through an 8 MiB in-memory buffer, then checks byte
		/// count and optional hash; the file is deleted on cancellation or mismatch so no partial
		/// or unverified file is left.
		/// </summary>
		private static async Task SaveUriContentsToFile(HttpClient httpClient, Uri uri, string filename, long expectedSize, string expectedHash, CancellationToken cancellationToken)
		{
			// Fail fast after checking certificates etc
			using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri))
			{
				// ResponseHeadersRead returns once headers arrive, so status and Content-Length
				// are checked before any body bytes are read.
				using (HttpResponseMessage response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
				{
					if (!response.IsSuccessStatusCode)
					{
						throw new Exception($"Request failed: {response.StatusCode} {response.ReasonPhrase}");
					}
					// A length is required because the read loop stops once Content-Length bytes
					// have arrived and the final check compares against it.
					if (!response.Content.Headers.ContentLength.HasValue)
					{
						throw new Exception($"Request doesn't have content length");
					}
					long actualFileSize = response.Content.Headers.ContentLength.Value;
					// An expectedSize of 0 means the caller does not know the size; e.g. expected
					// 1000 with Content-Length 999 fails here before any file is opened.
					if (expectedSize != 0 && expectedSize != actualFileSize)
					{
						throw new Exception($"Sizes don't match: expected size {expectedSize} != Content-Length {actualFileSize}");
					}

					bool isCancelled = false;

					// Use MemoryStream to cache progress before creating file, better utilization of available network bandwidth
					using (MemoryStream fileCache = new MemoryStream(8388608))
					{
						using (Stream contentStream = await response.Content.ReadAsStreamAsync())
						{
							// FileMode.Create truncates an existing file and FileShare.None keeps
							// others out until it is closed.
							using (FileStream fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
							{
								int cacheIdx = 0;
								byte[] buffer = new byte[4096];
								long actualDownloadSize = 0;
								do
								{
									int currBytes = contentStream.Read(buffer, 0, buffer.Length);
									if (currBytes == 0)
									{
										break;
									}
									// Flushes when the next chunk would overflow the 8388608-byte
									// capacity; e.g. cacheIdx 8386000 plus a 4096-byte read gives
									// 8390096, so 8386000 bytes go to disk and writing restarts at
									// 0. cacheIdx, not the stream length, marks the current bytes,
									// because Seek does not shrink the MemoryStream.
									if (fileCache.Capacity < cacheIdx + currBytes)
									{
										fileStream.Write(fileCache.ToArray(), 0, cacheIdx);
										fileCache.Seek(0, SeekOrigin.Begin);
										cacheIdx = 0;
									}
									fileCache.Write(buffer, 0, currBytes);
									cacheIdx += currBytes;
									actualDownloadSize += currBytes;
									Array.Clear(buffer, 0, buffer.Length);  // Security: scrub content
									// Cancellation is polled after each chunk, so at most one more
									// read completes after the token fires.
									if (cancellationToken.IsCancellationRequested)
									{
										isCancelled = true;
										break;
									}
								} while (actualFileSize > actualDownloadSize);
								// Writes whatever is still buffered after the loop, including data
								// read before a cancellation.
								if (cacheIdx != 0)
								{
									fileStream.Write(fileCache.ToArray(), 0, cacheIdx);
									fileCache.Seek(0, SeekOrigin.Begin);
								}
								fileStream.Close();
								// Cancellation returns without an exception after removing the
								// partly written file.
								if (isCancelled)
								{
									try
									{
										File.Delete(filename);
									}
									catch
									{
										// no worries
									}
									return;
								}
								// A short body, e.g. the server closing after 500 of 1000
								// announced bytes, makes Read return 0, leaves the loop early and
								// lands here.
								if (actualFileSize != actualDownloadSize)
								{
									try
									{
										File.Delete(filename);
									}
									catch
									{
										// no worries
									}
									throw new Exception($"Sizes don't match: Content-Length {actualFileSize} != bytes downloaded {actualDownloadSize}");
								}
								// The hash is computed from the closed file on disk and compared
								// as an exact string, so expectedHash must be lowercase hex as
								// produced by SecurityController.ComputeHash.
								if (!string.IsNullOrWhiteSpace(expectedHash))
								{
									string actualHash = SecurityController.CalculateFileHash(filename);
									if (actualHash != expectedHash)
									{
										try
										{
											File.Delete(filename);
										}
										catch
										{
											// no worries
										}
										throw new Exception("Hashes don't match: expected hash " + expectedHash + " != downloaded hash " + actualHash + ".");
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Same checks as SaveUriContentsToFile, but the body is gathered in a MemoryStream that
		/// the caller then owns and must dispose; nothing is written to disk.
		/// </summary>
		private static async Task<Stream> SaveUriContentsToStream(HttpClient httpClient, Uri uri, long expectedSize, string expectedHash, CancellationToken cancellationToken)
		{
			// Fail fast after checking certificates etc
			using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, uri))
			{
				using (HttpResponseMessage response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
				{
					if (!response.IsSuccessStatusCode)
					{
						throw new Exception($"Request failed: {response.StatusCode} {response.ReasonPhrase}");
					}
					if (!response.Content.Headers.ContentLength.HasValue)
					{
						throw new Exception($"Request doesn't have content length");
					}
					long actualFileSize = response.Content.Headers.ContentLength.Value;
					if (expectedSize != 0 && expectedSize != actualFileSize)
					{
						throw new Exception($"Sizes don't match: expected size {expectedSize} != Content-Length {actualFileSize}");
					}

					bool isCancelled = false;
					// Pre-sized to Content-Length so the buffer does not regrow while reading.
					MemoryStream contentStream = new MemoryStream((int) actualFileSize);
					using (Stream responseContent = await response.Content.ReadAsStreamAsync())
					{
						byte[] buffer = new byte[4096];
						long actualDownloadSize = 0;
						do
						{
							int currBytes = responseContent.Read(buffer, 0, buffer.Length);
							if (currBytes == 0)
							{
								break;
							}
							contentStream.Write(buffer, 0, currBytes);
							actualDownloadSize += currBytes;
							Array.Clear(buffer, 0, buffer.Length);  // Security: scrub content
							if (cancellationToken.IsCancellationRequested)
							{
								isCancelled = true;
								break;
							}
						} while (actualFileSize > actualDownloadSize);
						// Rewound before the checks so the hash, or the caller, reads from the
						// first byte.
						contentStream.Seek(0, SeekOrigin.Begin);
						if (isCancelled)
						{
							// Cancellation yields null instead of throwing; the buffered bytes are
							// dropped.
							return null;
						}
						if (actualFileSize != actualDownloadSize)
						{
							throw new Exception($"Sizes don't match: Content-Length {actualFileSize} != bytes downloaded {actualDownloadSize}");
						}
						if (!string.IsNullOrWhiteSpace(expectedHash))
						{
							// ComputeHash reads to the end of the stream, hence the second rewind
							// before returning it.
							string actualHash = SecurityController.ComputeHash(contentStream);
							if (actualHash != expectedHash)
							{
								throw new Exception("Hashes don't match: expected hash " + expectedHash + " != downloaded hash " + actualHash + ".");
							}
							contentStream.Seek(0, SeekOrigin.Begin);
						}
						return contentStream;
					}
				}
			}
		}

		/// <summary>
		/// Takes the last path part, e.g. /feeds/list.xml gives list.xml and /feeds/list gives
		/// list.xml; a blank result falls back to the last segment, then to a random name.
		/// </summary>
		private static string LocalXmlFilenameFromUri(Uri uri)
		{
			string localFilename = Path.GetFileName(uri.AbsolutePath);
			if (string.IsNullOrWhiteSpace(localFilename))
			{
				// Reached for paths ending in a slash: for /feeds/data/ the last segment is
				// "data/", which strips to data; for a bare root "/" strips to empty.
				localFilename = uri.Segments[uri.Segments.Length - 1]?.Replace("/", "").Replace(@"\", "");
			}
			if (string.IsNullOrWhiteSpace(localFilename))
			{
				// Path.GetRandomFileName already returns a name with a dot and extension, so no
				// .xml is added to it.
				localFilename = Path.GetRandomFileName();
			}
			if (!Path.HasExtension(localFilename))
			{
				localFilename += ".xml";
			}
			return localFilename;
		}

		/// <summary>
		/// Mirrors LocalXmlFilenameFromUri except that names without an extension get .json.
		/// </summary>
		private static string LocalJsonFilenameFromUri(Uri uri)
		{
			string localFilename = Path.GetFileName(uri.AbsolutePath);
			if (string.IsNullOrWhiteSpace(localFilename))
			{
				localFilename = uri.Segments[uri.Segments.Length - 1]?.Replace("/", "").Replace(@"\", "");
			}
			if (string.IsNullOrWhiteSpace(localFilename))
			{
				localFilename = Path.GetRandomFileName();
			}
			if (!Path.HasExtension(localFilename))
			{
				localFilename += ".json";
			}
			return localFilename;
		}

		/// <summary>
		/// Returns the text of a same-named file in the test data folder, or null when the build is
		/// production, the file is absent or reading fails, so the caller goes to the network.
		/// </summary>
		private string TryGetDataFromTestCache(string localFileName)
		{
			// Production builds skip the lookup, so test files never replace real downloads there.
			if (Common.IsProdBuild())
			{
				return null;
			}

			TraceMethodStart($"localFileName: {localFileName}", "TryGetDataFromTestCache");
			try
			{
				string testFileName = Path.Combine(DsaSharedCore.Logging.LogDirectory,
                    Path.Combine(TEST_DATA_FOLDER_NAME, localFileName));
				if (File.Exists(testFileName))
				{
					DsaSharedCore.Logging.TraceInformation($"Test data file {testFileName} replaces {localFileName}.", GetType(), "", "TryGetDataFromTestCache");
					TraceMethodEnd("", "TryGetDataFromTestCache");
					return File.ReadAllText(testFileName);
				}
				DsaSharedCore.Logging.TraceInformation($"Test data file {testFileName} not found.", GetType(), "", "TryGetDataFromTestCache");
			}
			catch (Exception ex)
			{
				// Errors are logged and swallowed; the null below sends the caller on to a real
				// download.
				DsaSharedCore.Logging.TraceError(ex, GetType(), "", "TryGetDataFromTestCache");
			}
			TraceMethodEnd("", "TryGetDataFromTestCache");
			return null;
		}

		/// <summary>
		/// Accepts a certificate with no policy errors, and in non-production builds one with
		/// exactly one of the three listed errors. The flags are matched as a whole value, so
		/// NameMismatch (2) together with ChainErrors (4) gives 6, matches no case and is rejected
		/// in every build.
		/// </summary>
		private static bool RemoteServerCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			bool isValid = false;
			switch (sslPolicyErrors)
			{
				case SslPolicyErrors.None:
					isValid = true;
					break;
				case SslPolicyErrors.RemoteCertificateNotAvailable:
				case SslPolicyErrors.RemoteCertificateNameMismatch:
				case SslPolicyErrors.RemoteCertificateChainErrors:
					isValid = !Common.IsProdBuild();
					break;
			}
			if (!isValid)
			{
				string hostname = string.Empty;
				// The sender's type decides where the host name comes from; for any other sender
				// the logged and recorded host stays empty.
				if (sender is string)
				{
					hostname = (string)sender;
				}
				else if (sender is HttpWebRequest)
				{
					hostname = ((HttpWebRequest)sender).RequestUri.Host;
				}
				DsaSharedCore.Logging.TraceWarning($"Server certificate validation failed for {hostname}", typeof(DownloadController), "", "RemoteServerCertificateValidationCallback");

				DsaSharedCore.Telemetry.RecordSingleEvent(TelemetrySession.InvalidCertificate, TelemetryEvent.InvalidCertificate, TelemetryEventDetail.Hostname,
					new TelemetryStringValue(hostname));
			}
			return isValid;
		}
	}
}
