/*
 * Fetches a version file with a GET and deserializes its JSON into GetVersionResponse. GetResponse
 * runs the request synchronously and returns the parsed object.
 */
using System;
using System.IO;

using Veltalia.SocialApi;

using JsonFx.Json;


namespace Veltalia.SocialApi
{
	class GetVersionResponse
	{
		public string version;
	}

	class GetVersionRequest : RestRequest
	{
		#region Properties
		/// <summary>
		/// The absolute address contains the host marker Execute checks for, so it is used alone
		/// instead of being appended to BaseUrl.
		/// </summary>
		protected override string		Uri			{ get { return "https://gamecdn.example/game/vt/google/test/currentVersion.txt"; } }
		protected override HttpMethod	Method		{ get { return HttpMethod.GET; } }
		#endregion
		
		#region Request arguments
		#endregion

		#region Response data
		GetVersionResponse _response;
		#endregion

		/// <summary>
		/// Create a new GetVersionRequest object.
		/// </summary>
		public GetVersionRequest()
		{
		}
		
		#region RestRequest overrides and exectution
		protected override void ReadResponseBody(Stream responseStream)
		{
			JsonReader	reader	= new JsonReader(responseStream);
			_response = reader.Deserialize<GetVersionResponse>();
		}
		#endregion
		
		/// <summary>
		/// Returns null on a 304 reply, since ReadResponseBody is then skipped.
		/// </summary>
		public GetVersionResponse GetResponse()
		{
			Execute();
			return _response;
		}
	}
}
