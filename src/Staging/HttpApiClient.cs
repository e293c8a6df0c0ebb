/*
 * Holds the HTTP plumbing shared by the staging API clients. A derived class builds a request with
 * CreateAuthorizedRequest, which sets JSON headers and a Basic authorization header from the
 * stored credentials. It may write a body, then passes the request to SendAndValidateResponse,
 * which returns the response body as text or throws for statuses outside the accepted set.
 */
namespace Prinerio.Storefront.Connector.Common.Staging
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Http;
	using System.Text;
	using System.Web;

	public abstract class HttpApiClient
	{
		protected HttpApiClient(Uri baseUri, string username, string password)
		{
			BaseUri = baseUri;
			Username = username;
			Password = password;
		}

		protected readonly Uri BaseUri;
		protected readonly string Username;
		protected readonly string Password;

		/// <summary>
		/// Statuses whose body is read and returned; 204 No Content is handled before this check.
		/// </summary>
		protected static readonly HttpStatusCode[] AcceptedStatusCodes =
		{
			HttpStatusCode.OK,
			HttpStatusCode.Created,
			HttpStatusCode.Accepted
		};

		protected static string SendAndValidateResponse(WebRequest request, bool bodyWritten = false)
		{
			// A POST, PUT or DELETE that wrote no body still reports a negative length, so it is
			// given an explicit length of 0. Once a body is written the length can no longer be
			// set, and under Mono the getter still reads -1, so a caller that wrote one says so.
			if (!bodyWritten && request.Method != HttpMethod.Get.Method && request.ContentLength < 0)
			{
				request.ContentLength = 0;
			}

			// On .NET Framework, GetResponse throws WebException for most error statuses, so the
			// checks below only see responses it returned normally.
			using (var response = (HttpWebResponse)request.GetResponse())
			{
				if (response.StatusCode == HttpStatusCode.NoContent)
				{
					return string.Empty;
				}

				if (!AcceptedStatusCodes.Contains(response.StatusCode))
				{
					throw new HttpException((int)response.StatusCode, response.StatusCode.ToString());
				}

				using (var stream = response.GetResponseStream())
				{
					using (var reader = new StreamReader(stream ?? Stream.Null))
					{
						return reader.ReadToEnd();
					}
				}
			}
		}

		protected HttpWebRequest CreateAuthorizedRequest(HttpMethod method, string url)
		{
			var request = (HttpWebRequest)WebRequest.Create(url);

			request.Method = method.Method;
			request.Accept = "application/json";
			request.ContentType = "application/json";
			request.Headers.Add("Authorization", CreateToken());

			return request;
		}

		protected string CreateToken()
		{
			// For username "u" and password "p" the header is "Basic " followed by the Base64 of
			// "u:p".
			var token = $"{Username}:{Password}";
			var bytes = Encoding.UTF8.GetBytes(token);
			var base64 = Convert.ToBase64String(bytes);

			return $"Basic {base64}";
		}
	}
}
