using System;
using System.Net;

namespace Veltalia.SocialApi {
	/// <summary>
	/// Server error codes are cast to this; ConnectionFailure marks a request with no usable reply.
	/// </summary>
	public enum RestErrorCode
	{
		ConnectionFailure
	}

	[Serializable]
	public class RestException : Exception
	{
		public HttpStatusCode	StatusCode	{ get { return _statusCode; } }
		public RestErrorCode	ErrorCode	{ get { return _errorCode; } }
		
		/// <summary>
		/// Create a new RestException object.
		/// </summary>
		public RestException(string message, HttpStatusCode statusCode, RestErrorCode errorCode) : base("SocialApi REST Error (" + message + ")")
		{
			_statusCode = statusCode;
			_errorCode = errorCode;
		}

		public override string ToString()
		{
		    // Puts both codes ahead of the base text, which includes the stack trace.
		    return "Status Code: " + _statusCode + Environment.NewLine + "Error Code: " + _errorCode + Environment.NewLine + base.ToString();
		}

		#region Backing Fields
		private HttpStatusCode	_statusCode;
		private RestErrorCode	_errorCode;
		#endregion
	}
}
