/*
 * Posts a receipt string as JSON for server-side verification and parses the bundleId, productSku
 * and quantity that come back. It derives straight from RestRequest and exposes no SessionKey, so
 * callers cannot attach a session to it.
 */
using System;
using System.Text;
using System.IO;

using Veltalia.SocialApi;

using JsonFx.Json;


namespace Veltalia.SocialApi
{
	class VerifyAppleReceiptResponse
	{
    public string bundleId;
    public string productSku;
    /// <summary>
    /// The quantity arrives as a string, not a number.
    /// </summary>
    public string quantity;
	}

	class VerifyAppleReceiptRequest : RestRequest
	{
		#region Properties
		protected override string		Uri			{ get { return "/v1/verify_apple_receipt"; } }
		protected override HttpMethod	Method		{ get { return HttpMethod.POST; } }
		protected override string		ContentType { get { return "application/json"; } }
		#endregion
		
		#region Request arguments
		public class RequestObj
		{
			public string receipt;
		}
		
		public RequestObj info = new RequestObj();
		#endregion

		#region Response data
		VerifyAppleReceiptResponse	_response;
		#endregion

		/// <summary>
		/// Create a new VerifyAppleReceiptRequest object.
		/// </summary>
		public VerifyAppleReceiptRequest()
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
			_response = reader.Deserialize<VerifyAppleReceiptResponse>();
		}
		#endregion
		
		public VerifyAppleReceiptResponse GetResponse()
		{
			// Blocks for up to the 30-second timeout that Execute sets; error statuses throw
			// RestException.
			Execute();
			return _response;
		}	
	}
}
