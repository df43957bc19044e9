/*
 * Runs a scripted story scene from a comma-separated text asset, where each row carries a type
 * marker, an id, a speaker, a portrait position, text, a next id, an optional effect, its target
 * and a background key. dialogIndex is the shared cursor. ShowDialogRow finds the row whose id
 * equals it and then does one of four things: shows a line and advances the cursor, spawns choice
 * buttons, spawns a click tip, or loads scene 0 at the end. The next button, option buttons and
 * click tips all re-enter ShowDialogRow; options and tips first set dialogIndex from their row's
 * next-id cell and may change the like values in people.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class DialogManager : MonoBehaviour
{
    [Header("控制工具")]
    public Vector2 clickPosition;

    public TextAsset dialogDataFile;
    public SpriteRenderer imageLiHui;
    public GameObject name;
    public TMP_Text dialogText;
    /// <summary>
    /// Id of the row to show next. It starts at its Inspector value and is rewritten from the
    /// next-id cell of each line, option or tip that is shown or clicked.
    /// </summary>
    public int dialogIndex;
    public string[] dialogRows;
    public Button nextBotton;
    public GameObject optionButton;
    public Transform optionGroup;
    public GameObject effect;
    public Transform effectGroup;
    public GameObject panelBottom;
    public GameObject clickTip;
    public Transform bgPanel;
    public SpriteRenderer bg;

    public List<Person> people = new List<Person>();

    // 角色立绘
    [Header("第一章 立绘")]
    public List<Sprite> spriteLiHuis = new List<Sprite>();
    private Dictionary<string, Sprite> liHuiDic = new Dictionary<string, Sprite>();

    //背景
    [Header("第一章 背景")]
    public List<Sprite> spriteBGs = new List<Sprite>();
    private Dictionary<string, Sprite> bGDic = new Dictionary<string, Sprite>();
    private string playerName;


    void Awake()
    {

        // Keys map to list slots by position, so spriteLiHuis needs at least five entries and
        // spriteBGs at least four, or Awake throws.
        liHuiDic["霖"] = spriteLiHuis[0];
        liHuiDic["红"] = spriteLiHuis[1];
        liHuiDic["掠"] = spriteLiHuis[2];
        liHuiDic["夙"] = spriteLiHuis[3];
        liHuiDic["枫"] = spriteLiHuis[4];

        bGDic["背景1"] = spriteBGs[0];
        bGDic["背景2"] = spriteBGs[1];
        bGDic["背景3"] = spriteBGs[2];
        bGDic["背景4"] = spriteBGs[3];

        // 名称变量
        playerName = PlayerPrefs.GetString("PlayerName", "你");
    }

    void Start()
    {
        // Rows must be loaded before the first ShowDialogRow call. The people list is filled after
        // that call, which is still before any button click can apply an effect.
        ReadText(dialogDataFile);
        ShowDialogRow();

        AddPerson("霖");
        AddPerson("红");
        AddPerson("掠");
        AddPerson("夙");
        AddPerson("枫");
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void UpdateText(string _name)
    {
        // Writes into the first TMP_Text found under the name object.
        name.GetComponentInChildren<TMP_Text>().text = _name;
    }

    private void UpdateDialogText(string _text)
    {
        dialogText.text = _text;
    }

    public void ReadText(TextAsset _textAsset)
    {
        // Rows end in LF or CRLF; neither is kept in the last cell.
        dialogRows = _textAsset.text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
    }

    /// <summary>
    /// Scans rows from 1, skipping the header row, for the first row whose id cell equals
    /// dialogIndex, and stops at it. Every row needs at least nine comma cells, or indexing
    /// cells[8] throws.
    /// </summary>
    public void ShowDialogRow()
    {
        for (int i = 1; i < dialogRows.Length; i++)
        {
            string[] cells = dialogRows[i].Split(',');
            // Any row whose id matches and whose position cell is empty clears the portrait,
            // whatever its type. int.Parse runs here only when that cell is empty, because &&
            // short-circuits.
            if (cells[3] == "" && int.Parse(cells[1]) == dialogIndex)
            {
                imageLiHui.sprite = null;
            }
            // Example: with dialogIndex 3, the row "#,3,speaker,中,text,4,,," sets the name,
            // portrait and text, then sets dialogIndex to 4 for the next click. The speaker must
            // then be a liHuiDic key.
            if (cells[0] == "#" && int.Parse(cells[1]) == dialogIndex)
            {
                UpdateBG(cells[8]);
                name.SetActive(true);
                // The name plate is switched on first, so the narrator branch is the only one that
                // hides it; the player-name branch shows the saved name instead of the cell.
                if (isZhuKong(cells))
                {
                    UpdateText(playerName);
                }
                else if (IsPangBai(cells))
                {
                    name.SetActive(false);
                }
                else
                {
                    UpdateText(cells[2]);
                    UpdateLiHui(cells[2], cells[3]);
                }
                UpdateDialogText(cells[4]);
                dialogIndex = int.Parse(cells[5]);
                ActivateDialogPanel();
                break;
            }

            else if (cells[0] == "&" && int.Parse(cells[1]) == dialogIndex)
            {
                UpdateBG(cells[8]);
                nextBotton.gameObject.SetActive(false);
                GenerateOption(i);
                break;
            }

            else if (cells[0] == "*" && int.Parse(cells[1]) == dialogIndex)
            {
                UpdateBG(cells[8]);
                DisactiveDialogPanel();
                GenerateClickTip(clickPosition, i);
                break;
            }

            else if (cells[0] == "END" && int.Parse(cells[1]) == dialogIndex)
            {
                UpdateBG(cells[8]);
                Debug.Log("剧情结束");
                SceneManager.LoadScene(0);
                break;
            }
            Debug.Log("循环次数+1");
        }
    }

    private void GenerateClickTip(Vector2 position, int _index)
    {
        // Both listeners capture cells, so the tip keeps its own row's next id and effect however
        // many rows are shown afterwards.
        var cells = dialogRows[_index].Split(',');
        // 生成点击提示
        GameObject click = Instantiate(clickTip, bgPanel);
        // Sets a world position with z becoming 0, not a position local to bgPanel.
        click.transform.position = position;

        // Listeners run in the order they were added, so the jump to the next row happens before
        // the effect below is applied.
        click.GetComponent<Button>().onClick.AddListener(() => OnClickTipClick(int.Parse(cells[5]), click));


        // 添加按钮触发效果
        click.GetComponent<Button>().onClick.AddListener(() =>
        {
            if (cells[6] != "")
            {
                Debug.Log("添加按钮效果");
                // Strips any CR or LF left in the target so that it can equal a Person name.
                cells[7] = Regex.Replace(cells[7], @"[\r\n]", "");
                // The effect cell has the form name@amount; for example, "@5" gives amount 5. A
                // cell without "@" makes chuanShu[1] throw.
                string[] chuanShu = cells[6].Split('@');
                OptionEffect(chuanShu[0], int.Parse(chuanShu[1]), cells[7]);
            }
        }
        );
    }

    private void DisactiveDialogPanel()
    {
        nextBotton.gameObject.SetActive(false);

        // Only alpha changes, so the panel stays active; panelBottom needs a CanvasGroup
        // component.
        CanvasGroup styleDialog = panelBottom.GetComponent<CanvasGroup>();
        styleDialog.alpha = 0;
    }

    private void ActivateDialogPanel()
    {
        nextBotton.gameObject.SetActive(true);

        CanvasGroup styleDialog = panelBottom.GetComponent<CanvasGroup>();
        styleDialog.alpha = 1;
    }

    static private bool IsPangBai(string[] cells)
    {
        return cells[2] == "旁白";
    }

    private bool isZhuKong(string[] cells)
    {
        return cells[2] == "主控";
    }

    /// <summary>
    /// Recurses to the next row while rows start with "&amp;", so a run of consecutive option rows
    /// becomes one group of buttons. The run must be followed by another row, or the index goes
    /// past the end of dialogRows.
    /// </summary>
    public void GenerateOption(int _index)
    {
        var cells = dialogRows[_index].Split(',');

        if (cells[0] == "&")
        {
            // 生成option
            GameObject option = Instantiate(optionButton, optionGroup);
            option.GetComponentInChildren<TMP_Text>().text = cells[4];

            // 添加按钮触发事件
            option.GetComponent<Button>().onClick.AddListener(() => OnOptionClick(int.Parse(cells[5])));

            // 添加按钮触发效果
            option.GetComponent<Button>().onClick.AddListener(() =>
            {
                if (cells[6] != "")
                {
                    Debug.Log("添加按钮效果");
                    cells[7] = Regex.Replace(cells[7], @"[\r\n]", "");
                    string[] chuanShu = cells[6].Split('@');
                    OptionEffect(chuanShu[0], int.Parse(chuanShu[1]), cells[7]);
                }
            }
            );


            GenerateOption(_index + 1);
        }
    }
    /// <summary>
    /// Effect names other than the two literals do nothing. Every person whose name equals the
    /// target is changed and gets its own floating label, destroyed after 1.6 seconds; a target no
    /// one matches changes nothing.
    /// </summary>
    public void OptionEffect(string _effect, int _param, string _target)
    {
        if (_effect == "好感度加")
        {
            foreach (Person person in people)
            {
                if (person.name == _target)
                {
                    person.likeValue += _param;
                    GameObject like = Instantiate(effect, effectGroup);
                    like.GetComponentInChildren<TMP_Text>().text = "好感度 + " + _param.ToString();
                    Destroy(like, 1.6f);
                }
            }
        }
        else if (_effect == "好感度减")
        {
            foreach (Person person in people)
            {
                if (person.name == _target)
                {
                    person.likeValue -= _param;
                    GameObject like = Instantiate(effect, effectGroup);
                    like.GetComponentInChildren<TMP_Text>().text = "好感度 - " + _param.ToString();
                    Destroy(like, 1.6f);
                }
            }
        }

    }

    private void AddPerson(string name)
    {
        Person person = new Person();
        person.name = name;

        people.Add(person);
    }

    public void OnClickNext()
    {
        // 点击按钮进行下一轮对话
        ShowDialogRow();
    }

    public void OnOptionClick(int _id)
    {
        dialogIndex = _id;

        // 清除旧项目
        for (int i = 0; i < optionGroup.childCount; i++)
        {
            Destroy(optionGroup.GetChild(i).gameObject);
        }

        ShowDialogRow();
    }

    public void OnClickTipClick(int _id, GameObject click)
    {
        dialogIndex = _id;

        ShowDialogRow();

        // The tip is destroyed after ShowDialogRow has run, which may already have spawned a new
        // tip for the next row.
        Destroy(click.gameObject);
    }

    public void UpdateLiHui(string _name, string _position)
    {
        // The portrait changes only for position "中" and a name other than "?"; any other name
        // must be a liHuiDic key.
        if (_position == "中" && _name != "?")
        {
            imageLiHui.sprite = liHuiDic[_name];
        }
    }

    public void UpdateBG(string _bgID)
    {
        // An empty background cell keeps the current background; a non-empty one must be a bGDic
        // key.
        if (_bgID != "")
        {
            bg.sprite = bGDic[_bgID];
        }
    }
}
