/*
 * Adapts the Client base to a Unity app. The settings and device info passed to the constructor
 * answer the base's queries. Each error callback is forwarded to a matching event, with the retry
 * action passed along where there is one. The constructor also points every RestRequest at the
 * configured server by overwriting the static BaseUrl.
 */
using System;
using System.Collections.Generic;

using JsonFx.Json;
using P31;
using UnityEngine;

namespace Veltalia.SocialApi
{
	public class SocialApiClient : Client
	{
		// events
		public event Action OnCriticalErrorEvent;
		/// <summary>
		/// Handlers receive the retry action and decide whether to invoke it; with no subscriber
		/// the callback does nothing.
		/// </summary>
		public event Action<Action> OnTemporaryErrorEvent;
		public event Action<Action> OnConnectionLostEvent;
		public event Action<Action> OnSessionLostEvent;
		public event Action<Action> OnSessionExpiredEvent;

		//settings
		private ClientSettings	_settings;
		private DeviceInfo		_deviceInfo;


		#region connection setting overrides
		public override string		GetGameKey		()	{ return _settings.GameKey; }
		public override string		GetGameVersion	()	{ return _settings.GameVersion; }
		public override string		GetStoragePath	()	{ return Application.persistentDataPath; }
		public override DeviceInfo	GetDeviceInfo	()	{ return _deviceInfo; }
		#endregion

		#region events
		public override void OnCriticalError()
		{
			if (OnCriticalErrorEvent != null)
				OnCriticalErrorEvent();
		}
		public override void OnTemporaryError(Action retryAct)
		{
			if (OnTemporaryErrorEvent != null)
				OnTemporaryErrorEvent(retryAct);
		}
		public override void OnConnectionLost(Action retryAct)
		{
			if (OnConnectionLostEvent != null)
				OnConnectionLostEvent(retryAct);
		}
		public override void OnSessionLost(Action retryAct)
		{
			if (OnSessionLostEvent != null)
				OnSessionLostEvent(retryAct);
		}
		public override void OnSessionExpired(Action retryAct)
		{
			if (OnSessionExpiredEvent != null)
				OnSessionExpiredEvent(retryAct);
		}
		#endregion

		public SocialApiClient (ClientSettings	settings,	DeviceInfo deviceInfo)
		{
			_settings = settings;
			_deviceInfo = deviceInfo;
			// BaseUrl is static, so the last client constructed sets the server for all requests.
			RestRequest.BaseUrl = _settings.Server;
		}

		public override void OnAccountMerge (List<MergeGame> gameList, Action<List<MergeGameOption>> merge)
		{
			Console.WriteLine("Account Merge Needed");
			foreach (MergeGame game in gameList) {
				Console.WriteLine(" -- " + game.gameKey + " " + game.gameName + " " + game.thisTime + " " + game.thisLevel + " " + game.otherTime + " " + game.otherLevel);
			}

			List<MergeGameOption> options = new List<MergeGameOption>();
			
			// auto merge into the first game
			MergeGameOption thisOption = new MergeGameOption();
			// Throws if gameList is empty; with several games only the first gets an option, with
			// useOther set to true.
			thisOption.gameKey = gameList[0].gameKey;
			thisOption.useOther = true;
			options.Add (thisOption);
			merge(options);
		}

		/// <summary>
		/// Gift data is passed through unchanged.
		/// </summary>
		public override object DecodeGiftData (object data)
		{
			return data;
		}
		
		public override void OnOperationWasInProgress ()
		{
		}
	}
}
