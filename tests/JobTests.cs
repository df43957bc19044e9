using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

// The engine is one static world, as Unity's is: the tests share one class, so xunit runs them one at a time.
public class JobTests
{
    /// <summary>
    /// xunit builds a new instance for every test, so every test starts as a first play with no
    /// saved name; quit is cleared because the quit test leaves it set, and Settle and Main stop on
    /// it.
    /// </summary>
    public JobTests()
    {
        PlayerPrefs.DeleteAll();
        Engine.quit = false;
    }

    static DialogManager Chapter01(int nextClicks)
    {
        // Settle runs Start, so the script's first row is on screen before any click.
        Program.Load(1);
        Program.Settle();
        for (int i = 0; i < nextClicks; i++)
        {
            Program.Click("下一句");
        }
        return Component.FindObjectOfType<DialogManager>();
    }

    // Through the option 跟上去 (row 6) to the click tip (row 8).
    static DialogManager AtClickTip()
    {
        // Four clicks bring up the options of row 6; picking one and one more Next reaches the
        // click tip.
        var dialog = Chapter01(4);
        Program.Click("跟上去");
        Program.Click("下一句");
        return dialog;
    }

    static VideoPlayer PlayVideo(string url)
    {
        Program.Load(3);
        var learn = Component.FindObjectOfType<ServerLearn01>();
        // Set between Load and Settle, that is after Awake and before any Start or coroutine of
        // the scene has run.
        learn.serverUrl = url;
        Program.Settle();
        return learn.GetComponent<VideoPlayer>();
    }

    [Fact]
    public void MenuPanelsOpenAndCloseWithTheirBackButtons()
    {
        Program.Load(0);
        var menu = Component.FindObjectOfType<StartScene>();
        Program.Click("关于");
        Assert.Contains("一部视觉小说。", Program.Screen());
        Program.Click("返回");
        Assert.False(menu.about.activeSelf);
        Program.Click("章节选择");
        Assert.Contains("第一章", Program.Screen());
        Program.Click("返回");
        Assert.False(menu.chapterSelect.activeSelf);
    }

    [Fact]
    public void QuitButtonEndsTheProgram()
    {
        var output = new StringWriter();
        Console.SetOut(output);
        // "3" clicks 退出, the third visible button on the start menu; the loop then breaks on quit,
        // so "1" is never read and chapter select never opens.
        Console.SetIn(new StringReader("3\n1\n"));
        Program.Main(new string[0]);
        Assert.DoesNotContain("第一章", output.ToString());
    }

    [Fact]
    public void LaterPlayCrossfadesIntoChapterOneAfterTransitionTime()
    {
        PlayerPrefs.SetString("PlayerName", "阿明");
        Program.Load(0);
        var menu = Component.FindObjectOfType<StartScene>();
        Program.Click("章节选择");
        Program.Click("第一章");
        Assert.False(menu.chapterSelect.activeSelf);
        Assert.Equal("淡入淡出", menu.animatorCross.state);
        // Half the transition time leaves the crossfade waiting in scene 0; the next frame brings
        // the total to 1.5 times it, past the wait, and the load happens in that frame's EndFrame.
        Engine.Frame(menu.transitionTime / 2);
        Assert.Equal(0, Engine.scene);
        Engine.Frame(menu.transitionTime);
        Assert.Equal(1, Engine.scene);
    }

    [Fact]
    public void FirstPlayLoadsNameEntryAndStaysThere()
    {
        Program.Load(0);
        Program.Click("章节选择");
        Program.Click("第一章");
        Assert.Equal(2, Engine.scene);
        // One frame of ten seconds still leaves scene 2, since leaving it needs a submitted name.
        Engine.Frame(10);
        Assert.Equal(2, Engine.scene);
    }

    [Fact]
    public void SubmittedNameIsSavedAndChapterOneLoadsAfterTransition()
    {
        Program.Load(2);
        var manager = Component.FindObjectOfType<GetNameManager>();
        manager.inputFieldName.text = "阿明";
        Program.Click("确定");
        Assert.Equal("阿明", PlayerPrefs.GetString("PlayerName", ""));
        Assert.Equal("名字到开始", manager.animatorNameToStart.state);
        // One frame of exactly transitionTime is enough, since a WaitForSeconds is over once time
        // reaches its start time plus its seconds.
        Engine.Frame(manager.transitionTime);
        Assert.Equal(1, Engine.scene);
    }

    [Fact]
    public void EmptyNameIsRefusedAndThePlaceholderTurnsRed()
    {
        Program.Load(2);
        Program.Click("确定");
        // Settle gives any started coroutine its chance to load a scene or save; the scene must
        // still be 2 and no key saved.
        Program.Settle();
        Assert.Equal(2, Engine.scene);
        Assert.False(PlayerPrefs.HasKey("PlayerName"));
        Assert.Equal(Color.red, Component.FindObjectOfType<GetNameManager>().inputFieldName.placeholder.color);
    }

