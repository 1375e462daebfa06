// Stand-in for the P31 sign-in and social SDK: declarations only, the members SocialApiClient
// overrides and reads. It has no login or session logic.
using System;
using System.Collections.Generic;

namespace P31
{
	public class ClientSettings
	{
		public string GameKey;
		public string GameVersion;
		public string Server;
	}

	public class DeviceInfo
	{
	}

	public class MergeGame
	{
		public string gameKey;
		public string gameName;
		public long thisTime;
		public int thisLevel;
		public long otherTime;
		public int otherLevel;
	}

	public class MergeGameOption
	{
		public string gameKey;
		public bool useOther;
	}

	public abstract class Client
	{
		public abstract string GetGameKey();
		public abstract string GetGameVersion();
		public abstract string GetStoragePath();
		public abstract DeviceInfo GetDeviceInfo();
		public abstract void OnCriticalError();
		public abstract void OnTemporaryError(Action retryAct);
		public abstract void OnConnectionLost(Action retryAct);
		public abstract void OnSessionLost(Action retryAct);
		public abstract void OnSessionExpired(Action retryAct);
		public abstract void OnAccountMerge(List<MergeGame> gameList, Action<List<MergeGameOption>> merge);
		public abstract object DecodeGiftData(object data);
		public abstract void OnOperationWasInProgress();
	}
}
