/*
 * Drives the start menu: button handlers show and hide the about and chapter-select panels, quit
 * the application, and start the game. Starting plays the transition animation, then loads scene 1
 * after transitionTime seconds. A player with no saved PlayerName counts as a first-time player,
 * and scene 2 is loaded for the naming step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StartScene : MonoBehaviour
{
    [Header("过场动画的Animator")]
    public Animator animatorCross;
    public string animationNameCross;
    public float transitionTime = 3f;
    [Header("章节按钮的Animator")]
    public Animator animatorChapterB;
    public string animationNameChapterB;

    public GameObject about;
    public GameObject chapterSelect;
    public GameObject chapter01;

    // Start is called before the first frame update
    void Start()
    {
    }

    public void OnClickToOpenAbout()
    {
        about.SetActive(true);
    }

    public void OnClickToOpenChapterSelect()
    {
        chapterSelect.SetActive(true);
    }

    public void OnClickQuit()
    {
        Application.Quit();
    }

    public void OnClickToDeveloperReturnMenu()
    {
        about.SetActive(false);
        Debug.Log("Be Clicked.");
    }

    public void OnClickToChapterReturnMenu()
    {
        chapterSelect.SetActive(false);
    }

    public void OnClickToStartGame()
    {
        if (isFirstPlay())
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(2);
        }
        StartCoroutine(WaitCrossAnimation(1));
    }
    IEnumerator WaitCrossAnimation(int sceneIndex)
    {
        chapterSelect.SetActive(false);
        animatorCross.Play(animationNameCross);
        // WaitForSeconds counts scaled time, so with a timeScale of 0 the scene change never
        // happens.
        yield return new WaitForSeconds(transitionTime);

        UnityEngine.SceneManagement.SceneManager.LoadScene(sceneIndex);
    }
    private bool isFirstPlay()
    {
        // A name saved by GetNameManager marks the player as returning.
        return !PlayerPrefs.HasKey("PlayerName");
    }
}