    [Fact]
    public void NextShowsSpeakerTextPortraitAndBackground()
    {
        PlayerPrefs.SetString("PlayerName", "阿明");
        var dialog = Chapter01(0);
        var speaker = dialog.name.GetComponentInChildren<TMP_Text>();
        // The first row is narration, so the name box stays hidden.
        Assert.False(dialog.name.activeSelf);
        Assert.Equal("清晨的雾还没有散。", dialog.dialogText.text);
        Assert.Equal("背景1", dialog.bg.sprite.name);
        Program.Click("下一句");
        Assert.Equal("霖", speaker.text);
        Assert.Equal("霖", dialog.imageLiHui.sprite.name);
        Program.Click("下一句");
        Assert.True(dialog.name.activeSelf);
        Assert.Equal("阿明", speaker.text);
        Program.Click("下一句");
        Assert.Equal("背景2", dialog.bg.sprite.name);
        Assert.Equal("霖", dialog.imageLiHui.sprite.name);
    }

    [Fact]
    public void ChoiceJumpsAppliesOnlyItsOwnEffectAndRemovesEveryOption()
    {
        var dialog = Chapter01(4);
        Assert.Equal(2, dialog.optionGroup.childCount);
        Assert.False(dialog.nextBotton.gameObject.activeSelf);
        Program.Click("跟上去");
        Assert.Equal(0, dialog.optionGroup.childCount);
        Assert.Equal("你也听到了吗？", dialog.dialogText.text);
        // Only the first entry gains 5: the other option's effect was not applied.
        Assert.Equal(new[] { 5, 0, 0, 0, 0 }, dialog.people.Select(p => p.likeValue));
        Assert.Equal("好感度 + 5", dialog.effectGroup.GetChild(0).GetComponent<TMP_Text>().text);
        // A single 1.6-second frame is enough for the effect text's timed Destroy to come due at
        // EndFrame.
        Engine.Frame(1.6f);
        Assert.Equal(0, dialog.effectGroup.childCount);
    }

    [Fact]
    public void ClickTipStandsAtClickPositionAndContinuesWithItsEffect()
    {
        var dialog = AtClickTip();
        Assert.Equal(0, dialog.panelBottom.GetComponent<CanvasGroup>().alpha);
        Assert.False(dialog.nextBotton.gameObject.activeSelf);
        // Child 0 of the panel is the background, so the click tip is the second child.
        Assert.Equal(dialog.clickPosition, dialog.bgPanel.GetChild(1).position);
        Program.Click("点击这里");
        Assert.Equal("雾渐渐散了。", dialog.dialogText.text);
        Assert.Equal(2, dialog.people.Single(p => p.name == "红").likeValue);
        // Clicking the tip removed it, leaving only the background.
        Assert.Equal(1, dialog.bgPanel.childCount);
    }

    [Fact]
    public void EndRowLoadsTheStartMenu()
    {
        AtClickTip();
        Program.Click("点击这里");
        Program.Click("下一句");
        Assert.Equal(0, Engine.scene);
    }

    [Fact]
    public void CrlfScriptEndingInALineBreakPlaysToItsEnd()
    {
        Program.Load(1);
        var dialog = Component.FindObjectOfType<DialogManager>();
        // Replaced between Load and Settle, before any Start has run, so the scene plays the CRLF
        // text with a trailing line break.
        dialog.dialogDataFile = new TextAsset(dialog.dialogDataFile.text.Replace("\n", "\r\n") + "\r\n");
        Program.Settle();
        // The same path as AtClickTip, then the tip and one more Next to reach the end row.
        foreach (string label in "下一句 下一句 下一句 下一句 跟上去 下一句 点击这里 下一句".Split())
        {
            Program.Click(label);
        }
        Assert.Equal(0, Engine.scene);
    }

    [Fact]
    public void BackButtonLoadsTheStartMenu()
    {
        Chapter01(0);
        Program.Click("返回主菜单");
        Assert.Equal(0, Engine.scene);
    }

    [Fact]
    public async Task VideoPlaysTheServerUrlWhenTheServerAnswers()
    {
        // Port 0 lets the system pick a free port; the server accepts one connection, returns its
        // first read, which starts with the request line, and answers 200 with a four-byte body.
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        var serving = Task.Run(() =>
        {
            using var client = server.AcceptTcpClient();
            var stream = client.GetStream();
            var request = new byte[4096];
            string requestLine = Encoding.ASCII.GetString(request, 0, stream.Read(request));
            stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 4\r\nConnection: close\r\n\r\nmp4!"));
            return requestLine;
        });
        string url = $"http://127.0.0.1:{((IPEndPoint)server.LocalEndpoint).Port}/01.mp4";
        var video = PlayVideo(url);
        // PlayVideo has already settled, which waits for the request to finish, so the one answer
        // has been sent by now.
        server.Stop();
        Assert.StartsWith("GET /01.mp4 ", await serving);
        Assert.Equal(url, video.url);
        Assert.True(video.isPlaying);
    }

    [Fact]
    public void VideoStaysStillAndTheErrorIsLoggedWhenNoServerAnswers()
    {
        // The port is bound and released at once, so nothing listens there and the GET fails to
        // connect.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        var log = new StringWriter();
        Console.SetError(log);
        var video = PlayVideo($"http://127.0.0.1:{port}/01.mp4");
        Assert.False(video.isPlaying);
        Assert.Contains("请求服务器时出错", log.ToString());
    }
}
