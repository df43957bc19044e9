/*
 * Collects the player's name on a naming screen. A non-empty entry is saved to PlayerPrefs under
 * PlayerName, where DialogManager and StartScene read it; a transition animation then plays and
 * scene 1 loads after transitionTime seconds. An empty entry only turns the placeholder red.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GetNameManager : MonoBehaviour
{
    public TMP_InputField inputFieldName;
    public Button submitButton;
    public float transitionTime = 1f;
    public Animator animatorNameToStart;
    public string animationNameNameToStart;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
    public void OnClickSubmitName()
    {
        if (inputFieldName.text != "")
        {
            Debug.Log(inputFieldName.text);

            //存储主角名称
            PlayerPrefs.SetString("PlayerName", inputFieldName.text);
            // Saves at once so the name is stored before the scene change.
            PlayerPrefs.Save();

            StartGame();

        }
        else
        {
            inputFieldName.placeholder.color = Color.red;
        }
    }

    private void StartGame()
    {
        StartCoroutine(WaitNameToStartAnimation());
    }

    IEnumerator WaitNameToStartAnimation()
    {
        animatorNameToStart.Play(animationNameNameToStart);
        yield return new WaitForSeconds(transitionTime);

        UnityEngine.SceneManagement.SceneManager.LoadScene(1);
    }
}
