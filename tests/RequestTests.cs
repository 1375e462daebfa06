/*
 * Runs each request type against its own GameServer. xUnit builds a new instance for every test,
 * so the constructor starts a server on a fresh loopback port and builds a client whose Server
 * setting points RestRequest.BaseUrl at that port. Dispose stops the server and resets
 * RestRequest's statics and the process-wide certificate callback. This keeps a test that changes
 * the proxy, gzip or base URL from affecting the next one, which works only because tests are not
 * run in parallel.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

using P31;
using Stubs;
using Xunit;

namespace Veltalia.SocialApi.Tests
{
	/// <summary>
	/// Each request against the stand-in server, joined as the game joins them: the client's
	/// settings name the server.
	/// </summary>
	public class RequestTests : IDisposable
	{
		/// <summary>
		/// Requests must send "session-1" to be accepted, and "1.2.3" is what the version request
		/// returns.
		/// </summary>
		private readonly GameServer		_server		= new GameServer("session-1", "1.2.3");
		private readonly SocialApiClient	_client;

		public RequestTests()
		{
			_server.Start();
			_client = new SocialApiClient(new ClientSettings { GameKey = "vt", GameVersion = "1.0", Server = _server.Address }, new DeviceInfo());
		}

		public void Dispose()
		{
			_server.Stop();
			// The base URL is set to a fixed address so it no longer names this test's server,
			// which is gone after Stop.
			RestRequest.BaseUrl = "https://game-api.example";
			RestRequest.Proxy = null;
			RestRequest.IsGzipRequest = false;
			ServicePointManager.ServerCertificateValidationCallback = null;
		}

		#region Jobs
		[Fact]
		public void GetVersionComesFromTheCdnThroughTheProxy()
		{
			RestRequest.Proxy = new WebProxy(_server.Address);
			ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => certificate.Equals(_server.Certificate);

			Assert.Equal("1.2.3", new GetVersionRequest().GetResponse().version);
		}

		[Fact]
		public void SaveGameDataAnswersTheHashOfTheStoredData()
		{
			SaveGameDataRequest request = new SaveGameDataRequest { GameKey = _client.GetGameKey(), SessionKey = "session-1" };
			request.info.data = new Dictionary<string, int> { { "level", 7 } };

			SaveGameDataResponse response = request.GetResponse();

			// The server stores the data under the game-key path segment, here "vt".
			Assert.Equal(7, (int)_server.GameData["vt"]["level"]);
			// The hash is recomputed from the stored data, so the test does not depend on how the
			// client formatted its JSON.
			Assert.Equal(GameServer.Hash(_server.GameData["vt"]), response.hash);
		}

		[Fact]
		public void UpdateAccountAnswersTheSentFieldsWithLangAndUuid()
		{
			UpdateAccountRequest request = new UpdateAccountRequest { SessionKey = "session-1" };
			request.info.fname = "Ada";
			request.info.fbId = "42";

			UpdateAccountResponse response = request.GetResponse();

			Assert.Equal("Ada", response.fname);
			Assert.Equal("42", response.fbId);
			// Neither lang nor uuid was sent. They come from the server's account record, into
			// which the sent fields are merged.
			Assert.Equal("en", response.lang);
			Assert.Equal((string)_server.Account["uuid"], response.uuid);
		}

		[Fact]
		public void UpdateExternalFriendsLeavesTheListOnTheServer()
		{
			UpdateExternalFriendsRequest request = new UpdateExternalFriendsRequest { GameKey = "vt", SessionKey = "session-1" };
			request.info.source = "facebook";
			request.info.list = new List<string> { "f1", "f2" };

			request.GetResponse();

			// The friends reply has an empty body, so the list is checked in the server's table
			// under "vt/facebook".
			Assert.Equal(new[] { "f1", "f2" }, _server.Friends["vt/facebook"]);
		}

		[Fact]
		public void VerifyAppleReceiptRefusesUnpaidAndAcceptsRegistered()
		{
			VerifyAppleReceiptRequest request = new VerifyAppleReceiptRequest();
			request.info.receipt = "receipt-1";
			// The same request object is sent twice: first refused with 402 because the receipt is
			// unknown, then accepted once it is registered.
			Assert.Throws<RestException>(() => request.GetResponse());

			_server.RegisterPaidReceipt("receipt-1", "com.example.vt", "gems", 3);
			VerifyAppleReceiptResponse response = request.GetResponse();

			Assert.Equal("com.example.vt", response.bundleId);
			Assert.Equal("gems", response.productSku);
			// The server sends quantity as the number 3, and the response's field compares equal
			// to the string "3".
			Assert.Equal("3", response.quantity);
		}

		[Fact]
		public void GzipRequestBodyIsReadByTheServer()
		{
			// The server decompresses a body marked Content-Encoding gzip, so lname comes back
			// only if the compressed body was read. Dispose turns the flag off again.
			RestRequest.IsGzipRequest = true;
			UpdateAccountRequest request = new UpdateAccountRequest { SessionKey = "session-1" };
			request.info.lname = "Lovelace";

			Assert.Equal("Lovelace", request.GetResponse().lname);
		}

		[Fact]
		public void ClientSetUpGivesBackItsSettings()
		{
			// The client's constructor is what set BaseUrl to the server's address.
			Assert.Equal(_server.Address, RestRequest.BaseUrl);
			Assert.Equal("vt", _client.GetGameKey());
			Assert.Equal("1.0", _client.GetGameVersion());
			Assert.False(String.IsNullOrEmpty(_client.GetStoragePath()));
			Assert.NotNull(_client.GetDeviceInfo());
		}
		#endregion

		#region Error reporting
		[Fact]
		public void ErrorsReportServerClientAndConnectionFailures()
		{
			// A wrong key gets a 401 whose body carries code 1. The exception takes its ErrorCode
			// and its "server:" message from that body, while StatusCode stays 0.
			RestException server = Assert.Throws<RestException>(() => new UpdateAccountRequest { SessionKey = "wrong" }.GetResponse());
			Assert.Contains("server: session key not valid", server.Message);
			Assert.Equal((RestErrorCode)1, server.ErrorCode);
			Assert.Equal((HttpStatusCode)0, server.StatusCode);

			// The extra path segment no longer matches PUT /v1/account, so the server answers a
			// plain-text 404. That is reported as a "client:" error carrying the HTTP status.
			RestRequest.BaseUrl = _server.Address + "/unknown";
			RestException client = Assert.Throws<RestException>(() => new UpdateAccountRequest { SessionKey = "session-1" }.GetResponse());
			Assert.Contains("client: HTTP status 404", client.Message);
			Assert.Equal(HttpStatusCode.NotFound, client.StatusCode);

			// Port 0 takes a free port, and stopping the listener leaves nothing listening there,
			// so the connection fails. That gives ConnectionFailure with no status.
			TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
			closed.Start();
			RestRequest.BaseUrl = "http://" + closed.LocalEndpoint;
			closed.Stop();
			RestException none = Assert.Throws<RestException>(() => new UpdateAccountRequest { SessionKey = "session-1" }.GetResponse());
			Assert.Equal(RestErrorCode.ConnectionFailure, none.ErrorCode);
			Assert.Equal((HttpStatusCode)0, none.StatusCode);
		}
		#endregion
	}
}
