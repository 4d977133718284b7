// Stand-in for Unity Ads (UnityEngine.Advertisements). Not the ad service: a video is ready once
// initialized, and showing it prints.
using System;

namespace UnityEngine.Advertisements {

	public static class Advertisement {
		static bool initialized;

		public static bool isSupported { get { return true; } }

		public static void Initialize (string gameId, bool testMode) {
			Console.WriteLine ("Advertisement.Initialize " + gameId);
			initialized = true;
		}

		public static bool IsReady (string placementId) { return initialized; }

		public static void Show (string placementId) { Console.WriteLine ("Advertisement.Show " + placementId); }
	}
}
