// Stand-in for the Facebook SDK for Unity (Facebook.Unity). Not Facebook: no network; it logs in at
// once and prints what it is asked.
using System;
using System.Collections.Generic;

namespace Facebook.Unity {

	public interface IResult {
	}

	class LoginResult : IResult {
	}

	public static class FB {
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get; internal set; }

		public static void Init (Action onInitComplete, Action<bool> onHideUnity) {
			Console.WriteLine ("FB.Init");
			IsInitialized = true;
		}

		public static void LogInWithReadPermissions (IEnumerable<string> permissions, Action<IResult> callback) {
			Console.WriteLine ("FB.LogInWithReadPermissions " + string.Join (",", permissions));
			IsLoggedIn = true;
			callback (new LoginResult ());
		}

		public static void LogOut () {
			Console.WriteLine ("FB.LogOut");
			IsLoggedIn = false;
		}

		public static void ShareLink (Uri contentURL) { Console.WriteLine ("FB.ShareLink " + contentURL); }

		public static void AppRequest (string message) { Console.WriteLine ("FB.AppRequest " + message); }

		public static class Mobile {
			public static void AppInvite (Uri appLinkUrl) { Console.WriteLine ("FB.Mobile.AppInvite " + appLinkUrl); }
		}
	}
}
