/*
 * Represents a staged document whose fields are fixed at construction, except for the Id, which
 * SetId can assign later. The constructors that take a key and data reject null or empty values
 * with ArgumentNullException. Json.NET uses the seven-argument constructor when reading documents
 * returned by the API.
 */
namespace Prinerio.Storefront.Connector.Common.Staging
{
	using System;
	using Newtonsoft.Json;

	public class StagingDocument
	{
		private readonly string _key;
		private readonly string _data;
		private readonly StagingType _type;
		private readonly string _storeId;
		private readonly string _group;
		private readonly int _set;
		private int _id;

		/// <summary>
		/// New documents default to an empty group and set 1. Id stays 0 until SetId is called.
		/// </summary>
		public StagingDocument(string key, string data, StagingType type, string storeId, string group = "", int set = 1)
		{
			if (string.IsNullOrEmpty(key))
			{
				throw new ArgumentNullException(nameof(key));
			}

			if (string.IsNullOrEmpty(data))
			{
				throw new ArgumentNullException(nameof(data));
			}

			_key = key;
			_data = data;
			_type = type;
			_storeId = storeId;
			_group = group;
			_set = set;
		}

		/// <summary>
		/// With this constructor Group stays null and Set stays 0.
		/// </summary>
		public StagingDocument(int id, string key, string data, StagingType type, string storeId)
		{
			if (string.IsNullOrEmpty(key))
			{
				throw new ArgumentNullException(nameof(key));
			}

			if (string.IsNullOrEmpty(data))
			{
				throw new ArgumentNullException(nameof(data));
			}

			_id = id;
			_key = key;
			_data = data;
			_type = type;
			_storeId = storeId;
		}

		[JsonConstructor]
		public StagingDocument(int id, string key, string data, StagingType type, string storeId, string group, int set)
		{
			if (string.IsNullOrEmpty(key)) throw new ArgumentNullException(nameof(key));
			if (string.IsNullOrEmpty(data)) throw new ArgumentNullException(nameof(data));

			_id = id;
			_key = key;
			_data = data;
			_type = type;
			_storeId = storeId;
			_group = group;
			_set = set;
		}

		/// <summary>
		/// Carries only an Id. Key and Data stay null because the checks made by the other
		/// constructors are skipped.
		/// </summary>
		public StagingDocument(int id)
		{
			_id = id;
		}

		public int Id => _id;
		public string Key => _key;
		public string Data => _data;
		public StagingType Type => _type;
		public string StoreId => _storeId;
		public string Group => _group;
		public int Set => _set;

		public void SetId(int id)
		{
			_id = id;
		}
	}
}
