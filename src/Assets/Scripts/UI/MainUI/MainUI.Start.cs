/*
 * Builds the whole menu canvas once at startup, then leaves the per-stage flow to the `stage`
 * field, which every button handler below checks before changing. The main page holds the world
 * and mission dropdowns and the launch, multiplayer, mechlab, quit and update icons. The
 * multiplayer setup page is a child of the main page and starts one screen width to its right.
 * Player name, team, map and mission choices are written straight into `reader.quickSettings`, and
 * `SaveSettings` persists them. The loading bar and the swipe overlay are also created here and
 * driven later through `ProgressLoadingBar` and `SwipeReset`.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public partial class MainUI : MonoBehaviour
{
    void Start()
    {
        // Loaded first because every icon below fetches its texture by name from
        // `manifestTextures`.
        manifestTextures = Main.LoadTextures(Main.reader.mech3ZbdLocation, null, "rimage.zbd");

        // The first instance to start becomes the shared `mainUI`, and later instances leave it
        // unchanged.
        if (mainUI == null)
        {
            mainUI = this;
        }

        _fonts = ZFont.GetAllFonts();

        gameCanvas = gameObject.GetComponent<Canvas>();

        defaultMaterial = new Material(Shader.Find("UnMech3/UI/Default"));
        // HUD and rGUI are transparent full layers with raycasting off, so they never take clicks
        // meant for the buttons drawn inside them.
        HUD = CreateImageRect(gameCanvas.transform);
        HUD.raycastTarget = false;
        HUD.color = Color.clear;

        rGUI = CreateImageRect(gameCanvas.transform);
        rGUI.raycastTarget = false;
        rGUI.color = Color.clear;

        page_Main = CreateEmptyRect(rGUI.rectTransform);
        page_MultiplayerSetup = CreateEmptyRect(page_Main);
        // Being a child of page_Main, this page moves with it, so shifting page_Main left by one
        // screen width brings the setup page into view.
        page_MultiplayerSetup.Translate(Screen.width, 0, 0, Space.Self); //start it offscreen.
        {
            var playerName = inputField1;
            var ipField = inputField1;
            var portField = inputField1;

            playerName.transform.SetParent(page_MultiplayerSetup, false);
            playerName.placeholder.gameObject.GetComponent<Text>().text = "Player name";
            playerName.text = reader.quickSettings.playerName;
            playerName.transform.Translate(0, 64, 0);
            // Every keystroke writes the name into quickSettings, but it is only saved to disk
            // when the launch button runs `SaveSettings`.
            playerName.onValueChanged.AddListener(delegate (string a) { reader.quickSettings.playerName = playerName.text; });

            ipField.transform.SetParent(page_MultiplayerSetup, false);
            ipField.placeholder.gameObject.GetComponent<Text>().text = "IP Address";
            ipField.transform.Translate(0, 32, 0);
            // The IP field has no change listener, so its text reaches `lastServer` only when
            // launch is pressed.
            ipField.text = Main.reader.quickSettings.lastServer;

            portField.transform.SetParent(page_MultiplayerSetup, false);
            portField.placeholder.gameObject.GetComponent<Text>().text = "Port";
            // IntegerNumber only limits what can be typed; an empty or out-of-range entry still
            // fails `TryParse` below.
            portField.contentType = InputField.ContentType.IntegerNumber;
            portField.text = Main.reader.quickSettings.lastPort;

            RawImage launchIcon = CreateRawImageRect(page_MultiplayerSetup);
            launchIcon.texture = ZTexture.GetTexture(manifestTextures, "icon_launch_yellow");
            SetRectSize(launchIcon.rectTransform, launchIcon.texture.width, launchIcon.texture.height);
            launchIcon.rectTransform.pivot = new Vector2(1, 0);
            // With the pivot at the bottom-right, the icon's corner sits 128 units in from the
            // bottom-right screen corner; on a 1920x1080 screen that is (960,-540)+(-128,128) =
            // (832,-412).
            launchIcon.rectTransform.localPosition = new Vector3(Screen.width / 2f, -Screen.height / 2f, 0) + new Vector3(-128, 128, 0);
            launch = launchIcon.gameObject.AddComponent<Button>();
            launch.onClick.AddListener(() => {
                // Ignored outside MultiplayerSetup, so repeated clicks after the stage has moved
                // on do nothing.
                if (stage == Stage.MultiplayerSetup)
                {
                    stage = Stage.MultiplayerJoining; // move from this page to the Lobby.
                    int port = 0;
                    // On a failed parse `port` stays 0, and "0" is what gets stored in `lastPort`
                    // below.
                    int.TryParse(portField.text, out port);
                    reader.quickSettings.map = "c3"; //These will be set by the server.
                    reader.quickSettings.mission = "readerm1";
                    reader.quickSettings.lastServer = ipField.text;
                    reader.quickSettings.lastPort = port.ToString();
                    string usedIP = NetWrapper.GetIP(ipField.text);
                    Main.reader.network.QuickJoin(usedIP, port);
                    // The property is read only for its side effect, and the value is discarded.
                    _ = Main.reader.netBenchWrapper; // listening before the server's first packets arrive
                    Main.reader.SaveSettings();
                }
            });

            {//backbutton
                RawImage backIcon = CreateRawImageRect(page_MultiplayerSetup);
                backIcon.texture = ZTexture.GetTexture(manifestTextures, "icon_replay_red");
                SetRectSize(backIcon.rectTransform, backIcon.texture.width, backIcon.texture.height);
                backIcon.rectTransform.pivot = new Vector2(0, 0);
                backIcon.rectTransform.localPosition = new Vector3(-Screen.width / 2f, -Screen.height / 2f, 0) + new Vector3(128, 128, 0);
                launch = backIcon.gameObject.AddComponent<Button>();
                launch.onClick.AddListener(() => { stage = Stage.BackToMain; });
            }

            {//abort button on C3 lobby
                RawImage backIcon = CreateRawImageRect(page_MultiplayerSetup);
                backIcon.texture = ZTexture.GetTexture(manifestTextures, "icon_replay_red");
                SetRectSize(backIcon.rectTransform, backIcon.texture.width, backIcon.texture.height);
                backIcon.rectTransform.pivot = new Vector2(1, 0);
                // This is the same corner formula as the back button but with a right pivot, and
                // the Translate below adds a further screen width; on 1920 wide the right edge
                // lands at -960+128+1920 = 1088, past the page's right edge of 960.
                backIcon.rectTransform.localPosition = new Vector3(-Screen.width / 2f, -Screen.height / 2f, 0) + new Vector3(128, 128, 0);
                backIcon.rectTransform.Translate(Screen.width, 0, 0, Space.Self); //start it offscreen.
                launch = backIcon.gameObject.AddComponent<Button>();
                launch.onClick.AddListener(() => {
                    // Only acts in the lobby stage; when networked it drops admin rights and shuts
                    // the network down before returning to the main stage.
                    if (stage == Stage.MultiplayerLobby)
                    {
                        if (networked)
                        {
                            reader.netBenchWrapper.admin = false;
                            reader.network.ShutDown();
                        }
                        stage = Stage.BackToMain;
                    }
                });
            }

            Dropdown teamDropDown = dropDown1;
            teamDropDown.gameObject.transform.SetParent(page_MultiplayerSetup);
            teamDropDown.transform.localPosition = Vector3.zero;
            teamDropDown.transform.Translate(-192, 32, 0, Space.Self);
            // Like the abort button, this sits a further screen width to the right inside the
            // setup page.
            teamDropDown.transform.Translate(Screen.width, 0, 0, Space.Self); //start it offscreen.

            teamDropDown.ClearOptions();
            List<Dropdown.OptionData> itemList = new List<Dropdown.OptionData>();
            Dropdown.OptionData newitem;
            // The dropdown index is what gets stored as `quickSettings.team`, so saved values rely
            // on `IFF.teams.Values` enumerating in the same order each run.
            foreach (IFF team in IFF.teams.Values)
            {
                newitem = new Dropdown.OptionData(team.demonym);
                itemList.Add(newitem);
            }
            teamDropDown.AddOptions(itemList);
            // The saved value is assigned before the listener is attached, so restoring it does
            // not write back into quickSettings.
            teamDropDown.value = reader.quickSettings.team; //where the references get real bad lol.
            teamDropDown.onValueChanged.AddListener(delegate (int a) { reader.quickSettings.team = teamDropDown.value; });

            Text teamLabel = CreateTextRect(ZFont.GetByName(fonts, "main_green"), page_MultiplayerSetup);
            teamLabel.text = "Play as:";
            teamLabel.rectTransform.position = teamDropDown.transform.position;
            // Shifts the label left by the dropdown's full width so it sits beside the dropdown.
            teamLabel.transform.Translate(-(teamDropDown.transform as RectTransform).sizeDelta.x, 0, 0, Space.Self);
        }

        commonBG = CreateRawImageRect(gameCanvas.transform);
        // The background gets its own copy of the material so that setting `_Scroll` on it leaves
        // `defaultMaterial` unchanged for other users; the scroll vector works out to (0.0625,
        // -0.0625).
        commonBG.material = Instantiate(defaultMaterial);
        commonBG.texture = ZTexture.GetTexture(manifestTextures, "common_background");
        SetRectSize(commonBG.rectTransform, Screen.width, Screen.height);
        commonBG.material.SetVector("_Scroll", (new Vector2(0.125f, -0.125f) / 2));

        cursorUI = CreateImageRect(rGUI.transform);
        cursorUI.sprite = sprite_UI_cursorOrange;
        SetRectSize(cursorUI.rectTransform, sprite_UI_cursorOrange.rect.width, sprite_UI_cursorOrange.rect.height);
        cursorUI.rectTransform.gameObject.name = "Cursor";
        cursorUI.raycastTarget = false;
        // The OS cursor is hidden and `cursorUI` is drawn in its place; raycasting is off on it so
        // it never swallows the click under it.
        Cursor.visible = false;

        dropDownWorld = dropDown1;
        dropDownWorld.gameObject.transform.SetParent(page_Main.transform);
        dropDownWorld.transform.localPosition = Vector3.zero;
        dropDownWorld.transform.Translate(0, 0, 0, Space.Self);
        dropDownWorld.ClearOptions();
        var wList = new List<Dropdown.OptionData>();
        Dropdown.OptionData wNewitem = new Dropdown.OptionData("c1");
        wList.Add(wNewitem);
        wNewitem = new Dropdown.OptionData("c2");
        wList.Add(wNewitem);
        wNewitem = new Dropdown.OptionData("c3");
        wList.Add(wNewitem);
        wNewitem = new Dropdown.OptionData("c4");
        wList.Add(wNewitem);
        wNewitem = new Dropdown.OptionData("c4b");
        wList.Add(wNewitem);
        wNewitem = new Dropdown.OptionData("t1");
        wList.Add(wNewitem);

        dropDownWorld.AddOptions(wList);
        // This is a linear search for the saved map name; "c3" matches at index 2. If no option
        // matches, the dropdown value is left as it is.
        int index = 0;
        foreach (Dropdown.OptionData map in dropDownWorld.options)
        {
            if (map.text == reader.quickSettings.map)
            {
                // Set before the listener at the next statement is attached, so restoring the map
                // does not refill the missions or save settings.
                dropDownWorld.value = index;
                break;
            }
            index++;
        }

        // A map change updates both `quickSettings.map` and `reader.cWorld`, rebuilds the mission
        // list for the new world and saves.
        dropDownWorld.onValueChanged.AddListener(delegate (int a) { reader.quickSettings.map = dropDownWorld.options[dropDownWorld.value].text; reader.cWorld = dropDownWorld.options[dropDownWorld.value].text; FillMissionDropDown(); reader.SaveSettings(); });

        {//setupworlds label
            Text worldDropdownLabel = CreateTextRect(ZFont.GetByName(fonts, "main_green"), page_Main.transform);
            worldDropdownLabel.text = "OP mission area:";
            worldDropdownLabel.rectTransform.position = dropDownWorld.transform.position;
            // Moves the label left by half the dropdown's width and up by its height, placing it
            // above the dropdown's left half.
            worldDropdownLabel.transform.Translate(-(dropDownWorld.transform as RectTransform).sizeDelta.x / 2, (dropDownWorld.transform as RectTransform).sizeDelta.y, 0, Space.Self);
        }

        dropDownMission = dropDown1;
        dropDownMission.gameObject.transform.SetParent(page_Main.transform);
        dropDownMission.transform.localPosition = Vector3.zero;
        dropDownMission.transform.Translate(192, 0, 0, Space.Self);
        // Read before `FillMissionDropDown` runs, so the match below uses the mission as it was
        // stored before the list was built.
        string savedMission = reader.quickSettings.mission;
        FillMissionDropDown();
        index = 0;
        foreach (Dropdown.OptionData map in dropDownMission.options)
        {
            if (map.text == savedMission)
            {
                dropDownMission.value = index;
                // A chained assignment that sets both `reader.cMap` and `quickSettings.mission` to
                // the matched text; with no match neither is touched.
                reader.quickSettings.mission = reader.cMap = map.text;
                break;
            }
            index++;
        }

        dropDownMission.onValueChanged.AddListener(delegate (int a) { reader.quickSettings.mission = dropDownMission.options[dropDownMission.value].text; reader.cMap = dropDownMission.options[dropDownMission.value].text; reader.SaveSettings(); });
        {//setup mission label
            Text missionDropdownLabel = CreateTextRect(ZFont.GetByName(fonts, "main_green"), page_Main.transform);
            missionDropdownLabel.text = "Mission metadata:";
            missionDropdownLabel.rectTransform.position = dropDownMission.transform.position;
            missionDropdownLabel.transform.Translate(-(dropDownMission.transform as RectTransform).sizeDelta.x / 2, (dropDownMission.transform as RectTransform).sizeDelta.y, 0, Space.Self);
        }

        {//launch icon
        RawImage launchIcon = CreateRawImageRect(page_Main.transform);
            launchIcon.texture = ZTexture.GetTexture(manifestTextures, "icon_launch_yellow");
            SetRectSize(launchIcon.rectTransform, launchIcon.texture.width, launchIcon.texture.height);
            launchIcon.rectTransform.pivot = new Vector2(1, 0);
            launchIcon.rectTransform.localPosition = new Vector3(Screen.width / 2f, -Screen.height / 2f, 0) + new Vector3(-128, 128, 0);
            launch = launchIcon.gameObject.AddComponent<Button>();
            launch.onClick.AddListener(delegate ()
            {
                // The mechlab check comes before the stage check, so the message appears from any
                // stage when no variant has been chosen.
                if (Main.lastMechlabVariant == null)
                {
                    MessageBox.QuickMessageBox("A 'Mech must be selected on the Mechlab.");
                    return;
                }
                if (stage == Stage.Main)
                {
                    stage = Stage.PrepareLaunch;
                    return;
                }
            });

            {//launch icon label
                Text launchLabel = CreateTextRect(ZFont.GetByName(fonts, "wepstring_yellow"), launchIcon.rectTransform);
                launchLabel.text = "LAUNCH";
                launchLabel.rectTransform.localPosition = new Vector3(-15, -16, 0);
            }
        }

        {//multiplayer launch icon
            RawImage launchIcon = CreateRawImageRect(page_Main.transform);
            launchIcon.texture = ZTexture.GetTexture(manifestTextures, "icon_abort_red");
            SetRectSize(launchIcon.rectTransform, launchIcon.texture.width, launchIcon.texture.height);
            launchIcon.rectTransform.pivot = new Vector2(1, 0);
            launchIcon.rectTransform.localPosition = new Vector3(Screen.width / 2f, -Screen.height / 2f, 0) + new Vector3(-304, 128, 0);
            launch = launchIcon.gameObject.AddComponent<Button>();
            // The multiplayer icon sits 304 units in from the right edge, left of the launch icon,
            // and only moves on from the Main stage.
            launch.onClick.AddListener(delegate () { if (stage == Stage.Main) { stage = Stage.MultiplayerSetup_Goto; } });

            {//multiplayer launch icon label
                Text launchLabel = CreateTextRect(ZFont.GetByName(fonts, "wepstring_yellow"), launchIcon.rectTransform);
                launchLabel.text = "MULTIPLAYER";
                launchLabel.rectTransform.localPosition = new Vector3(-15, -16, 0);
            }
        }

        {//quit icon
            RawImage quitIcon = CreateRawImageRect(page_Main.transform);
            quitIcon.texture = ZTexture.GetTexture(manifestTextures, "icon_replay_red");
            SetRectSize(quitIcon.rectTransform, quitIcon.texture.width, quitIcon.texture.height);
            quitIcon.rectTransform.pivot = new Vector2(0, 0);
            quitIcon.rectTransform.localPosition = new Vector3(-Screen.width / 2f, -Screen.height / 2f, 0) + new Vector3(128, 128, 0);
            launch = quitIcon.gameObject.AddComponent<Button>();
            launch.onClick.AddListener(delegate () { Application.Quit(); });

            {//quit icon label
                Text quitLabel = CreateTextRect(ZFont.GetByName(fonts, "wepstring_yellow"), quitIcon.rectTransform);
                quitLabel.text = "QUIT";
                quitLabel.rectTransform.localPosition = new Vector3(15, -16, 0);
            }
        }


        {//update icon
            RawImage updateIcon = CreateRawImageRect(page_Main.transform);
            updateIcon.texture = ZTexture.GetTexture(manifestTextures, "icon_salvage_yellow");
            SetRectSize(updateIcon.rectTransform, updateIcon.texture.width, updateIcon.texture.height);
            updateIcon.rectTransform.pivot = new Vector2(0, 0);
            updateIcon.rectTransform.localPosition = new Vector3(-Screen.width / 2f, -Screen.height / 2f, 0) + new Vector3(256, 128, 0);
            launch = updateIcon.gameObject.AddComponent<Button>();
            launch.onClick.AddListener(delegate () {
                try
                {
                    // The updater is started as a separate process and the game then quits. Any
                    // exception, such as a missing batch file, is caught and reported instead of
                    // quitting. The "x" argument is passed through unchanged.
                    System.Diagnostics.Process proc = new System.Diagnostics.Process()
                    {
                        StartInfo = new System.Diagnostics.ProcessStartInfo()
                        {
                            //working directory is "build/mech3unity_Data/..", the updater is located in "build/.."
                            WorkingDirectory = Application.dataPath + "/../../",
                            FileName = "UnMechUpdater.bat",
                            Arguments = "x",
                            CreateNoWindow = false
                        }
                    };
                    proc.Start();
                    Application.Quit();
                }
                catch
                {
                    MessageBox.QuickMessageBox("Updater batch file not found!");
                }
            });

            {//update icon label
                Text updateLabel = CreateTextRect(ZFont.GetByName(fonts, "wepstring_yellow"), updateIcon.rectTransform);
                updateLabel.text = "UPDATE";
                updateLabel.rectTransform.localPosition = new Vector3(15, -16, 0);
            }
        }

        {
            RawImage mechLabIcon = CreateRawImageRect(page_Main.transform);
            mechLabIcon.texture = ZTexture.GetTexture(manifestTextures, "icon_lab_red");
            SetRectSize(mechLabIcon.rectTransform, mechLabIcon.texture.width, mechLabIcon.texture.height);
            mechLabIcon.rectTransform.pivot = new Vector2(1, 0);
            mechLabIcon.rectTransform.localPosition = new Vector3(Screen.width / 2f, -Screen.height / 2f, 0) + new Vector3(-432, 128, 0);
            Button butLab = mechLabIcon.gameObject.AddComponent<Button>();
            butLab.onClick.AddListener(delegate () {
                if (stage == Stage.Main)
                {
                    // A new MechLab is created only when none is open, so repeated clicks do not
                    // stack several of them.
                    if (mechLab == null)
                    {
                        mechLab = new MechLab(Main.lastMechlabVariant);
                    }
                }
            });
            {//mechlab label
                Text mechLabLabel = CreateTextRect(ZFont.GetByName(fonts, "wepstring_yellow"), mechLabIcon.rectTransform);
                mechLabLabel.text = "MECHLAB";
                mechLabLabel.rectTransform.localPosition = new Vector3(-15, -16, 0);
            }
        }


        {
            //duplicate mechlab icon in multiplayer screen
            RawImage mechLabIcon = CreateRawImageRect(page_Main.transform);
            mechLabIcon.texture = ZTexture.GetTexture(manifestTextures, "icon_lab_red");
            SetRectSize(mechLabIcon.rectTransform, mechLabIcon.texture.width, mechLabIcon.texture.height);
            mechLabIcon.rectTransform.pivot = new Vector2(1, 0);
            // This sits two screen widths to the right of the main page, at w/2 - 688 + 2w, so it
            // only shows when the pages are shifted by that much.
            mechLabIcon.rectTransform.localPosition = new Vector3(Screen.width / 2f, -Screen.height / 2f, 0);
            mechLabIcon.rectTransform.Translate(-688, 128, 0, Space.Self); //UMCC offset.
            mechLabIcon.rectTransform.Translate(Screen.width * 2, 0, 0, Space.Self); //start it offscreen.
            Button butLab = mechLabIcon.gameObject.AddComponent<Button>();
            butLab.onClick.AddListener(delegate () {
                // Unlike the main-page mechlab button, this one opens the lab only from the lobby
                // stage.
                if (stage == Stage.MultiplayerLobby)
                {
                    if (mechLab == null)
                    {
                        mechLab = new MechLab(Main.lastMechlabVariant);
                    }
                }
            });
            Text multiLaunchLabel = CreateTextRect(ZFont.GetByName(fonts, "wepstring_yellow"), mechLabIcon.rectTransform);
            multiLaunchLabel.text = "MECHLAB";
            multiLaunchLabel.rectTransform.localPosition = new Vector3(-15, -16, 0);
        }

        HUDdock = HDock.Create();



        // Canvas children draw in sibling order, so these calls put page_Main last among rGUI's
        // children. The setup page becomes last among page_Main's children and draws over the main
        // icons.
        page_Main.SetAsLastSibling();
        page_MultiplayerSetup.SetAsLastSibling();

        // The background goes first so that it is drawn behind everything else on the canvas.
        commonBG.rectTransform.SetAsFirstSibling();
        var version = CreateTextRect(ZFont.GetByName(fonts, "ia_small_green"), gameCanvas.transform);
        version.text = "Unity Mech3 " + Application.version;
        version.rectTransform.pivot = new Vector2(0, 1);
        // With a top-left pivot, the version text sits 16 units in from the top-left screen
        // corner.
        version.rectTransform.localPosition = new Vector3(-Screen.width / 2f + 16, Screen.height / 2f - 16);

        loadingBar1 = CreateImageRect(gameCanvas.transform);
        loadingBar1.sprite = sprite_progressFilled;
        SetRectSizeToSprite(loadingBar1);
        loadingBar1.raycastTarget = false;
        // With Filled and Horizontal, `fillAmount` controls how much of the sprite's width is
        // shown; 0 starts the bar empty.
        loadingBar1.type = Image.Type.Filled;
        loadingBar1.fillMethod = Image.FillMethod.Horizontal;
        loadingBar1.fillAmount = 0f;
        loadingBar1.rectTransform.localPosition = Vector3.zero;

        // The frame is cloned from the filled bar so it copies its size and settings, then
        // switched to the unfilled sprite and the Simple type.
        loadingBar1Parent = GameObject.Instantiate(loadingBar1.gameObject).GetComponent<Image>();
        loadingBar1Parent.sprite = sprite_progressUnfilled;
        loadingBar1Parent.rectTransform.SetParent(gameCanvas.transform);
        SetRectSizeToSprite(loadingBar1Parent);
        loadingBar1Parent.type = Image.Type.Simple;
        loadingBar1Parent.raycastTarget = false;
        loadingBar1Parent.rectTransform.localPosition = Vector3.zero;
        // Reparenting the filled bar under the frame means hiding or showing the frame controls
        // both, and the bar draws on top of its frame.
        loadingBar1.rectTransform.SetParent(loadingBar1Parent.rectTransform);
        // The bar starts hidden and only appears once `ProgressLoadingBar` is called.
        loadingBar1Parent.gameObject.SetActive(false);

        swipe = CreateImageRect(gameCanvas.transform);
        swipe.raycastTarget = false;
        // The swipe image covers the whole screen with raycasting off, so it can cover the view
        // without blocking input.
        SetRectSize(swipe.rectTransform, Screen.width, Screen.height);
        swipeMat = new Material(Shader.Find("UnMech3/UI/Swipe"));
        swipe.material = swipeMat;
        // The property IDs are cached before `SwipeReset` runs because it sets the material
        // through these IDs.
        mat_swipeOpen = Shader.PropertyToID("_SwipeOpen");
        mat_swipeClose = Shader.PropertyToID("_SwipeClose");
        mat_swipeLetterOpen = Shader.PropertyToID("_LetterOpen");
        mat_swipeColor = Shader.PropertyToID("_Color");
        SwipeReset();

        ZFont dropDownFont = ZFont.GetByName(fonts, "main_darkgreen");
        default2DSkin = Resources.Load("UIPrefabs/2DSkin") as GUISkin;
        // Styles 0 and 1 of the loaded skin receive the dropdown background and the font colour,
        // and the skin's font is set from `main_darkgreen`.
        default2DSkin.customStyles[0].normal.background = sprite_dropDownGraphic2.texture;
        default2DSkin.font = dropDownFont.typeFace;
        default2DSkin.customStyles[1].normal.textColor = dropDownFont.color;

        SatMap.LoadSatmaps();
    }

    /// <summary>
    /// Shows the bar, sets the fill fraction, and moves the frame to the end of the canvas's
    /// children so it draws over everything else there. Unity clamps `fillAmount` to 0..1, so 0.5
    /// shows half the bar and 1.5 shows all of it.
    /// </summary>
    public void ProgressLoadingBar(float progress)
    {
        loadingBar1Parent.gameObject.SetActive(true);
        loadingBar1.fillAmount = progress;
        loadingBar1Parent.rectTransform.SetAsLastSibling();
    }

    /// <summary>
    /// Puts the swipe material back to its starting values: both swipe amounts at 1, letter amount
    /// at 0, colour black.
    /// </summary>
    void SwipeReset()
    {
        swipeMat.SetFloat(mat_swipeOpen, 1);
        swipeMat.SetFloat(mat_swipeClose, 1);
        swipeMat.SetFloat(mat_swipeLetterOpen, 0);
        swipeMat.SetColor(mat_swipeColor, Color.black);
    }

    /// <summary>
    /// Reads `reader.networked` on every access, so it always reflects the reader's current state.
    /// </summary>
    public bool networked { get { return reader.networked; } }
}
