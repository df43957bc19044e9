// The example host: does the part of Unity's player and scenes. It builds scene 0 (start menu), 1 (chapter 1),
// 2 (name entry) and 3 (video from the server) in code, runs their frames, prints the screen and clicks
// buttons by number from standard input; in the name scene any other line is typed into the name field.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

public static class Program
{
    /// <summary>
    /// Each scene index maps to a builder that EndFrame runs when that scene loads, so an index
    /// with no entry here throws KeyNotFoundException at load time; scene 3 is a single root object
    /// carrying only a ServerLearn01.
    /// </summary>
    static Program()
    {
        Engine.scenes[0] = BuildStartMenu;
        Engine.scenes[1] = BuildChapter01;
        Engine.scenes[2] = BuildGetName;
        Engine.scenes[3] = () => Obj("服务器视频", null).AddComponent<ServerLearn01>();
    }

    public static void Main(string[] args)
    {
        // LoadScene only records the wanted index and the EndFrame inside Load builds it, so the
        // scene's objects exist and Awake has run before Settle; a first argument that is not an
        // integer makes int.Parse throw.
        Load(args.Length > 0 ? int.Parse(args[0]) : 0);
        Settle();
        string shown = Show();
        string line;
        // Ends when a button calls Application.Quit or standard input runs out, where ReadLine
        // gives null.
        while (!Engine.quit && (line = Console.ReadLine()) != null)
        {
            var buttons = Buttons();
            // Numbers are 1-based over the buttons visible right now: on the start menu the panels
            // are inactive, so the list is 章节选择, 关于, 退出 and input 3 clicks 退出.
            if (int.TryParse(line, out int number) && number >= 1 && number <= buttons.Count)
            {
                Click(buttons[number - 1]);
            }
            else if (Component.FindObjectOfType<TMP_InputField>() is TMP_InputField field)
            {
                field.text = line;
            }
            if (Engine.quit)
            {
                break;
            }
            // The screen is printed once straight after the click and again only if letting time
            // run changed it, so a transition shows both its first and its settled state.
            shown = Show();
            Settle();
            if (Screen() != shown)
            {
                shown = Show();
            }
        }
    }

    public static void Load(int scene)
    {
        SceneManager.LoadScene(scene);
        // Without this EndFrame the scene would only be built by the next frame, and a caller
        // could not find its components right after Load.
        Engine.EndFrame();
    }

    // Lets game time run until nothing waits: Start, transitions, timed Destroy, web requests.
    public static void Settle()
    {
        // Each pass is one 1/60-second frame, so a Destroy delayed by t seconds takes about 60·t
        // passes to come due.
        while (Engine.waiting && !Engine.quit)
        {
            Engine.Frame(1 / 60f);
        }
    }

    public static void Click(Button button)
    {
        button.onClick.Invoke();
        // Applies at once what the listener asked for, such as a scene load or an undelayed
        // Destroy, before anyone reads the screen.
        Engine.EndFrame();
    }

    /// <summary>
    /// First throws InvalidOperationException when no visible button has this label; where two
    /// match, the earlier one in walk order wins.
    /// </summary>
    public static void Click(string label) => Click(Buttons().First(b => Label(b) == label));

    static List<Button> Buttons()
    {
        var buttons = new List<Button>();
        Screen(buttons);
        return buttons;
    }

    // What a player sees: texts of active objects, sprites, animations, the video, and the buttons to click.
    public static string Screen(List<Button> buttons = null)
    {
        // The list is filled as Walk goes, so the numbers printed below are the same ones Main and
        // Buttons use.
        buttons ??= new List<Button>();
        var screen = new StringBuilder($"==== 场景 {Engine.scene} ====\n");
        // Only roots are walked here, in creation order; children are reached through Walk.
        foreach (var root in Engine.objects.Where(o => o.transform.parent == null))
        {
            Walk(root, screen, buttons);
        }
        for (int i = 0; i < buttons.Count; i++)
        {
            var at = buttons[i].transform.position;
            // A position is shown only when it is not the origin, e.g. a click tip placed at (320,
            // 180) prints as "(320, 180)".
            screen.AppendLine($"  {i + 1}. {Label(buttons[i])}" + (at.x != 0 || at.y != 0 ? $" ({at.x}, {at.y})" : ""));
        }
        return screen.ToString();
    }

    static string Show()
    {
        string screen = Screen();
        Console.WriteLine(screen);
        return screen;
    }

    static void Walk(GameObject obj, StringBuilder screen, List<Button> buttons)
    {
        // A hidden object hides its whole subtree, buttons included, so those buttons get no
        // number and cannot be clicked.
        if (!obj.activeSelf || obj.GetComponent<CanvasGroup>()?.alpha == 0)
        {
            return;
        }
        // A button's label child is neither printed nor walked; it appears only in the numbered
        // list below.
        if (obj.GetComponent<Button>() is Button button)
        {
            buttons.Add(button);
            return;
        }
        // A field with text shows as [text] and skips its children; an empty one falls through, so
        // its placeholder text is printed instead.
        if (obj.GetComponent<TMP_InputField>() is TMP_InputField field && field.text != "")
        {
            screen.AppendLine($"[{field.text}]");
            return;
        }
        if (obj.GetComponent<TMP_Text>() is TMP_Text text && text.text != "")
        {
            screen.AppendLine(text.text + (text.color.Equals(Color.red) ? " (红)" : ""));
        }
        if (obj.GetComponent<SpriteRenderer>()?.sprite is Sprite sprite)
        {
            screen.AppendLine($"{obj.name}: {sprite.name}");
        }
        if (obj.GetComponent<Animator>()?.state is string state)
        {
            screen.AppendLine($"{obj.name}: {state}");
        }
        if (obj.GetComponent<VideoPlayer>() is VideoPlayer video)
        {
            screen.AppendLine($"视频: {video.url} " + (video.isPlaying ? "播放中" : "未播放"));
        }
        foreach (var child in obj.transform.children)
        {
            Walk(child.gameObject, screen, buttons);
        }
    }

