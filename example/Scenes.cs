// The example host's scenes and prefabs: it plays the Unity player's part, so since the engine
// scenes are not written, these builders create each scene's objects, components and field values
// (named as the scripts' fields and lookups name them) under a "Canvas" root. Tests build the same
// scenes with Scenes.Register() and Engine.LoadScene(name).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Driver;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Resources paths under which Register stores the prefabs. The scene builders fetch BTItem,
    /// Note and NoteMark through Resources.Load with these same strings, and in this host that only
    /// finds what Register has stored, so Register must run before those scenes load or those
    /// fields get null.
    /// </summary>
    public const string BookCell = "Prefab/MainScene/BookCell";
    public const string BTItem = "Prefab/MainScene/BTItem";
    public const string ScorePage = "Prefab/PlayControl/imgScorePng";
    public const string Note = "Prefab/PlayControl/Note";
    public const string NoteMark = "Prefab/PlayControl/NoteMark";

    /// <summary>Registers every scene builder and every prefab with the engine.</summary>
    public static void Register()
    {
        // Each prefab factory runs once, here, inside Engine.RegisterPrefab, which marks the
        // objects it makes as assets. They stay out of the scene object list, outlive every scene
        // load and are never woken themselves.
        Engine.RegisterPrefab(BookCell, () =>
        {
            // BookCell is a bare root with a child "Button" and a child "Text", so the button and
            // its label are siblings, not one object.
            GameObject cell = Obj("BookCell", null);
            Btn("Button", cell);
            Txt("Text", cell);
            return cell;
        });
        Engine.RegisterPrefab(BTItem, () =>
        {
            // BTItem is itself the button, with its label as a child "Text".
            Button item = Btn("BTItem", null);
            Txt("Text", item.gameObject);
            return item.gameObject;
        });
        Engine.RegisterPrefab(ScorePage, () =>
        {
            RawImage page = Add<RawImage>("imgScorePng", null);
            // The page is given a 1000 by 1000 size, and copies keep it because Engine.CloneTree
            // copies sizeDelta.
            page.rectTransform.sizeDelta = new Vector2(1000, 1000);
            return page.gameObject;
        });
        // Note and NoteMark are single Image objects with no children.
        Engine.RegisterPrefab(Note, () => Add<Image>("Note", null).gameObject);
        Engine.RegisterPrefab(NoteMark, () => Add<Image>("NoteMark", null).gameObject);

        // A scene name must match the name later passed to a scene load, since an unregistered
        // name only logs an error. Registering a name again replaces the earlier builder, because
        // RegisterScene writes a dictionary entry.
        Engine.RegisterScene("LogoScene", LogoScene);
        Engine.RegisterScene("LoginScene", LoginScene);
        Engine.RegisterScene("CourseChoiceScene", CourseChoiceScene);
        Engine.RegisterScene("CourseInfoScene", CourseInfoScene);
        Engine.RegisterScene("LoadingScene", LoadingScene);
        Engine.RegisterScene("NormalPratice", NormalPratice);
        // Scenes whose scripts are not here: only the Canvas.
        foreach (string name in new[] { "ChoiceClassScene", "SignScene", "RankScene", "DificultPratice" })
        {
            Engine.RegisterScene(name, () => Obj("Canvas", null));
        }
    }

    /// <summary>
    /// Like every builder here, this runs inside Engine.ApplySceneLoad with waking deferred. Awake
    /// and OnEnable run only after the whole scene is built and every field is set, and Start
    /// follows on the next Engine.Frame.
    /// </summary>
    static void LogoScene()
    {
        GameObject canvas = Obj("Canvas", null);
        // Both controllers sit on their own children of Canvas, made by Add, and get no field
        // values.
        Add<LogoController>("LogoController", canvas);
        Add<CheckFirstFileController>("CheckFirstFileController", canvas);
    }

    static void LoginScene()
    {
        GameObject canvas = Obj("Canvas", null);
        // The controller sits on its own child of Canvas, while the panels it drives are separate
        // siblings handed over through its fields.
        WelcomeSceneUIController c = Add<WelcomeSceneUIController>("WelcomeSceneUIController", canvas);

        GameObject login = c.LoginPanl = Obj("LoginPanl", canvas);
        c.NameInput = Add<InputField>("NameInput", login);
        c.PasswordInput = Add<InputField>("PasswordInput", login);
        c.LoginBtn = Btn("LoginBtn", login).gameObject;
        c.CodeBtn = CodeButton("CodeBtn", login).gameObject;
        // CodeTimeText is found by name among CodeBtn's direct children, so this line depends on
        // CodeButton having just made a child with exactly that name.
        c.CodeTimeText = c.CodeBtn.transform.Find("CodeTimeText").GetComponent<Text>();
        c.RegisterOpenBtn = Btn("RegisterOpenBtn", login);

        // The register panel and, below, the version panel start inactive, so only LoginPanl shows
        // at first. Scripts under them are not woken until their panel is activated.
        GameObject reg = c.RegissterPanl = Obj("RegissterPanl", canvas, false);
        c.PhoneInput = Add<InputField>("PhoneInput", reg);
        c.AuthCodeInput = Add<InputField>("AuthCodeInput", reg);
        c.CodeInput = Add<InputField>("CodeInput", reg);
        // Unlike CodeBtn, Reg_CodeBtn is kept as a Button, and its CodeTimeText is not looked up
        // here.
        c.Reg_CodeBtn = CodeButton("Reg_CodeBtn", reg);
        c.RegisterBtn = Btn("RegisterBtn", reg);
        c.BackBtn = Btn("BackBtn", reg);

        GameObject version = c.CheckVesionPanl = Obj("CheckVesionPanl", canvas, false);
        c.ShowVesionText = Txt("ShowVesionText", version);
        c.DescribeText = Txt("DescribeText", version);
        c.UpdateBtn = Btn("UpdateBtn", version).gameObject;
        c.CloseBtn = Btn("CloseBtn", version).gameObject;
    }

    /// <summary>A code button: its label "Text" and its countdown "CodeTimeText" (hidden).</summary>
    static Button CodeButton(string name, GameObject parent)
    {
        // Both texts are direct children of the button, which lets transform.Find("CodeTimeText")
        // on the button reach the countdown. The countdown starts empty and inactive.
        Button b = Btn(name, parent);
        Txt("Text", b.gameObject, "获取验证码");
        Txt("CodeTimeText", b.gameObject, "", false);
        return b;
    }

    static void CourseChoiceScene()
    {
        GameObject canvas = Obj("Canvas", null);
        // CourseController gets its own object, and the four course buttons below are made as its
        // children rather than as children of the Canvas.
        CourseController list = Add<CourseController>("CourseController", canvas);
        list.bookIndexText = Txt("bookIndexText", canvas);

        // The update panel starts inactive, and its controller is added to the panel object
        // itself, so its Awake waits until the panel is shown. Inside it, Panel1 starts visible,
        // while LoadSliPanl and Panel2 start hidden.
        GameObject update = Obj("CourseUpdatePanl", canvas, false);
        CourseUpdateController u = update.AddComponent<CourseUpdateController>();
        u.CloseBtn = Btn("CloseBtn", update);
        u.UpdateBtn = Btn("UpdateBtn", update);
        // BtnTxt is the update button's label: a child of that button, with a starting text.
        u.BtnTxt = Txt("BtnTxt", u.UpdateBtn.gameObject, "下载");
        u.Panel1 = Obj("Panel1", update);
        u.ContentText = Txt("ContentText", u.Panel1);
        u.LoadSliPanl = Obj("LoadSliPanl", u.Panel1, false);
        u.LoadSliImg = Add<Image>("LoadSliImg", u.LoadSliPanl);
        u.LoadTxt = Txt("LoadTxt", u.LoadSliPanl);
        u.Panel2 = Obj("Panel2", update, false);
        u.ContinueBtn = Btn("ContinueBtn", u.Panel2);
        u.CancelBtn = Btn("CancelBtn", u.Panel2);

        // Course items 1..4; an item whose course is not in the config hides itself.
        for (int i = 1; i <= 4; i++)
        {
            // The items are named Course1 to Course4 and get courseIndex 1 to 4 to match. Each
            // keeps its Button, a child "Text" and its controller on one object, and all four
            // share the one update panel.
            Button b = Btn("Course" + i, list.gameObject);
            Txt("Text", b.gameObject);
            CourseItemController item = b.gameObject.AddComponent<CourseItemController>();
            item.courseIndex = i;
            item.CourseUpdatePanl = update;
        }

        // The book panel starts hidden, and BookBtn, a sibling on the Canvas, holds the reference
        // to it. Content starts with no children.
        GameObject books = Obj("BookPanl", canvas, false);
        BookController bc = books.AddComponent<BookController>();
        bc.CloseBtn = Btn("CloseBtn", books).gameObject;
        bc.Content = Obj("Content", books);
        Btn("BookBtn", canvas).gameObject.AddComponent<BookBtnController>().BookPanl = books;

        // ConnectBtn's controller is given two hidden panels: "panel", holding the tgBT and tgUsb
        // toggles, and btPanel, which carries its own BTConnectPanel.
        ConnectBtnController con = Btn("ConnectBtn", canvas).gameObject.AddComponent<ConnectBtnController>();
        con.panel = Obj("panel", canvas, false);
        con.tgBT = Add<Toggle>("tgBT", con.panel);
        con.tgUsb = Add<Toggle>("tgUsb", con.panel);
        con.btnClose = Btn("btnClose", con.panel);
        con.btPanel = Obj("btPanel", canvas, false);
        BTConnectPanel bt = con.btPanel.AddComponent<BTConnectPanel>();
        bt.btnClose = Btn("btnClose", con.btPanel);
        bt.Content = Obj("Content", con.btPanel);
        // ItemPrefab is the registered BTItem asset itself, not a copy, and it is null if Register
        // has not stored it.
        bt.ItemPrefab = (GameObject)Resources.Load(BTItem);

        LoginOutController lo = Btn("LoginOut", canvas).gameObject.AddComponent<LoginOutController>();
        // The tip panel starts hidden; its three buttons are fields of the controller on the
        // LoginOut button.
        lo.LoginOutTipPanl = Obj("LoginOutTipPanl", canvas, false);
        lo.TipCloseBtn = Btn("TipCloseBtn", lo.LoginOutTipPanl);
        lo.CloseBtn = Btn("CloseBtn", lo.LoginOutTipPanl);
        lo.LoginOutBtn = Btn("LoginOutBtn", lo.LoginOutTipPanl);

        // These five buttons get their controllers and no field values.
        Btn("SignBtn", canvas).gameObject.AddComponent<SignBtnController>();
        Btn("RankBtn", canvas).gameObject.AddComponent<RankBtnController>();
        Btn("LogBtn", canvas).gameObject.AddComponent<LogBtnController>();
        Btn("ShopBtn", canvas).gameObject.AddComponent<ShopBtnController>();
        Btn("TaskBtn", canvas).gameObject.AddComponent<TaskBtnController>();
    }

    static void CourseInfoScene()
    {
        GameObject canvas = Obj("Canvas", null);
        CourseInfoController c = Add<CourseInfoController>("CourseInfoController", canvas);
        // TitleText receives the text's GameObject, while BookText receives the Text component
        // itself.
        c.TitleText = Txt("TitleText", canvas).gameObject;
        c.BookText = Txt("BookText", canvas);
        c.closeBtn = Btn("closeBtn", canvas).gameObject;
        c.musicPracticeBtn = Btn("musicPracticeBtn", canvas).gameObject;
        c.PracticePanl = Obj("PracticePanl", canvas);
        c.PracticeBtn = Btn("PracticeBtn", c.PracticePanl).gameObject;
        // ScorePanlList is a fresh list filled in order, so index 0 is ScorePanl1 and index 3 is
        // ScorePanl4. Each panel has a txtScoreTitle child that no field holds.
        c.ScorePanlList = new List<GameObject>();
        for (int i = 1; i <= 4; i++)
        {
            GameObject panel = Obj("ScorePanl" + i, c.PracticePanl);
            Txt("txtScoreTitle", panel);
            c.ScorePanlList.Add(panel);
        }
        Btn("MovieBtn", canvas).gameObject.AddComponent<MovieBtnController>();
    }

    static void LoadingScene()
    {
        GameObject canvas = Obj("Canvas", null);
        Image progress = Add<Image>("ProgressImage", canvas);
        // The bar starts empty, with fillAmount 0, before the controller receives it.
        progress.fillAmount = 0f;
        Add<LoadingSceneController>("LoadingSceneController", canvas).ProgressImage = progress;
    }

    static void NormalPratice()
    {
        GameObject canvas = Obj("Canvas", null);
        PraticeControl p = Add<PraticeControl>("PraticeControl", canvas);
        p.txtTitle = Txt("txtTitle", canvas);
        p.txtTimeElapse = Txt("txtTimeElapse", canvas);
        // Both prefabs come from Register's table, and notePrefabs starts as an empty list.
        p.notePrefab = (GameObject)Resources.Load(Note);
        p.noteMarkPrefab = (GameObject)Resources.Load(NoteMark);
        p.notePrefabs = new List<GameObject>();
        // The accompaniment AudioSource sits on its own child of Canvas, and no field set here
        // points to it.
        Add<AudioSource>("accompaniment", canvas);

        // ImagePanl and the two images are children of scrollContent, not of the Canvas.
        GameObject scroll = Obj("scrollContent", canvas);
        p.ImagePanl = Obj("ImagePanl", scroll);
        p.imgMeasureBG = Add<Image>("imgMeasureBG", scroll);
        p.imgSystemCursor = Add<Image>("imgSystemCursor", scroll);

        p.panelPlay = Obj("panelPlay", canvas);
        p.btnStart = Btn("btnStart", p.panelPlay);
        p.btnPause = Btn("btnPause", p.panelPlay);
        p.btnStop = Btn("btnStop", p.panelPlay);
        p.btnReplay = Btn("btnReplay", p.panelPlay);
        p.panelSound = Obj("panelSound", canvas);
        p.btnAccompanimentState = Btn("btnAccompanimentState", p.panelSound);
        // The accompaniment state panel starts shown and the metronome panel starts hidden; each
        // is a child of its own button.
        p.btnAccompanimentStatePanl = Obj("btnAccompanimentStatePanl", p.btnAccompanimentState.gameObject);
        p.btnMetro = Btn("btnMetro", p.panelSound);
        p.btnMetroPanl = Obj("btnMetroPanl", p.btnMetro.gameObject, false);

        p.btnPlayback = Btn("btnPlayback", canvas);
        p.btnBack = Btn("btnBack", canvas);
        p.btnLink = Btn("btnLink", canvas);
        p.btnClose = Btn("btnClose", canvas);
        p.sliderPlayImg = Add<Image>("sliderPlayImg", canvas);
        // Eight images, start1Arr0 to start1Arr7, fill indices 0 to 7, and all of them start
        // inactive.
        p.start1Arr = new Image[8];
        for (int i = 0; i < 8; i++) p.start1Arr[i] = Add<Image>("start1Arr" + i, canvas, false);

        // The end panel starts hidden and holds an "info" text plus the two end buttons.
        p.endInfoObj = Obj("endInfoObj", canvas, false);
        Txt("info", p.endInfoObj);
        p.btnEnd = Btn("btnEnd", p.endInfoObj);
        p.btnAgain = Btn("btnAgain", p.endInfoObj);
    }

    /// <summary>
    /// Makes a named GameObject. With no parent it becomes a scene root, which the next scene load
    /// destroys unless it is kept. SetParent with false keeps the child's local values, and an
    /// inactive object is switched off after it is parented.
    /// </summary>
    static GameObject Obj(string name, GameObject parent, bool active = true)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        if (!active) go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Every call makes a new GameObject named name for its one component, so components only share
    /// an object when added later with AddComponent, as the builders do for controllers.
    /// </summary>
    static T Add<T>(string name, GameObject parent, bool active = true) where T : Component
    {
        return Obj(name, parent, active).AddComponent<T>();
    }

    /// <summary>
    /// A button's object carries an Image, added before the Button.
    /// </summary>
    static Button Btn(string name, GameObject parent, bool active = true)
    {
        GameObject go = Obj(name, parent, active);
        go.AddComponent<Image>();
        return go.AddComponent<Button>();
    }

    /// <summary>
    /// The text defaults to empty, and the active flag is applied before the text is set.
    /// </summary>
    static Text Txt(string name, GameObject parent, string text = "", bool active = true)
    {
        Text t = Add<Text>(name, parent, active);
        t.text = text;
        return t;
    }
}
