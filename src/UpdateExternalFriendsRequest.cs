/*
 * Sends a friend list from an external source to the server with an authenticated PUT on the
 * game's friends path. The reply body is ignored, so GetResponse signals success only by returning
 * without a RestException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using Veltalia.SocialApi;

using JsonFx.Json;


namespace Veltalia.SocialApi
{
	class UpdateExternalFriendsResponse
	{
	}

	class UpdateExternalFriendsRequest : AuthenticatedRestRequest
	{
		#region Properties
		/// <summary>
		/// GameKey is concatenated into the path unencoded.
		/// </summary>
		protected override string		Uri			{ get { return "/v1/game/"+GameKey+"/friends"; } }
		protected override HttpMethod	Method		{ get { return HttpMethod.PUT; } }
		protected override string		ContentType { get { return "application/json"; } }
		#endregion
		
		#region Request arguments
		public class RequestObj
		{
			public string source;
			public List<String> list;
		}
		public string GameKey;
		public RequestObj info = new RequestObj();
		#endregion

		/// <summary>
		/// Create a new UpdateExternalFriendsRequest object.
		/// </summary>
		public UpdateExternalFriendsRequest()
		{
		}
		
		#region RestRequest overrides and exectution
		protected override byte[] GetRequestBody()
		{
			return Encoding.UTF8.GetBytes( JsonWriter.Serialize( info ) );
		}
		
		/// <summary>
		/// The empty override leaves the reply stream unread; Execute still disposes it.
		/// </summary>
		protected override void ReadResponseBody(Stream responseStream)
		{
		}
		#endregion
		
		public void GetResponse()
		{
			Execute();
		}
	}
}
