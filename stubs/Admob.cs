// Stand-in for the AdMob plug-in (admob). Not the ad service: loading makes an interstitial ready,
// showing it prints and then raises onAdClosed.
using System;

namespace admob {

	public delegate void AdmobEventHandler (string eventName, string msg);

	public class AdmobEvent {
		public const string onAdClosed = "onAdClosed";
	}

	public class Admob {
		bool interstitialReady;
		public event AdmobEventHandler interstitialEventHandler;

		// One per launch.
		public static Admob Instance () { return new Admob (); }

		public void initAdmob (string bannerID, string fullID) { Console.WriteLine ("Admob.initAdmob " + fullID); }

		public void loadInterstitial () {
			Console.WriteLine ("Admob.loadInterstitial");
			interstitialReady = true;
		}

		public bool isInterstitialReady () { return interstitialReady; }

		public void showInterstitial () {
			Console.WriteLine ("Admob.showInterstitial");
			interstitialReady = false;
			interstitialEventHandler (AdmobEvent.onAdClosed, string.Empty);
		}
	}
}
