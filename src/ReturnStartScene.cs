/*
 * Loads build scene 0 when its button handler is called.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ReturnStartScene : MonoBehaviour
{
    public void OnClickToStartScene()
    {
        SceneManager.LoadScene(0);
    }

}
