// Stand-in for the local-notification plug-in (LocalNotification). Not the device: it prints the
// notification it is asked to set.
using System;
using UnityEngine;

public class LocalNotification {
	public enum NotificationExecuteMode { Inexact, Exact, ExactAndAllowWhileIdle }

	public static void SendNotification (int id, long delay, string title, string message, Color32 bgColor, bool sound, bool vibrate, bool lights, string bigIcon, NotificationExecuteMode executeMode) {
		Console.WriteLine ("LocalNotification " + id + " " + delay + " " + title + ": " + message);
	}
}
