/*
 * Updates the signed-in account with an authenticated PUT to /v1/account. The fields in info are
 * sent as JSON, and the server's reply, including lang and uuid, is parsed into
 * UpdateAccountResponse.
 */
using System;
using System.Text;
using System.IO;

using Veltalia.SocialApi;

using JsonFx.Json;


namespace Veltalia.SocialApi
{
	class UpdateAccountResponse
	{
		public string lang;
		public string uuid;
		public string fbId;
		public string fbTkn;
		public string fname;
		public string lname;

	}

	class UpdateAccountRequest : AuthenticatedRestRequest
	{
		#region Properties
		protected override string		Uri			{ get { return "/v1/account"; } }
		protected override HttpMethod	Method		{ get { return HttpMethod.PUT; } }
		protected override string		ContentType { get { return "application/json"; } }
		#endregion
		
		#region Request arguments
		public class RequestObj
		{
			public string fbId;
			public string fbTkn;
			public string fname;
			public string lname;
		}
		
		/// <summary>
		/// The info object is created up front, so callers fill in its fields rather than replacing
		/// it.
		/// </summary>
		public RequestObj info = new RequestObj();
		#endregion

		#region Response data
		UpdateAccountResponse	_response;
		#endregion

		/// <summary>
		/// Create a new UpdateAccountRequest object.
		/// </summary>
		public UpdateAccountRequest()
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
			_response = reader.Deserialize<UpdateAccountResponse>();
		}
		#endregion
		
		public UpdateAccountResponse GetResponse()
		{
			// A failed body write or an error status surfaces as RestException; on a 304 the
			// result stays null.
			Execute();
			return _response;
		}	
	}
}
