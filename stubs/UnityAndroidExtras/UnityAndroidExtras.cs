// Stand-in for the UnityAndroidExtras plugin (Android toasts): toasts are only logged.
public class UnityAndroidExtras
{
    public static UnityAndroidExtras instance = new UnityAndroidExtras();

    public void makeToast(string message, int length)
    {
        UnityEngine.Debug.Log("[Toast] " + message);
    }
}
