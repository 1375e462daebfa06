/*
 * Checks, with no server, how SocialApiClient hands the P31 callbacks on to its events and to the
 * merge action, and how RestRequest builds query strings. The assembly attribute makes these tests
 * and RequestTests run one at a time.
 */
using System;
using System.Collections.Generic;

using P31;
using Xunit;

// RestRequest.BaseUrl, Proxy and IsGzipRequest are static and SocialApiClient sets BaseUrl.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Veltalia.SocialApi.Tests
{
	public class ClientTests
	{
		#region Query strings
		[Fact]
		public void BuildQueryStringEncodesValuesPerRfc1738()
		{
			// Any request instance can be used, because BuildQueryString here depends only on its
			// argument.
			RestRequest request = new GetVersionRequest();
			Dictionary<string, string> values = new Dictionary<string, string> { { "q", "a b&c" }, { "n", "é中😀" }, { "k", "-_.!~*'()[^]" } };

			// A space becomes "+", "&" becomes %26, and each UTF-8 byte of a non-ASCII character
			// is encoded in uppercase hex, so "é" gives %C3%A9. The characters -_.!~*'() stay as
			// they are, while [^] are encoded. An empty dictionary gives "" with no "?".
			Assert.Equal("?q=a+b%26c&n=%C3%A9%E4%B8%AD%F0%9F%98%80&k=-_.!~*'()%5B%5E%5D", request.BuildQueryString(values));
			Assert.Equal("", request.BuildQueryString(new Dictionary<string, string>()));
		}
		#endregion

		#region SocialApiClient
		[Fact]
		public void ErrorCallbacksReachTheirOwnEventWithTheRetryAction()
		{
			SocialApiClient client = new SocialApiClient(new ClientSettings(), new DeviceInfo());
			Action retry = () => { };
			List<string> heard = new List<string>();
			client.OnCriticalErrorEvent += () => heard.Add("critical");
			// The comparison checks that each handler receives the very delegate passed in, so the
			// bool appended to the label must read True.
			client.OnTemporaryErrorEvent += act => heard.Add("temporary" + (act == retry));
			client.OnConnectionLostEvent += act => heard.Add("connection" + (act == retry));
			client.OnSessionLostEvent += act => heard.Add("lost" + (act == retry));
			client.OnSessionExpiredEvent += act => heard.Add("expired" + (act == retry));

			client.OnCriticalError();
			client.OnTemporaryError(retry);
			client.OnConnectionLost(retry);
			client.OnSessionLost(retry);
			client.OnSessionExpired(retry);

			Assert.Equal(new[] { "critical", "temporaryTrue", "connectionTrue", "lostTrue", "expiredTrue" }, heard);

			// With no handlers subscribed, each call must simply not throw; this part has no
			// asserts.
			SocialApiClient unheard = new SocialApiClient(new ClientSettings(), new DeviceInfo());
			unheard.OnCriticalError();
			unheard.OnTemporaryError(retry);
			unheard.OnConnectionLost(retry);
			unheard.OnSessionLost(retry);
			unheard.OnSessionExpired(retry);
		}

		[Fact]
		public void OnAccountMergeMergesIntoTheFirstGame()
		{
			SocialApiClient client = new SocialApiClient(new ClientSettings(), new DeviceInfo());
			List<MergeGame> games = new List<MergeGame> { new MergeGame { gameKey = "vt" }, new MergeGame { gameKey = "other" } };
			List<MergeGameOption> chosen = null;

			client.OnAccountMerge(games, options => chosen = options);

			// Of two games, only the first, "vt", gets an option, and that option is marked to use
			// the other data.
			Assert.Single(chosen);
			Assert.Equal("vt", chosen[0].gameKey);
			Assert.True(chosen[0].useOther);
		}

		[Fact]
		public void DecodeGiftDataReturnsTheDataUnchanged()
		{
			object data = new object();
			// Assert.Same checks reference identity, so the object must come back unconverted and
			// uncopied.
			Assert.Same(data, new SocialApiClient(new ClientSettings(), new DeviceInfo()).DecodeGiftData(data));
		}
		#endregion
	}
}
