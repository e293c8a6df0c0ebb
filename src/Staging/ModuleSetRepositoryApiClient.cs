/*
 * Calls the remote module-set endpoints that create a set for a group, mark it ready, record that
 * a module processed it, and look up the current set for a group and module. Each operation is one
 * authorized request.
 */
namespace Prinerio.Storefront.Connector.Common.Staging
{
	using System;
	using System.Net.Http;

	public class ModuleSetRepositoryApiClient : HttpApiClient, IModuleSetRepositoryApiClient
	{
		public ModuleSetRepositoryApiClient(Uri baseUri, string username, string password)
			: base(baseUri, username, password)
		{
		}

		public int CreateSet(string group)
		{
			var response =
				SendAndValidateResponse(
					CreateAuthorizedRequest(
						HttpMethod.Post,
						$"{BaseUri}/CreateSet?group={Uri.EscapeDataString(group)}"));

			// An empty reply, including a 204 No Content response, or non-numeric text yields -1.
			return int.TryParse(response, out int setId) ? setId : -1;
		}

		public void MarkSetAsReadyForProcessing(int set)
		{
			SendAndValidateResponse(
				CreateAuthorizedRequest(
					HttpMethod.Put,
					$"{BaseUri}/MarkSetAsReadyForProcessing?set={set}"));
		}

		/// <summary>
		/// Only the group is URL-escaped; the set is an integer and the module goes into the query
		/// as given.
		/// </summary>
		public void MarkSetAsProcessed(string group, int set, string module)
		{
			SendAndValidateResponse(
				CreateAuthorizedRequest(
					HttpMethod.Put,
					$"{BaseUri}/MarkSetAsProcessed?set={set}&group={Uri.EscapeDataString(group)}&module={module}"));
		}

		public int GetCurrentSet(string group, string module)
		{
			var response =
				SendAndValidateResponse(
					CreateAuthorizedRequest(
						HttpMethod.Get,
						$"{BaseUri}/GetCurrentSet?group={Uri.EscapeDataString(group)}&module={module}"));

			return int.TryParse(response, out int setId) ? setId : -1;
		}
	}
}
