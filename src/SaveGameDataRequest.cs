/*
 * Uploads game data for one game key with an authenticated PUT. The info object is serialized to
 * JSON as the body, and the reply's JSON is read into SaveGameDataResponse. GameKey, info and
 * SessionKey must be set before GetResponse, which blocks on Execute.
 */
using System;
using System.Text;
using System.IO;

using Veltalia.SocialApi;

using JsonFx.Json;


namespace Veltalia.SocialApi
{
	class SaveGameDataResponse
	{
		public string hash;

	}

	class SaveGameDataRequest : AuthenticatedRestRequest
	{
		#region Properties
		/// <summary>
		/// GameKey goes into the path unencoded; a null key yields "/v1/game//gamedata".
		/// </summary>
		protected override string		Uri			{ get { return "/v1/game/"+GameKey+"/gamedata"; } }
		protected override HttpMethod	Method		{ get { return HttpMethod.PUT; } }
		protected override string		ContentType { get { return "application/json"; } }
		#endregion
		
		#region Request arguments
		public class RequestObj
		{
			public string hash;
			public string gameVersion;
			public string lang;
			public object data;
		}
		public string GameKey;
		public RequestObj info = new RequestObj();
		#endregion

		#region Response data
		SaveGameDataResponse	_response;
		#endregion

		/// <summary>
		/// Create a new SaveGameDataRequest object.
		/// </summary>
		public SaveGameDataRequest()
		{
		}
		
		#region RestRequest overrides and exectution
		protected override byte[] GetRequestBody()
		{
			return Encoding.UTF8.GetBytes( JsonWriter.Serialize( info ) );
		}
		
		protected override void ReadResponseBody(Stream responseStream)
		{
			JsonReader	reader	= new JsonReader(responseStream);
			_response = reader.Deserialize<SaveGameDataResponse>();
		}
		#endregion
		
		public SaveGameDataResponse GetResponse()
		{
			// Throws RestException on a reply that is neither 2xx nor 304; a 304 leaves the result
			// null.
			Execute();
			return _response;
		}	
	}
}
