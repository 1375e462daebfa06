// Stand-in for the Unity engine, the host program: only Application.persistentDataPath, here a
// per-user data folder on this machine.
using System;

namespace UnityEngine
{
	public static class Application
	{
		public static string persistentDataPath
		{
			get { return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create); }
		}
	}
}
