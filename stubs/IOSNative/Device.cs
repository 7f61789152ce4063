// Stand-in for the iOS Native plugin's device parts (global namespace, as the plugin has them):
// native popups and its logger print; ReplayKit screen recording is not available on this machine;
// local notifications are kept in a list (ISN_LocalNotificationsController.Scheduled).
using System;
using System.Collections.Generic;
using SA.Common.Models;
using SA.Common.Pattern;
using UnityEngine;

public static class IOSNativePopUpManager
{
	public static void showMessage(string title, string message)
	{
		Debug.Log("[iOS popup] " + title + ": " + message);
	}
}

public static class ISN_Logger
{
	public static void Log(string message)
	{
		Debug.Log("ISN: " + message);
	}
}

public class ReplayKitVideoShareResult : Result
{
	public ReplayKitVideoShareResult(Error error) : base(error)
	{
	}
}

public class ISN_ReplayKit : Singleton<ISN_ReplayKit>
{
	private const int ERROR_UNAVAILABLE = 1;

	public static event Action<Result> ActionRecordStarted;
	public static event Action<Result> ActionRecordStoped;
	public static event Action<Error> ActionRecordInterrupted;
	public static event Action<ReplayKitVideoShareResult> ActionShareDialogFinished;

	// No screen recorder here.
	public bool IsAvailable
	{
		get { return false; }
	}

	public bool IsRecording
	{
		get { return false; }
	}

	public void StartRecording(bool microphoneEnabled)
	{
		Debug.Log("ReplayKit: cannot record, not available");
		if (ActionRecordInterrupted != null) { ActionRecordInterrupted(Unavailable()); }
	}

	public void StopRecording()
	{
		if (ActionRecordStoped != null) { ActionRecordStoped(new Result(Unavailable())); }
	}

	public void ShowVideoShareDialog()
	{
		Debug.Log("ReplayKit: no recording to share");
		if (ActionShareDialogFinished != null) { ActionShareDialogFinished(new ReplayKitVideoShareResult(Unavailable())); }
	}

	private static Error Unavailable()
	{
		return new Error(ERROR_UNAVAILABLE, "ReplayKit is not available on this device");
	}
}

public class ISN_LocalNotification
{
	public ISN_LocalNotification(DateTime date, string message, bool useSound)
	{
		Date = date;
		Message = message;
	}

	public DateTime Date { get; }
	public string Message { get; }

	// Sound and custom data mean nothing to a device that shows no notification.
	public void SetData(string data)
	{
	}

	public void Schedule()
	{
		ISN_LocalNotificationsController.Instance.Add(this);
	}
}

public class ISN_LocalNotificationsController : Singleton<ISN_LocalNotificationsController>
{
	private const int ERROR_IN_THE_PAST = 1;

	private static readonly List<ISN_LocalNotification> s_scheduled = new List<ISN_LocalNotification>();

	public static event Action<ISN_LocalNotification> OnLocalNotificationReceived;
	public static event Action<Result> OnNotificationScheduleResult;

	// The notifications scheduled and not cancelled, in the order they were scheduled.
	public static IReadOnlyList<ISN_LocalNotification> Scheduled
	{
		get { return s_scheduled; }
	}

	public void CancelAllLocalNotifications()
	{
		Debug.Log("Notifications: " + s_scheduled.Count + " cancelled");
		s_scheduled.Clear();
	}

	internal void Add(ISN_LocalNotification notification)
	{
		Result result;
		if (notification.Date <= DateTime.Now)
		{
			result = new Result(new Error(ERROR_IN_THE_PAST, "The notification's date " + notification.Date + " has passed"));
		}
		else
		{
			s_scheduled.Add(notification);
			Debug.Log("Notifications: \"" + notification.Message + "\" scheduled for " + notification.Date);
			result = new Result();
		}
		if (OnNotificationScheduleResult != null) { OnNotificationScheduleResult(result); }
	}
}
