using System;
using System.Collections.Generic;
using System.Net;

using P31;
using Stubs;
using Veltalia.SocialApi;

namespace Example
{
	/// <summary>
	/// The game's part: runs each request against the stand-in server and prints the results.
	/// </summary>
	class Program
	{
		static void Main()
		{
			GameServer server = new GameServer("session-1", "1.2.3");
			server.Start();
			SocialApiClient client = new SocialApiClient(new ClientSettings { GameKey = "vt", GameVersion = "1.0", Server = server.Address }, new DeviceInfo());
			client.OnCriticalErrorEvent += () => Console.WriteLine("critical error");
			client.OnTemporaryErrorEvent += retry => Console.WriteLine("temporary error");
			client.OnConnectionLostEvent += retry => Console.WriteLine("connection lost");
			client.OnSessionLostEvent += retry => Console.WriteLine("session lost");
			client.OnSessionExpiredEvent += retry => Console.WriteLine("session expired");
			RestRequest.Proxy = new WebProxy(server.Address);
			ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => certificate.Equals(server.Certificate);

			Console.WriteLine("version: " + new GetVersionRequest().GetResponse().version);

			// The key must equal the one the server was built with, or the server refuses with
			// error code 1. The reply merges the sent name into the server's account, which adds
			// lang and uuid.
			UpdateAccountRequest account = new UpdateAccountRequest { SessionKey = "session-1" };
			account.info.fname = "Ada";
			UpdateAccountResponse accountResponse = account.GetResponse();
			Console.WriteLine("account: " + accountResponse.fname + " " + accountResponse.lang + " " + accountResponse.uuid);

			SaveGameDataRequest save = new SaveGameDataRequest { GameKey = client.GetGameKey(), SessionKey = "session-1" };
			save.info.data = new Dictionary<string, int> { { "level", 7 } };
			Console.WriteLine("game data hash: " + save.GetResponse().hash);

			UpdateExternalFriendsRequest friends = new UpdateExternalFriendsRequest { GameKey = client.GetGameKey(), SessionKey = "session-1" };
			friends.info.source = "facebook";
			friends.info.list = new List<string> { "f1", "f2" };
			friends.GetResponse();
			// The friends reply is empty, so the list is read from the server's table, keyed
			// "gameKey/source".
			Console.WriteLine("friends: " + String.Join(",", server.Friends["vt/facebook"]));

			VerifyAppleReceiptRequest receipt = new VerifyAppleReceiptRequest();
			receipt.info.receipt = "receipt-1";
			try {
				// No receipt was registered as paid, so the server answers 402 and GetResponse
				// throws.
				receipt.GetResponse();
			} catch (RestException ex) {
				Console.WriteLine("receipt: " + ex.Message);
			}

			// The client answers with one option, for the first game, with useOther set, so this
			// prints "merge: vt useOther=True".
			client.OnAccountMerge(new List<MergeGame> { new MergeGame { gameKey = "vt", gameName = "Veltalia" }, new MergeGame { gameKey = "other", gameName = "Other" } },
				options => Console.WriteLine("merge: " + options[0].gameKey + " useOther=" + options[0].useOther));
			server.Stop();
		}
	}
}
