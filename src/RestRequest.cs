using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

using JsonFx.Json;
using Veltalia.Zlib;


namespace Veltalia.SocialApi
{
	/// <summary>
	/// Abstract base class for REST calls to the service.
	/// </summary>
	abstract public class RestRequest
	{	
		/// <summary>
		/// Shared by every request. While it is null, HttpWebRequest keeps its default proxy.
		/// </summary>
		public static WebProxy Proxy;

		/// <summary>
		/// Shared by every request. When true, each request with a body is gzip-compressed and sent
		/// with a Content-Encoding header.
		/// </summary>
		public static bool IsGzipRequest;

		/// <summary>
		/// HTTP Method to be used.
		/// </summary>
		public enum HttpMethod
		{
			GET = 0,
			POST = 1,
			PUT = 2,
			DELETE = 3
		}

		// APP_ROOT
		public static string		BaseUrl		= "https://game-api.example";
		
		#region Protected Properties
		/// <summary>
		/// Defines the REST call URI, i.e. "/v1/account"
		/// </summary>
		abstract protected string		Uri			{ get; }
		
		/// <summary>
		/// Gets the HTTP method to be used for the request.
		/// Defaults to GET.  Derived classes may override to implement
		/// other methods, i.e. POST or PUT.
		/// </summary>
		virtual protected HttpMethod	Method		{ get { return HttpMethod.GET; } }
		
		/// <summary>
		/// Gets content-type of any outgoing request parameters.  Should be overridden by
		/// derived classes that wish to POST or PUT data.
		/// </summary>
		virtual protected string		ContentType	{ get { return null; } }
		#endregion
		
		/// <summary>
		/// Only AuthenticatedRestRequest sets this. When it is null, Execute adds no Authorization
		/// header.
		/// </summary>
		protected string		_sessionKey;
		
		#region Request Overrides
		/// <summary>
		/// When overridden by a derived class, is responsible for returning the RequestBody
		/// sent with POST requests.  This is not used with GET requests (the popular HttpGet method).
		/// </summary>
		/// <returns>The body of the request to be sent via POST</returns>
		virtual protected byte[]		GetRequestBody()			{ return null; }
		#endregion
		
		#region Response Overrides
		/// <summary>
		/// When overridden by a derived class, is responsible for reading all response form the stream,
		/// converting into the appropriate data structure and returning.
		/// </summary>
		/// <param name="responseStream">Stream for the web response received from the REST call.</param>
		virtual protected void ReadResponseBody(Stream responseStream)	{ }
		#endregion
		
		/// <summary>
		/// Returns the error reply as well, so its JSON body can still be read. Returns null with
		/// webException set when the failure carried no reply, such as a timeout or DNS failure.
		/// Exceptions other than WebException propagate.
		/// </summary>
		protected HttpWebResponse _SafeGetResponse(HttpWebRequest request, out string exceptionText, out WebException webException)
		{
			HttpWebResponse response = null;
			
		    // GetResponse() throws an WebException if the Status Code is not 200.
		    try
		    {
				response = (HttpWebResponse)request.GetResponse();
				exceptionText = null;
				webException = null;
		    }
		    catch (WebException wex)
		    {
		    	// and we sometimes NEED the non-200 body of the response
		        response		= (HttpWebResponse)wex.Response;
		        exceptionText	= wex.ToString();
		        webException	= wex;
		    }
			
			return response;
		}
		
