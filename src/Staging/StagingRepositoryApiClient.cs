/*
 * Reads and writes staging documents through the remote staging interface. GetAll pages through
 * results, asking for at most PageSize documents per request and continuing from the Id of the
 * last document received. Save posts one document as a JSON body. Counting, marking a document
 * processed for a process name, and removing all documents of a type for a store are single
 * requests.
 */
namespace Prinerio.Storefront.Connector.Common.Staging
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net.Http;
	using Newtonsoft.Json;

	public class StagingRepositoryApiClient : HttpApiClient, IStagingRepositoryApiClient
	{
		/// <summary>
		/// Upper bound on the documents requested by one GetAll call.
		/// </summary>
		private const int PageSize = 100;

		public StagingRepositoryApiClient(Uri baseUri, string username, string password)
			: base(baseUri, username, password)
		{
		}

		public int GetCount(StagingType stagingType, string storeId, string processName, string group = null, int? set = null)
		{
			var response =
				SendAndValidateResponse(
					CreateAuthorizedRequest(
						HttpMethod.Get,
						$"{BaseUri}/GetCount?stagingType={(int)stagingType}&storeId={storeId}&processName={processName}&group={group}&set={set}"));

			// An empty or non-numeric reply counts as 0.
			return int.TryParse(response, out int count) ? count : 0;
		}

		public IEnumerable<StagingDocument> GetAll(StagingType stagingType, string storeId, string processName, string group = null, int? set = null, int? skipToId = null, int? take = null)
		{
			// With no take, reading continues until a request returns an empty page.
			var leftToTake = take ?? int.MaxValue;

			while (leftToTake > 0)
			{
				// Example: take 250 requests 100, then 100, then 50, unless an empty page stops
				// the loop earlier.
				var toTake = Math.Min(leftToTake, PageSize);
				var url = $"{BaseUri}/GetAll?stagingType={(int)stagingType}&storeId={storeId}&processName={processName}&group={group}&set={set}&skipToId={skipToId}&take={toTake}";

				var documents =
					JsonConvert.DeserializeObject<IReadOnlyCollection<StagingDocument>>(
						SendAndValidateResponse(
							CreateAuthorizedRequest(HttpMethod.Get, url)));

				if (!documents.Any())
				{
					break;
				}

				foreach (var document in documents)
				{
					// The last Id yielded is sent as skipToId with the next page request. Because
					// this is an iterator, each page is fetched only when enumeration reaches it.
					skipToId = document.Id;
					yield return document;
				}

				leftToTake -= toTake;
			}
		}

		public void MarkAsProcessed(string processName, int stagingDocumentId)
		{
			SendAndValidateResponse(
				CreateAuthorizedRequest(
					HttpMethod.Put,
					$"{BaseUri}/MarkAsProcessed?processName={Uri.EscapeDataString(processName)}&stagingDocumentId={stagingDocumentId}"));
		}

		public void RemoveAllOfType(StagingType stagingType, string storeId)
		{
			SendAndValidateResponse(
				CreateAuthorizedRequest(
					HttpMethod.Delete,
					$"{BaseUri}/RemoveAllOfType?stagingType={(int)stagingType}&storeId={storeId}"));
		}

		public void Save(StagingDocument stagingDocument)
		{
			var request = CreateAuthorizedRequest(HttpMethod.Post, $"{BaseUri}/Save");

			// The body must be written and the request stream closed before
			// SendAndValidateResponse calls GetResponse.
			using (var stream = request.GetRequestStream())
			{
				SerializeToStream(stagingDocument, stream);
			}

			SendAndValidateResponse(request, bodyWritten: true);
		}

		private static void SerializeToStream(StagingDocument stagingDocument, Stream stream)
		{
			// Disposing the writer also closes the request stream passed in.
			using (var streamWriter = new StreamWriter(stream))
			{
				using (var jsonWriter = new JsonTextWriter(streamWriter))
				{
					new JsonSerializer().Serialize(jsonWriter, stagingDocument);
					jsonWriter.Flush();
				}
			}
		}
	}
}
