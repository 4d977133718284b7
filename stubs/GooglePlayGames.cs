// Stand-in for Google Play Games (GooglePlayGames). Not the plug-in: activating it only prints; the
// sign-in itself is the Social stand-in in stubs/UnityEngine.cs.
using System;

namespace GooglePlayGames {

	public class PlayGamesPlatform {
		public static bool DebugLogEnabled;

		public static void Activate () { Console.WriteLine ("PlayGamesPlatform.Activate"); }
	}
}
