/*
 * Adds a VideoPlayer at start and sends a GET request to serverUrl. On success it points the
 * player at the same address, waits each frame until it is prepared, then plays it. A failed
 * request logs the error and ends the coroutine without playing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Video;

public class ServerLearn01 : MonoBehaviour
{
    public string serverUrl = "http://127.0.0.1:3000/01.mp4";

    IEnumerator Start()
    {
        VideoPlayer videoPlayer = gameObject.AddComponent<VideoPlayer>();

        // 发起GET请求获取视频数据
        using (UnityWebRequest request = UnityWebRequest.Get(serverUrl))
        {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("请求服务器时出错: " + request.error);
                yield break;
            }

            videoPlayer.url = serverUrl;
            videoPlayer.Prepare();
            while (!videoPlayer.isPrepared)
            {
                yield return null;
            }

            // 开始播放视频
            videoPlayer.Play();
        }
    }
}
