/*
 * Unity lifecycle hooks that do nothing in the "Load" scene. Pausing ends the session, saves user
 * data, records a session entry in the log file and schedules local notifications. Resuming
 * reloads the log and then takes one of two paths. A short pause drops that session entry; a
 * longer one tries to send the logs and starts a new session. Both pausing and resuming end with a
 * sync request.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using ZalmeNex;
using Garmerel.Server;

public class OnPauseSender : MonoBehaviour {

	private long _timeInPause;

	/// <summary>
	/// 1000 * 60 * 3 = 180000 ms, that is three minutes.
	/// </summary>
	private const int PAUSE_TIME = 1000*60*3;

	private void OnApplicationPause(bool pauseStatus)
    {
        if (SceneManager.GetActiveScene().name != "Load")
        {
            if (pauseStatus)
            {
                // Stored so the resume branch can measure how long the app was paused; before any
                // pause it is 0, which makes the first resume count as a long pause.
                _timeInPause = PFExtension.GetTimestampInMilliseconds();
                UserData.Instance.session.EndSession();
                UserData.Instance.Save();

            // This entry is the one RemoveSession drops if the app comes back within PAUSE_TIME,
            // so it must be written before WriteToFile.
            LogManager.Instance.Table.AddSession(-1);
                LogManager.Instance.WriteToFile();

                LocalNotificationManager.CreateAll(false);
                UserData.Instance.notification.ClearNotificationsBuffer();
            }
            else
            {
                LogManager.Instance.SetTableFromFile();
                // A resume 120000 ms after pausing is under 180000: the pause's entry is removed
                // and no new session begins, even though EndSession already ran.
                if ((PFExtension.GetTimestampInMilliseconds() - _timeInPause) < PAUSE_TIME)
                {
                    LogManager.Instance.Table.RemoveSession();
                }
                else
                {
                    LogManager.Instance.TrySend();

                    UserData.Instance.session.BeginNewSession();
                }

                UserData.Instance.lives.CheckAutoIncrement();
                // Notifications scheduled when pausing are cancelled here once the app is back in
                // the foreground.
                LocalNotificationManager.CancelAllSent();
                LocalNotification.CleanIconBudge();
                LocalNotification.CancelAll();
            }
			RequestSync.Default(null);
		}
    }

    private void OnApplicationQuit()
    {
        Debug.Log("OnPauseSender OnApplicationQuit");
        if (SceneManager.GetActiveScene().name != "Load")
        {
            // Quitting only ends the session and saves; the log and notification steps of the
            // pause path are skipped.
            UserData.Instance.session.EndSession();
            UserData.Instance.Save();
        }
    }
}
