using UnityEngine;

public class NotificationManager : MonoBehaviour {


    int id; //id of notification. Used to cancel, must be unique for each notification in the app.

    string[] notifyReturnStrings = new string[0];

    // Use this for initialization
    void Start ()
    {
                
    }

    public void NotifyGetBackToGame(int time)
	{
	}
	
	/// <summary>
	/// Cancels only the notification whose id is stored in the id field.
	/// </summary>
	public void CancelAll()
	{
        LocalNotification.CancelNotification(id);
	}
}
