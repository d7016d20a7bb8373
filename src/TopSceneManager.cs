/*
 * Shows a per-second countdown on screen, then activates the web view object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TopSceneManager : MonoBehaviour
{
    public GameObject webview;
    public UnityEngine.UI.Text countDownText;
    int countDown = 10;

	// Use this for initialization
	void Start () {
        InvokeRepeating("Show", 1, 1);
    }

    void Show()
    {
        // The first tick, after one second, shows 9s; the tenth reaches 0, activates the view and
        // stops all repeating calls.
        countDown -= 1;
        countDownText.text = "Show web view in " + countDown + "s";
        if (countDown == 0)
        {
            webview.SetActive(true);
            CancelInvoke();
        }
    }
}