		protected void Execute2()
		{
			HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create("https://gamecdn.example/game/vt/google/test/currentVersion.txt");
			
			webRequest.Method = "GET";
			
			switch(Method)
			{
				case HttpMethod.GET:	webRequest.Method = "GET"; break;
				case HttpMethod.POST:	webRequest.Method = "POST"; break;
				case HttpMethod.PUT:	webRequest.Method = "PUT"; break;
				case HttpMethod.DELETE:	webRequest.Method = "DELETE"; break;
				default: throw new ArgumentException("RestRequest only supports GET/POST/PUT/DELETE");
			}
			
			webRequest.Timeout = 30000;
			webRequest.AllowAutoRedirect = false;
			
			// make the request
			string		exceptionText;
			WebException webException;
			HttpWebResponse webResponse = _SafeGetResponse(webRequest, out exceptionText, out webException);
			using (webResponse)
			{
				Int32	statusCode = 0;
				if (webResponse != null) statusCode = (Int32)webResponse.StatusCode;
				
				if ( (statusCode >=200) && (statusCode < 300) )
				{
					// 200-300 is good
					if (webResponse != null)
					{
						// read the response
						using(Stream response = webResponse.GetResponseStream()) 
						{
							ReadResponseBody(response);
						}
					}
				}
				else if (statusCode == (Int32)HttpStatusCode.NotModified)
				{
					// cached asset passthrough
				}
				else
				{
					// try to read the error response from the server
					ErrorResponse errorResponse = null;
					if (webResponse != null)
					{
						try {
							using (Stream errorStream = webResponse.GetResponseStream()) 
							{
								JsonReader reader = new JsonReader(errorStream);
								errorResponse = reader.Deserialize<ErrorResponse>();
							}
						} catch (Exception ) { }
					}

					// Error
				    if (errorResponse != null)
						throw new RestException( "server: " + errorResponse.dbg_message, 0, (RestErrorCode) errorResponse.code);
					else
					{
						RestErrorCode	errorCode = RestErrorCode.ConnectionFailure;
						if (webException != null) errorCode = RestErrorCode.ConnectionFailure;
						string message = webException != null ? webException.Message : ("HTTP status " + statusCode);
						throw new RestException( "client: " + message, (HttpStatusCode) statusCode, errorCode);
					}
				}
			}
		}

		protected void Execute()
		{
			string reqUri = BaseUrl + Uri;
			// A Uri containing "gamecdn" is already absolute and is used alone. The test runs on
			// the joined string.
			if (reqUri.Contains ("gamecdn")) {
				reqUri = Uri;
			}
			HttpWebRequest webRequest = (HttpWebRequest) WebRequest.Create (reqUri);
			
			switch(Method)
			{
				case HttpMethod.GET:	webRequest.Method = "GET"; break;
				case HttpMethod.POST:	webRequest.Method = "POST"; break;
				case HttpMethod.PUT:	webRequest.Method = "PUT"; break;
				case HttpMethod.DELETE:	webRequest.Method = "DELETE"; break;
				default: throw new ArgumentException("RestRequest only supports GET/POST/PUT/DELETE");
			}

			// 30000 ms, or 30 s. This applies to both GetRequestStream and GetResponse.
			webRequest.Timeout = 30000;
			// Redirects are not followed, so any 3xx reply ends up in the status handling below
			// instead of at the new location.
			webRequest.AllowAutoRedirect = false;

			if (Proxy != null)
			{
				webRequest.Proxy = Proxy;
			}
			
			if (_sessionKey != null)
			{
				webRequest.Headers.Add("Authorization", "Bearer " + _sessionKey);
			}
			
			// if the request is POST/PUT, write the request body as the content
			if (ContentType != null)
			{
				// write the request
				byte[] requestBody = GetRequestBody();
				// A body is sent only when ContentType is non-null, whatever the method.
				// GetRequestBody must then return non-null, or the Length access throws
				// NullReferenceException.
				webRequest.ContentType = ContentType;

				if ( IsGzipRequest ) {
					// ContentLength must be the compressed size, not the JSON size, or the server
					// reads a truncated or overlong body.
					byte[] compressedRequestBody = GZipStream.CompressBuffer( requestBody );
					webRequest.Headers.Add("Content-Encoding", "gzip" );
					webRequest.ContentLength = compressedRequestBody.Length;
					try {
						using (Stream stream = webRequest.GetRequestStream())
						{
							stream.Write(compressedRequestBody, 0,  compressedRequestBody.Length);
						}
					} catch (Exception ex) {
						// Write failures become a RestException with status 0 and
						// ConnectionFailure, the same as when no reply arrives.
						throw new RestException( "client: " + ex.Message, 0, RestErrorCode.ConnectionFailure );
					}
				} else {
					webRequest.ContentLength = requestBody.Length;
					try {
						using (Stream stream = webRequest.GetRequestStream())
						{
							stream.Write(requestBody, 0, requestBody.Length);
						}
					} catch (Exception ex) {
						throw new RestException( "client: " + ex.Message, 0, RestErrorCode.ConnectionFailure );
					}
				}
			}
			
			// make the request
			string				exceptionText;
			WebException		webException;
			HttpWebResponse webResponse = _SafeGetResponse(webRequest, out exceptionText, out webException);
			using (webResponse)
			{
				// Stays 0 when no reply came back, which leads to the error branch.
				Int32	statusCode = 0;
				if (webResponse != null) statusCode = (Int32)webResponse.StatusCode;
				
				// Any 2xx reply is passed to ReadResponseBody. A 304 skips it and throws nothing,
				// leaving the subclass's response field unchanged.
				if ( (statusCode >=200) && (statusCode < 300) )
				{
					// 200-300 is good
					if (webResponse != null)
					{
						// read the response
						using(Stream response = webResponse.GetResponseStream()) 
						{
							ReadResponseBody(response);
						}
					}
				}
				else if (statusCode == (Int32)HttpStatusCode.NotModified)
				{
					// cached asset passthrough
				}
				else
				{
					// try to read the error response from the server
					ErrorResponse errorResponse = null;
					// Null when the request failed without any reply.
					if (webResponse != null)
					{
						// Parse errors are swallowed, so a non-JSON error body falls back to the
						// client message. A parsed body is thrown with status 0, and its code is
						// cast to RestErrorCode even if the enum does not define it.
						try {
							using (Stream errorStream = webResponse.GetResponseStream()) 
							{
								JsonReader reader = new JsonReader(errorStream);
								errorResponse = reader.Deserialize<ErrorResponse>();
							}
						} catch (Exception ) { }
					}

					// Error
				    if (errorResponse != null)
						throw new RestException( "server: " + errorResponse.dbg_message, 0, (RestErrorCode) errorResponse.code);
					else
					{
						RestErrorCode	errorCode = RestErrorCode.ConnectionFailure;
						if (webException != null) errorCode = RestErrorCode.ConnectionFailure;
						// Uses the WebException text when no reply came, otherwise "HTTP status N".
						// The result is prefixed "client: ".
						string message = webResponse == null ? webException.Message : ("HTTP status " + statusCode);
						throw new RestException( "client: " + message, (HttpStatusCode) statusCode, errorCode);
					}
				}
			}
		}

