// Stand-in for Simple Android Notifications (Asset Store, namespace Assets.SimpleAndroidNotifications), with
// the id-first SendWithAppIcon overload this project's copy of the plugin has. Not the plugin: nothing is
// shown; each notification is logged and kept in NotificationManager.Scheduled until CancelAll.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications {
	public enum NotificationIcon {
		Bell,
		Clock,
		Event,
		Message,
		Star
	}

	public class NotificationParams {
		public int Id;
		public TimeSpan Delay;
		public string Title;
		public string Message;
	}

	public static class NotificationManager {
		/// <summary>The notifications scheduled and not cancelled, in the order they were sent.</summary>
		public static readonly List<NotificationParams> Scheduled = new List<NotificationParams>();

		public static int SendWithAppIcon(int id, TimeSpan delay, string title, string message, Color smallIconColor, NotificationIcon smallIcon) {
			Scheduled.Add(new NotificationParams { Id = id, Delay = delay, Title = title, Message = message });
			Debug.Log("Notification " + id + " in " + delay + ": " + title + " / " + message);
			return id;
		}

		public static void CancelAll() {
			Scheduled.Clear();
			Debug.Log("Notifications cancelled");
		}
	}
}