    /// <summary>
    /// The label is the first TMP_Text in the button's subtree, and the object name when there is
    /// none.
    /// </summary>
    static string Label(Button button) => button.gameObject.GetComponentInChildren<TMP_Text>()?.text ?? button.gameObject.name;

    static GameObject Obj(string name, Transform parent)
    {
        var obj = new GameObject(name);
        obj.transform.SetParent(parent);
        return obj;
    }

    static TMP_Text Text(string name, Transform parent, string text)
    {
        var label = Obj(name, parent).AddComponent<TMP_Text>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// The object is named after the label, and the label sits in a child named Text; a null
    /// onClick is for templates whose copies get listeners later, since copying drops listeners.
    /// </summary>
    static Button Btn(string label, Transform parent, Action onClick)
    {
        var button = Obj(label, parent).AddComponent<Button>();
        Text("Text", button.transform, label);
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }

    static void BuildStartMenu()
    {
        var canvas = Obj("开始菜单", null).transform;
        var menu = canvas.gameObject.AddComponent<StartScene>();
        menu.animatorCross = Obj("过场动画", canvas).AddComponent<Animator>();
        menu.animationNameCross = "淡入淡出";
        Btn("章节选择", canvas, menu.OnClickToOpenChapterSelect);
        Btn("关于", canvas, menu.OnClickToOpenAbout);
        Btn("退出", canvas, menu.OnClickQuit);
        menu.about = Obj("关于", canvas);
        Text("Text", menu.about.transform, "一部视觉小说。");
        Btn("返回", menu.about.transform, menu.OnClickToDeveloperReturnMenu);
        // The panels are built active and then hidden, so their children exist but stay off screen
        // until a menu handler activates them.
        menu.about.SetActive(false);
        menu.chapterSelect = Obj("章节选择", canvas);
        menu.chapter01 = Btn("第一章", menu.chapterSelect.transform, menu.OnClickToStartGame).gameObject;
        Btn("返回", menu.chapterSelect.transform, menu.OnClickToChapterReturnMenu);
        menu.chapterSelect.SetActive(false);
    }

    static void BuildGetName()
    {
        var canvas = Obj("输入名字", null).transform;
        var manager = canvas.gameObject.AddComponent<GetNameManager>();
        manager.inputFieldName = Obj("名字", canvas).AddComponent<TMP_InputField>();
        manager.inputFieldName.placeholder = Text("Placeholder", manager.inputFieldName.transform, "请输入你的名字");
        manager.submitButton = Btn("确定", canvas, manager.OnClickSubmitName);
        manager.animatorNameToStart = Obj("过场动画", canvas).AddComponent<Animator>();
        manager.animationNameNameToStart = "名字到开始";
    }

    static void BuildChapter01()
    {
        var canvas = Obj("第一章", null).transform;
        var prefabs = Obj("Prefabs", null);
        // The templates under this inactive root never show or get numbered; a copy of a template
        // keeps the template's own active state, not its parent's.
        prefabs.SetActive(false);
        var dialog = canvas.gameObject.AddComponent<DialogManager>();
        // The script is read from chapter01.csv next to the executable when scene 1 is built; a
        // missing file throws there.
        dialog.dialogDataFile = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "chapter01.csv")));
        dialog.bgPanel = Obj("背景板", canvas).transform;
        dialog.bg = Obj("背景", dialog.bgPanel).AddComponent<SpriteRenderer>();
        dialog.imageLiHui = Obj("立绘", canvas).AddComponent<SpriteRenderer>();
        dialog.panelBottom = Obj("对话框", canvas);
        // The CanvasGroup lets the dialog panel be hidden through alpha, which Walk treats like an
        // inactive object.
        dialog.panelBottom.AddComponent<CanvasGroup>();
        dialog.name = Obj("名字", dialog.panelBottom.transform);
        Text("Text", dialog.name.transform, "");
        dialog.dialogText = Text("对话", dialog.panelBottom.transform, "");
        dialog.nextBotton = Btn("下一句", dialog.panelBottom.transform, dialog.OnClickNext);
        dialog.optionGroup = Obj("选项", canvas).transform;
        dialog.effectGroup = Obj("效果", canvas).transform;
        dialog.optionButton = Btn("选项", prefabs.transform, null).gameObject;
        dialog.effect = Text("效果", prefabs.transform, "").gameObject;
        dialog.clickTip = Btn("点击这里", prefabs.transform, null).gameObject;
        dialog.clickPosition = new Vector2(320, 180);
        foreach (var key in new[] { "霖", "红", "掠", "夙", "枫" })
        {
            // Screen prints a sprite's name, so a portrait or background appears on screen as one
            // of these keys.
            dialog.spriteLiHuis.Add(new Sprite { name = key });
        }
        foreach (var key in new[] { "背景1", "背景2", "背景3", "背景4" })
        {
            dialog.spriteBGs.Add(new Sprite { name = key });
        }
        var back = Obj("返回", canvas).AddComponent<ReturnStartScene>();
        Btn("返回主菜单", back.transform, back.OnClickToStartScene);
    }
}
