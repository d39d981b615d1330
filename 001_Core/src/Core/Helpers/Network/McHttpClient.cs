/*
 * Performs HTTP GET requests that return raw bytes or response text, retrying according to the
 * server's reply. The first request is built by WebRequestFactory with the caller's credentials.
 * If the reply carries the authentication-required marker, the request is repeated with
 * parameter-based authentication. If an error reply carries the HTTP-blocked marker, the request
 * is repeated over HTTPS on the port named in the SslPort header. Most failures are logged and
 * turned into null or an empty string instead of being thrown, so callers must check the result.
 */
using Core.Helpers.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Helpers.Network
{
	public static class MimeTypeHelper
	{
		private static readonly Dictionary<MimeType, string> MimeTypeStrings = new Dictionary<MimeType, string>
		{
			{ MimeType.NotSpecified, string.Empty },
			{ MimeType.Json, "application/json" },
			{ MimeType.Xml, "application/xml" }
		};

		/// <summary>
		/// Throws ArgumentException for an enum value that has no entry, such as one cast from an
		/// integer. NotSpecified maps to an empty string.
		/// </summary>
		public static string GetStringRepresentation(MimeType mimeType)
		{
			if (!MimeTypeStrings.ContainsKey(mimeType))
			{
				throw new ArgumentException($"Unknown mime type {mimeType}");
			}

			return MimeTypeStrings[mimeType];
		}
	}

	public class McHttpClient : IHttpClient
	{
		private readonly ILogger _logger;

		public McHttpClient(ILogger logger)
		{
			_logger = logger;

			Timeout = TimeSpan.FromSeconds(10);

			ServicePointManager.ServerCertificateValidationCallback += (o, certificate, chain, errors) => true;
		}

		public TimeSpan Timeout { get; set; }

		/// <summary>
		/// Only the string overload sets this, after a successful HTTPS retry, and nothing resets
		/// it, so it stays true for later requests.
		/// </summary>
		public bool WasConnectedWithSsl { get; private set; }

		public string SslAddress { get; private set; }

		public Task<string> GetStringAsync(
			string url,
			string login,
			string password,
			bool isActiveDirectory,
			MimeType mimeType = MimeType.NotSpecified)
		{
			return GetStringAsync(url, CancellationToken.None, login, password, isActiveDirectory, mimeType);
		}

		public Task<byte[]> GetDataAsync(
			string url,
			string login,
			string password,
			bool isActiveDirectory)
		{
			// Runs the blocking request on a thread pool thread. The body is decoded as UTF-8 only
			// for an exact comparison with the authentication-required marker. The bytes returned
			// are the raw body of whichever request answered last.
			return Task.Run<byte[]>(() =>
			{
				try
				{
					var webRequest = WebRequestFactory.CreateDefaultRequest(url, (int)Timeout.TotalMilliseconds, MimeType.NotSpecified, login, password, isActiveDirectory);
					using var response = webRequest.GetResponse();
					using var responseStream = response.GetResponseStream();

					var buffer = ReadStream(responseStream);

					var responseText = Encoding.UTF8.GetString(buffer);
					if (responseText == ConfigExResponseConstants.AuthenticationRequired)
					{
						var newRequest = WebRequestFactory.CreateRequestWithParameterAuth(url, (int)Timeout.TotalMilliseconds, MimeType.NotSpecified, login, password);
						using var newResponse = newRequest.GetResponse();
						using var newResponseStream = newResponse.GetResponseStream();

						buffer = ReadStream(newResponseStream);
					}

					return buffer;
				}
				catch (WebException webEx)
				{
					var webResponse = webEx.Response;
					// A WebException without the HTTP-blocked marker yields null. If the error
					// body cannot be read, it counts as empty and also yields null.
					if (!GetResponseString(webResponse).Contains(ConfigExResponseConstants.ServerBlockHttp))
					{
						return null;
					}

					var sdPort = webResponse.Headers.Get("SslPort");
					// An exception from this HTTPS retry is not caught by the catch below, because
					// both handlers belong to the same try statement, so it faults the returned
					// task.
					var sslRequest = WebRequestFactory.CreateRequestUsingHttps(url, (int)Timeout.TotalMilliseconds, MimeType.NotSpecified, login, password, isActiveDirectory, sdPort);
					using var sslResponse = sslRequest.GetResponse();
					using var responseStream = sslResponse.GetResponseStream();

					var responseBytes = ReadStream(responseStream);
					return responseBytes;
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, "68CE10EA-12A7-4C9D-8593-83C4EF59CFE6", "Error while downloading data from server");
					return null;
				}
			});
		}

		public async Task<string> GetStringAsync(
			string url,
			CancellationToken token,
			string login,
			string password,
			bool isActiveDirectory,
			MimeType responseType)
		{
			try
			{
				var webRequest = WebRequestFactory.CreateDefaultRequest(url,
					(int)Timeout.TotalMilliseconds,
					responseType,
					login,
					password,
					isActiveDirectory);

				// Cancelling the token aborts the request. GetResponseAsync returns an empty
				// string for the aborted request, and ThrowIfCancellationRequested then turns that
				// into OperationCanceledException, which is mapped to an empty result.
				using (token.Register(() => webRequest.Abort(), false))
				{
					var text = await GetResponseAsync(webRequest);
					// Unlike the byte overload, this check matches the marker anywhere in the
					// text.
					if (text.Contains(ConfigExResponseConstants.AuthenticationRequired))
					{
						if (url.Contains("https"))
						{
							return ConfigExResponseConstants.HttpsNotSupported;
						}

						webRequest = WebRequestFactory.CreateRequestWithParameterAuth(url, (int)Timeout.TotalMilliseconds, responseType, login, password);
						text = await GetResponseAsync(webRequest);
					}

					token.ThrowIfCancellationRequested();
					return text;
				}
			}
			catch (OperationCanceledException)
			{
				return string.Empty;
			}
			catch (WebException webEx)
			{
				var webResponse = webEx.Response;
				var text = GetResponseString(webResponse);

				var innerException = webEx.InnerException;
				// A TLS handshake failure on an https URL is reported as the ConnectionRefused
				// marker instead of the error body.
				if (url.Contains("https") && innerException is AuthenticationException)
				{
					return ConfigExResponseConstants.ConnectionRefused;
				}

				if (!text.Contains(ConfigExResponseConstants.ServerBlockHttp))
				{
					return text;
				}

				var sdPort = webResponse.Headers.Get("SslPort");
				var sslRequest = WebRequestFactory.CreateRequestUsingHttps(url, (int)Timeout.TotalMilliseconds, responseType, login, password, isActiveDirectory, sdPort);

				// Exceptions from this HTTPS retry propagate to the caller, because the catch
				// below does not cover code inside this handler.
				using var sslResponse = sslRequest.GetResponse();
				text = GetResponseString(sslResponse);

				WasConnectedWithSsl = true;
				SslAddress = sslRequest.RequestUri.Scheme + "://" + sslRequest.RequestUri.Authority;

				return text;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "17350e78-8d5a-40fe-a90c-74036182e325", "Ошибка при выполнении HTTP-запроса");
			}

			return string.Empty;
		}

		/// <summary>
		/// A missing stream or a cancelled request yields an empty string. A refused connection
		/// yields the literal text Connection refused. Any other WebException is rethrown to the
		/// caller's handler.
		/// </summary>
		private async Task<string> GetResponseAsync(WebRequest webRequest)
		{
			var result = string.Empty;
			try
			{
				using var response = await webRequest.GetResponseAsync();
				using var responseStream = response.GetResponseStream();
				if (responseStream == null)
				{
					return result;
				}

				using var streamReader = new StreamReader(responseStream);
				result = await streamReader.ReadToEndAsync();
			}
			catch (WebException exception)
			{
				if (exception.Status == WebExceptionStatus.RequestCanceled)
				{
					return result;
				}

				if (exception.Message.IndexOf("Connection refused", StringComparison.InvariantCultureIgnoreCase) != -1)
				{
					return "Connection refused";
				}

				throw;
			}

			return result;
		}

		private string GetResponseString(WebResponse response)
		{
			try
			{
				return response.GetResponseString();
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "489F434B-F31F-49C8-BEB4-407EFEE39110", "Error while getting response string");
				return string.Empty;
			}
		}

		private byte[] ReadStream(Stream input)
		{
			// Copies the stream in 64 KB (65536-byte) chunks until Read returns 0, so the whole
			// body is returned whatever its length.
			var buffer = new byte[64 * 1024];
			using var ms = new MemoryStream();
			int read;
			while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
			{
				ms.Write(buffer, 0, read);
			}

			return ms.ToArray();
		}
	}
}