		/// <summary>
		/// Shape of the server's JSON error body. Only code and dbg_message are used.
		/// </summary>
		private class ErrorResponse {
			public int		code;
			public string	dbg_text;
			public string	dbg_message;
		}
		
		#region URL Helpers
		/// <summary>
		/// Keeps the RFC 1738 unreserved set. A space becomes "+" and every other character becomes
		/// "%" plus each of its UTF-8 bytes in hex, so "a b&amp;c" gives "a+b%26c" and "é" gives
		/// "%C3%A9". A null str throws ArgumentNullException.
		/// </summary>
		private static string UrlEncode(string str)
		{
			// Support RFC 1738
			string unreservedChars = String.Format( "0-9a-zA-Z{0}", Regex.Escape( "-_.!~*'()" ) );
			return Regex.Replace(
				str, 
				String.Format( "[\\uD800-\\uDBFF][\\uDC00-\\uDFFF]|[^{0}]", unreservedChars ), 
				delegate( Match match ) { return match.Value == " " ? "+" : String.Concat( Array.ConvertAll( Encoding.UTF8.GetBytes(match.Value), b => String.Format("%{0:X2}", b) ) ); }
			);
		}
		
		/// <summary>
		/// Values are encoded and keys are not. An empty dictionary returns "". For example,
		/// {id:"7", q:"a b"} gives "?id=7&amp;q=a+b", in dictionary enumeration order.
		/// </summary>
		public string BuildQueryString(Dictionary<string,string> values)
		{
			string query = String.Empty;
			foreach (KeyValuePair<string,string> entry in values)
				query += (query == String.Empty ? "?" : "&") + entry.Key + "=" + UrlEncode(entry.Value);
			return query;
		}
		#endregion
	}
}
