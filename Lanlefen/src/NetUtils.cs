/*
 * Turns the asynchronous WebClient and WebRequest calls into blocking calls that can be cancelled.
 * Each transfer helper hooks a completion handler, starts the operation, then blocks on an
 * AutoResetEvent until the handler sets it. The handler leaves its result and any error in
 * captured locals, and the calling thread rethrows that error after the wait. Cancellation tokens
 * are wired in through Register, whose callback cancels the client or aborts the request so the
 * wait can end. The public methods add JSON conversion with DataContractJsonSerializer on top, and
 * the nested Ftp class deletes and lists remote files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using log4net;

namespace Lanlefen
{
	/// <summary>
	/// Utility methods for handling objects over a Net connection.
	/// </summary>
	[SharingCandidate(SharingCategory.Shared)]
	public static class NetUtils
	{
		/// <summary>
		/// Returns null in two cases: the token was already cancelled so nothing was downloaded, or
		/// the JSON read back as an object that is not a T. Download and parse errors propagate as
		/// exceptions.
		/// </summary>
		public static T GetObjectFromRemoteJson<T>(Uri source, ICredentials credentials, CancellationToken cancellationToken)
			where T : class
		{
			T result = null;

			Logger.Debug($"Download and deserialize {source}");
			using (var webClient = new WebClient())
			{
				// Credentials must be set before the transfer starts, because the helper starts
				// the request immediately.
				webClient.Credentials = credentials;

				var downloadData = DownloadData(webClient, source, cancellationToken);

				// DownloadData gives null only when the token was cancelled before the download
				// started.
				if (downloadData != null)
				{
					result = JsonToObject<T>(downloadData);
				}
			}

			return result;
		}

		/// <summary>
		/// WebClient.UploadData without a method uses POST for HTTP and STOR for FTP. The server's
		/// reply is returned as text, or null if the token was already cancelled.
		/// </summary>
		public static string SerializeJsonAndUpload<T>(T obj, Uri destination, ICredentials credentials, CancellationToken cancellationToken)
		{
			Logger.Debug($"Serialize and upload: {destination}");
			var data = ObjectToJson(obj);

			using (var webClient = new WebClient())
			{
				webClient.Credentials = credentials;

				var reply = UploadData(webClient, destination, cancellationToken, data);

				return DecodeResponse(reply);
			}
		}

		/// <summary>
		/// The source is a local file path that WebClient reads and sends. The server reply is
		/// decoded as with SerializeJsonAndUpload.
		/// </summary>
		public static string Upload(string source, Uri destination, ICredentials credentials, CancellationToken cancellationToken)
		{
			Logger.Debug($"Uploading {source} to: {destination}");
			using (var webClient = new WebClient())
			{
				webClient.Credentials = credentials;

				var reply = UploadFile(webClient, destination, source, cancellationToken);

				return DecodeResponse(reply);
			}
		}

		public static bool DoesRemoteFileExist(Uri destination, ICredentials credentials, CancellationToken cancellationToken)
		{
			Logger.Debug($"Checking whether {destination} already exists.");
			using (var webClient = new WebClient())
			{
				webClient.Credentials = credentials;

				return ExistsFile(destination, cancellationToken, webClient);
			}
		}

		public static string MakeDirectoryUri(string uriString)
		{
			return uriString.TrimEnd('/', '\\') + "/";
		}

		/// <summary>
		/// Tries to open the resource and classifies the outcome. A 550 FTP reply, or any protocol
		/// error not from FTP, means the resource is missing. Other errors are rethrown. The
		/// handler runs on another thread and writes exists and exception before it sets the event,
		/// so the caller reads final values after WaitOne. If the token is already cancelled, no
		/// request is made and the method returns true.
		/// </summary>
		private static bool ExistsFile(Uri destination, CancellationToken cancellationToken, WebClient webClient)
		{
			var exists = true;
			Exception exception = null;
			using (var waitHandle = new AutoResetEvent(false))
			{
				webClient.OpenReadCompleted += delegate(object sender, OpenReadCompletedEventArgs args)
				{
					exception = args.Error;
					// Only the answer matters, so the opened stream is closed at once.
					if (args.Error == null) args.Result.Dispose();

					var webException = args.Error as WebException;
					// Only ProtocolError carries a server reply. Other FTP status codes keep the
					// exception, so the caller sees it rethrown.
					if (webException != null && webException.Status == WebExceptionStatus.ProtocolError)
					{
						var ftpWebResponse = webException.Response as FtpWebResponse;
						if (ftpWebResponse != null)
						{
							if (ftpWebResponse.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
							{
								Logger.Debug($"Received code {FtpStatusCode.ActionNotTakenFileUnavailable} - file does not exist.");
								exists = false;
								exception = null;
							}
						}
						else
						{
							Logger.Debug("Non-FTP protocol error received - assuming file does not exist.");
							exists = false;
							exception = null;
						}
					}
					// Setting the event must come last. The waiting thread reads exists and
					// exception as soon as it wakes.
					waitHandle.Set();
				};

				// The registration is disposed after the wait, so a later cancellation no longer
				// reaches this client. Register runs the callback at once if the token is already
				// cancelled.
				using (cancellationToken.Register(() => CancelAsync(webClient)))
				{
					// This check comes after Register so that a token cancelled in between still
					// fires the callback. An already-cancelled token skips the request entirely.
					if (!cancellationToken.IsCancellationRequested)
					{
						webClient.OpenReadAsync(destination);
						waitHandle.WaitOne();
					}
				}
			}

			// The error is rethrown on the calling thread, so callers can catch it like a
			// synchronous failure.
			if (exception != null)
			{
				Logger.Error("Opening failed with exception:", exception);
				throw exception;
			}

			return exists;
		}

		private static ILog Logger => LogManager.GetLogger("NetUtils");

		/// <summary>
		/// Uses default reader quotas. Malformed JSON makes ReadObject throw. A result of another
		/// type comes back as null through the "as" cast.
		/// </summary>
		private static T JsonToObject<T>(byte[] downloadData)
			where T : class
		{
			var serializer = new DataContractJsonSerializer(typeof(T));

			var readerQuotas = new XmlDictionaryReaderQuotas();
			var reader = JsonReaderWriterFactory.CreateJsonReader(downloadData, 0, downloadData.Length, readerQuotas);

			var obj = serializer.ReadObject(reader);

			Logger.Debug($"Object {(obj is T ? "sucessfully" : "could not be")} deserialized.");

			return obj as T;
		}

		/// <summary>
		/// The writer is created with ownsStream false so that disposing it leaves the MemoryStream
		/// open for ToArray. The last argument turns on indented output, and the text is encoded as
		/// UTF-8.
		/// </summary>
		private static byte[] ObjectToJson<T>(T obj)
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = JsonReaderWriterFactory.CreateJsonWriter(stream, Encoding.UTF8, false, true))
				{
					var serializer = new DataContractJsonSerializer(typeof(T));

					serializer.WriteObject(writer, obj);
					writer.Flush();
				}
				// ToArray runs after the writer block, once the flushed writer has pushed every
				// byte into the stream.
				var data = stream.ToArray();

				Logger.Debug("Finished serialization.");
				return data;
			}
		}

		/// <summary>
		/// Blocks until DownloadDataCompleted fires. Returns the bytes, throws the reported error,
		/// or returns null if the token was already cancelled.
		/// </summary>
		private static byte[] DownloadData(WebClient webClient, Uri source, CancellationToken cancellationToken)
		{
			using EventWaitHandle waitHandle = new AutoResetEvent(false);
			byte[] downloadData = null;
			Exception exception = null;

			// The handler is attached to the WebClient the caller passed in, and that client is
			// used for a single transfer.
			webClient.DownloadDataCompleted += delegate(object sender, DownloadDataCompletedEventArgs args)
			{
				if (args.Error == null)
				{
					downloadData = args.Result;
					Logger.Debug("Download complete.");
				}
				else
				{
					exception = args.Error;
					Logger.Error("Download failed. Exception:", exception);
				}
				// The event is set on both branches, so the waiting thread always wakes once the
				// operation completes or is cancelled.
				waitHandle.Set();
			};

			using (cancellationToken.Register(() => CancelAsync(webClient)))
			{
				if (!cancellationToken.IsCancellationRequested)
				{
					Logger.Debug($"Starting download from {source}");
					webClient.DownloadDataAsync(source);
					waitHandle.WaitOne();
				}
			}

			if (exception != null)
			{
				throw exception;
			}

			return downloadData;
		}

		/// <summary>
		/// Same wait pattern as DownloadData. The reply bytes from the server become the result.
		/// </summary>
		private static byte[] UploadData(WebClient webClient, Uri destination, CancellationToken cancellationToken, byte[] data)
		{
			byte[] reply = null;

			Exception exception;
			using (EventWaitHandle waitHandle = new AutoResetEvent(false))
			{
				exception = null;
				webClient.UploadDataCompleted += delegate(object sender, UploadDataCompletedEventArgs args)
				{
					if (args.Error == null)
					{
						reply = args.Result;
						Logger.Debug("Upload completed.");
					}
					else
					{
						exception = args.Error;
						Logger.Error("Upload failed. Exception: ", exception);
					}
					waitHandle.Set();
				};

				using (cancellationToken.Register(() => CancelAsync(webClient)))
				{
					if (!cancellationToken.IsCancellationRequested)
					{
						Logger.Debug($"Starting upload to {destination}");
						webClient.UploadDataAsync(destination, data);
						waitHandle.WaitOne();
					}
				}
			}

			if (exception != null)
			{
				throw exception;
			}

			return reply;
		}

		/// <summary>
		/// Same wait pattern as UploadData, but WebClient reads the request body from the local
		/// file named fileName.
		/// </summary>
		private static byte[] UploadFile(WebClient webClient, Uri destination, string fileName, CancellationToken cancellationToken)
		{
			byte[] reply = null;

			using EventWaitHandle waitHandle = new AutoResetEvent(false);
			Exception exception = null;
			webClient.UploadFileCompleted += delegate(object sender, UploadFileCompletedEventArgs args)
			{
				if (args.Error == null)
				{
					reply = args.Result;
					Logger.Debug("Upload completed.");
				}
				else
				{
					exception = args.Error;
					Logger.Error("Upload failed. Exception: ", exception);
				}
				waitHandle.Set();
			};

			using (cancellationToken.Register(() => CancelAsync(webClient)))
			{
				if (!cancellationToken.IsCancellationRequested)
				{
					Logger.Debug($"Starting upload to {destination}");
					webClient.UploadFileAsync(destination, fileName);
					waitHandle.WaitOne();
				}
			}

			if (exception != null)
			{
				throw exception;
			}

			return reply;
		}

		/// <summary>
		/// The reply is decoded with StreamReader's default UTF-8 detection. A transfer cancelled
		/// before it started has no reply and gives null.
		/// </summary>
		private static string DecodeResponse(byte[] reply)
		{
			if (reply == null) return null;
			using (var stream = new MemoryStream(reply))
			{
				using (var reader = new StreamReader(stream))
				{
					return reader.ReadToEnd();
				}
			}
		}

		/// <summary>
		/// Task.Run moves the cancel off the thread that triggered the token, so that thread does
		/// not wait on the client. When the token is already cancelled, that thread is the one
		/// calling Register.
		/// </summary>
		private static void CancelAsync(WebClient webClient)
		{
			Logger.Debug("Cancelling request.");
			Task.Run(() => webClient.CancelAsync());
		}

		/// <summary>
		/// Overload used by Ftp.List. It aborts the pending request, which completes its
		/// BeginGetResponse callback with an error.
		/// </summary>
		private static void CancelAsync(WebRequest webRequest)
		{
			Logger.Debug("Cancelling request.");
			Task.Run(() => webRequest.Abort());
		}

		public static bool IsHttp(Uri uri) => string.Equals(uri.Scheme, Uri.UriSchemeHttp) || string.Equals(uri.Scheme, Uri.UriSchemeHttps);

		/// <summary>
		/// FTP-only operations built on WebRequest, using the same blocking pattern with
		/// BeginGetResponse and a wait handle.
		/// </summary>
		public static class Ftp
		{
			/// <summary>
			/// Sends DELE for the file. A URI whose scheme is not ftp is ignored without an error.
			/// Server errors are captured in the callback and rethrown here.
			/// </summary>
			public static void Delete(Uri fileUri, ICredentials credentials, CancellationToken cancellationToken)
			{
				Logger.Debug($"Deleting file {fileUri}");

				if (fileUri.Scheme == Uri.UriSchemeFtp)
				{
					var webRequest = WebRequest.Create(fileUri);
					webRequest.Credentials = credentials;
					webRequest.Method = "DELE";

					Exception exception = null;
					using (var waitHandle = new AutoResetEvent(false))
					{
						AsyncCallback responseCallback = asyncResult =>
						                                 {
							                                 try
							                                 {
								                                 webRequest.EndGetResponse(asyncResult);
							                                 }
							                                 catch (Exception ex)
							                                 {
								                                 exception = ex;
							                                 }
							                                 finally
							                                 {
								                                 waitHandle.Set();
							                                 }
						                                 };

						// Unlike List, this aborts the request directly inside the token callback.
						using (cancellationToken.Register(() => webRequest.Abort()))
						{
							if (!cancellationToken.IsCancellationRequested)
							{
								webRequest.BeginGetResponse(responseCallback, null);
								waitHandle.WaitOne();
							}
						}
					}
					if (exception != null)
					{
						throw exception;
					}
				}
			}

			/// <summary>
			/// Sends NLST to the URI with one trailing slash forced on, and returns one entry per
			/// line of the reply. If the token was already cancelled, no request is sent and the
			/// list is empty.
			/// </summary>
			public static IList<string> List(Uri uri, ICredentials credentials, CancellationToken cancellationToken)
			{
				var directoryUri = new Uri(MakeDirectoryUri(uri.ToString()));
				Logger.Debug($"Listing contents of {directoryUri}");
				var webRequest = WebRequest.CreateDefault(directoryUri);
				webRequest.Credentials = credentials;
				webRequest.Method = "NLST";
				WebResponse webResponse = null;

				using (var waitHandle = new AutoResetEvent(false))
				{
					Exception exception = null;
					AsyncCallback responseCallback = delegate(IAsyncResult asyncResult)
					                                 {
						                                 try
						                                 {
							                                 // The request comes back through AsyncState because
							                                 // it was passed as the state argument to
							                                 // BeginGetResponse.
							                                 var request = (WebRequest) asyncResult.AsyncState;
							                                 webResponse = request.EndGetResponse(asyncResult);
						                                 }
						                                 catch (Exception ex)
						                                 {
							                                 exception = ex;
						                                 }
						                                 finally
						                                 {
							                                 waitHandle.Set();
						                                 }
					                                 };

					using (cancellationToken.Register(() => CancelAsync(webRequest)))
					{
						if (!cancellationToken.IsCancellationRequested)
						{
							webRequest.BeginGetResponse(responseCallback, webRequest);
							waitHandle.WaitOne();
						}
					}

					if (exception != null)
					{
						throw exception;
					}
				}

				// On cancellation before the start, webResponse is still null, and no names are read.
				return ParseListResponse(webResponse, cancellationToken);
			}

			/// <summary>
			/// Reads the listing line by line until the end of the stream or a cancellation. Names
			/// read before a cancellation are still returned. The response is closed in finally on
			/// every path, including a null stream.
			/// </summary>
			private static IList<string> ParseListResponse(WebResponse webResponse, CancellationToken cancellationToken)
			{
				IList<string> names = new List<string>();

				try
				{
					using (var stream = webResponse?.GetResponseStream())
					{
						if (stream == null)
						{
							return names;
						}
						using (var reader = new StreamReader(stream))
						{
							bool cancel = false;
							// The callback only raises a flag; the loop checks it between lines
							// and stops early without throwing.
							Action onCancelReadLine = () =>
							                          {
								                          cancel = true;
								                          Logger.Debug("Cancelling request.");
							                          };
							using (cancellationToken.Register(onCancelReadLine))
							{
								var path = reader.ReadLine();
								while (path != null && !cancel)
								{
									names.Add(path);
									path = reader.ReadLine();
								}
							}
						}
					}
				}
				finally
				{
					webResponse?.Close();
				}

				return names;
			}
		}
	}
}
