// Stand-in for the game's two Unity scenes (Splash.unity and LoginScene.unity) and the prefabs they
// reference, which are not in this repository: builds the objects the game's components sit on,
// which of them start inactive, and the references between them (what the scene files hold).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Firebase;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace StartProgram
{
    /// <summary>
    /// Builds the game's scene contents in code for EngineHost: Register hands it one builder per
    /// scene name, and the builders make objects, add the game's components and fill their fields
    /// by reflection, private ones too. Many steps read a field that an earlier step filled, so
    /// moving a step can leave a null reference behind.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// DeclaredOnly makes each lookup see one class only, so Field and Own climb the BaseType
        /// chain themselves; that is how a private field declared on a base class is still found,
        /// and each level is visited once.
        /// </summary>
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Boot calls Register before it loads "Splash", so both names are known when the splash
        /// scene asks for LoginScene; the bot sprites are added here, whichever scene loads first.
        /// </summary>
        public static void Register()
        {
            EngineHost.RegisterScene("Splash", BuildSplash);
            EngineHost.RegisterScene("LoginScene", BuildLoginScene);
            AddBotSprites();
        }

        // ---- helpers ----

        // Sets fields by name (private ones too): Set(c, "a", x, "b", y, ...).
        public static void Set(object target, params object[] fieldValuePairs)
        {
            // Reads the array two items at a time, a name then its value: Set(c, "a", 1, "b", 2)
            // sets a = 1 and b = 2. An unknown name throws MissingFieldException, and a value of
            // the wrong type makes SetValue throw.
            for (int i = 0; i < fieldValuePairs.Length; i += 2)
                Field(target.GetType(), (string)fieldValuePairs[i]).SetValue(target, fieldValuePairs[i + 1]);
        }

        public static object Get(object target, string field) => Field(target.GetType(), field).GetValue(target);

        /// <summary>
        /// Climbs from the object's own type towards object, so when a subclass and a base class
        /// declare the same name, the subclass field wins.
        /// </summary>
        static FieldInfo Field(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Fields);
                if (f != null) return f;
            }
            // The message names the type the search started from, not the class where the field
            // would have been declared.
            throw new MissingFieldException(type.Name, name);
        }

        // The object a GameObject or component field refers to.
        static GameObject Obj(Component c, string field)
        {
            object v = Get(c, field);
            // The field must hold a GameObject or a Component: a null field throws
            // NullReferenceException here, and any other type throws InvalidCastException.
            return v as GameObject ?? ((Component)v).gameObject;
        }

        // A descendant by '/'-separated names (made when missing, in the order asked for).
        static GameObject At(GameObject parent, string path, bool active = true)
        {
            Transform t = parent.transform;
            // Each name is looked up under the previous one, so "Viewport/panelContainer" is two
            // levels deep and a later call with the same path returns the same objects.
            foreach (string name in path.Split('/')) t = t.Find(name);
            // Only the last object of the path is turned off; passing true never turns back on an
            // object that an earlier call made inactive, which is why later lookups such as
            // At(canvas, "CreateScreen") leave the screens hidden.
            if (!active) t.gameObject.SetActive(false);
            return t.gameObject;
        }

        static void Kids(GameObject parent, string names)
        {
            // Names are split on single spaces and each may be a path, so "ScoreImage/Text" makes
            // a child with its own child, and the order given is the order of the children.
            foreach (string n in names.Split(' ')) At(parent, n);
        }

        // A game component as the scene holds it: Unity gives unset serialized strings, lists and
        // arrays empty values.
        static T Own<T>(GameObject go) where T : Component => (T)Own(go, typeof(T));

        static Component Own(GameObject go, Type type)
        {
            Component c = go.AddComponent(type);
            // Stops at the first class in a UnityEngine namespace, such as MonoBehaviour, so only
            // the game's own classes are filled; classes with no namespace count as game classes.
            for (Type t = type; t.Namespace == null || !t.Namespace.StartsWith("UnityEngine"); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    // Only public fields still null after AddComponent are touched: strings become
                    // "", arrays zero-length, List<T> a new empty list. GameObject and component
                    // fields stay null, as do non-public fields.
                    if (!f.IsPublic || f.GetValue(c) != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(c, "");
                    else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(ft));
                }
            return c;
        }

        // Moves the objects of these fields under parent, in this order.
        static void Under(GameObject parent, Component c, string fields)
        {
            // SetParent with false keeps each object's local position, and each moved object goes
            // after the children already there, so the field order becomes the sibling order.
            foreach (string f in fields.Split(' ')) Obj(c, f).transform.SetParent(parent.transform, false);
        }

        static void Off(Component c, string fields)
        {
            foreach (string f in fields.Split(' ')) Obj(c, f).SetActive(false);
        }

        // A profile picture: frame/Image (LoadImage) with the initial's Text beside it at index 1.
        static GameObject Picture(GameObject parent, string framePath)
        {
            // The frame path may be nested ("P1Picture/Frame"); Image is made before Initial, so a
            // new frame holds Image at index 0 and Initial at 1. Callers store the returned Image
            // object in the screen's picture field.
            GameObject frame = At(parent, framePath);
            GameObject image = At(frame, "Image");
            Own<LoadImage>(image);
            At(frame, "Initial");
            return image;
        }

        static GameObject Prefab(string name)
        {
            GameObject go = new GameObject(name);
            // Kept as a plain object that later fields hold as a prefab: rows, tiles and bubbles
            // are cloned from these.
            EngineHost.MakePrefab(go);
            return go;
        }

        // Game-over panel layout: [1] button with [1][1] text, [4]-[7] names and scores, [9] back,
        // [10][0][0] and [11][0][0] pictures, [12] status, [13] declined mark.
        static void GameOverLayout(GameObject panel)
        {
            // The names only fix positions: Title is 0, Main 1, P1Name to P2Score 4 to 7, Back 9.
            // Frame2, Frame3 and Frame8 have no children and just fill indices 2, 3 and 8.
            Kids(panel, "Title Main Frame2 Frame3 P1Name P1Score P2Name P2Score Frame8 Back");
            Kids(At(panel, "Main"), "Icon Label");
            // P1Picture becomes index 10 and P2Picture 11, so [10][0][0] is P1Picture/Frame/Image;
            // Status and Declined then take 12 and 13.
            Picture(panel, "P1Picture/Frame");
            Picture(panel, "P2Picture/Frame");
            Kids(panel, "Status Declined");
        }

        // ---- Splash ----

        static void BuildSplash()
        {
            Own<Scene>(new GameObject("Splash"));
        }

        // ---- LoginScene ----

        static void BuildLoginScene()
        {
            // Made first and set as current, so AnonymousLogin below and any code reading
            // EventSystem.current find the same object.
            EventSystem events = new GameObject("EventSystem").AddComponent<EventSystem>();
            EventSystem.current = events;

            // Managers: singletons on active objects, awake before the screens need them.
            Dictionary<Type, Component> m = new Dictionary<Type, Component>();
            // Each manager sits on its own root object named after its type, e.g. "FTUE", which is
            // why the tutorial's steps show up as "FTUE/Screen3" paths in look.
            foreach (Type t in new[] { typeof(Connection), typeof(IntentReceiver), typeof(AdNetwork), typeof(LocalNotifHandler),
                typeof(FaceBookInitializer), typeof(FirebaseDB), typeof(FirebaseAuth), typeof(FirebaseNotificationInitializer),
                typeof(FirebaseAnalyticsInitializer), typeof(Track), typeof(FacebookPictures), typeof(SoundController), typeof(FTUE), typeof(UIController) })
                m[t] = Own(new GameObject(t.Name), t);
            UIController ui = (UIController)m[typeof(UIController)];
            FTUE ftue = (FTUE)m[typeof(FTUE)];

            // Prefabs.
            GameObject row = Prefab("PlayerRow");
            row.AddComponent<Button>();
            Picture(row, "Picture/Frame");
            Kids(row, "Name Score Words Nudge Age Rematch Status Badge");
            Kids(At(row, "Words"), "PassSwapText ScoreImage/Text");
            GameObject tile = Prefab("TileImage");
            At(tile, "Letter");
            GameObject bestMatch = Prefab("BestMatchPanel");
            Own<BestMatchPanel>(bestMatch);
            At(bestMatch, "Name");
            Picture(bestMatch, "Picture/Frame");
            At(bestMatch, "Play").AddComponent<Button>();
            GameObject friendRow = Prefab("FriendRow");
            Picture(friendRow, "Picture/Frame");
            Kids(friendRow, "Name Play/Text");
            GameObject inviteRow = Prefab("InviteRow");
            At(inviteRow, "CheckBox/Tick");
            Picture(inviteRow, "Picture/Frame");
            At(inviteRow, "Name");
            GameObject returningRow = Prefab("ReturningRow");
            returningRow.AddComponent<Button>();
            At(returningRow, "Name");
            At(returningRow, "Picture/Border");
            Picture(returningRow, "Picture/Frame");
            At(returningRow, "CheckBox/Tick");
            GameObject chatBubble = Prefab("ChatBubble");
            chatBubble.tag = "Chat";
            Kids(chatBubble, "Message Time");
            GameObject boardTile = Prefab("BoardTile");
            Own<BoardTile>(boardTile);
            boardTile.AddComponent<SpriteRenderer>();
            Kids(boardTile, "Letter Score");
            At(boardTile, "Letter").AddComponent<TextMesh>();
            At(boardTile, "Score").AddComponent<TextMesh>();

            // Menu camera and canvas with the screens; screens start inactive and are activated
            // (X.instance == null → SetActive(true)) the first time they are shown.
            GameObject menuCamera = new GameObject("MenuCamera");
            menuCamera.AddComponent<Camera>();
            GameObject canvas = new GameObject("Canvas");

            // Every screen is made inactive under Canvas; the UIController wiring further down
            // refers to these same objects.
            FbLogin fbLogin = Own<FbLogin>(At(canvas, "FbLogin", false));
            AnonymousLogin anonymous = Own<AnonymousLogin>(At(canvas, "AnonymousLogin", false));
            Set(anonymous, "firebaseAuth", m[typeof(FirebaseAuth)], "eventSystem", events);
            Off(anonymous, "warningText");
            // Wired by hand, as a scene's persistent listener would be, so typing into the field
            // calls SetProfile.
            anonymous.inputfield.onValueChanged.AddListener(anonymous.SetProfile);

            GameObject home = At(canvas, "MpGameList", false);
            MpGameList mp = Own<MpGameList>(home);
            // scrollView must already refer to an object; the list's rows go into panelContainer
            // under its Viewport.
            GameObject panels = At(mp.scrollView.gameObject, "Viewport/panelContainer");
            Set(mp, "panelContainer", panels, "playerListPrefab", row, "bestMatchListPrefab", bestMatch, "tileImage", tile);
            // The list's sections are children of panelContainer, reordered as rows are added.
            foreach (string f in "gameResultType yourMoveType bestMatchType bestMatchCanvas bestMatchContainer buttonPanel theirMoveType completedGameType lastPanel".Split(' '))
                Set(mp, f, At(panels, f, f == "bestMatchCanvas"));
            // Found under the bestMatchContainer made just above, so Viewport and Content become
            // its descendants rather than a second container.
            Set(mp, "bestMatchListContainer", At(panels, "bestMatchContainer/Viewport/Content"));
            Off(mp, "floatingScreen");
            Set(mp, "ftueBeforeRandom", At(mp.ftueScreen, "ftueBeforeRandom", false), "ftueAfterRandom", At(mp.ftueScreen, "ftueAfterRandom", false));
            // The FTUE component and the game list share the same two objects, so showing or
            // hiding them from the tutorial changes what the list shows.
            Set(ftue, "ftueBeforeRandom", mp.ftueBeforeRandom, "ftueAfterRandom", mp.ftueAfterRandom);
            Set(mp, "rateUsPopup", Own<RatePopup>(At(home, "RatePopup", false)).gameObject);
            ReturningPlayer returning = Own<ReturningPlayer>(At(home, "ReturningPlayer", false));
            Set(mp, "returningPlayerPopup", returning.gameObject);
            // Holds the row prefab the returning-player popup clones for each entry.
            Set(returning, "returningPlayerPanel", returningRow);

            Own<CreateScreen>(At(canvas, "CreateScreen", false));

            GameStartScreen start = Own<GameStartScreen>(At(canvas, "GameStartScreen", false));
            start.gameStartAnim.clip = new AnimationClip { length = 1f };
            // p1ParentImage and p2ParentImage must already hold objects; each gets a Frame whose
            // Image becomes p1Image or p2Image.
            Set(start, "p1Image", Picture(start.p1ParentImage, "Frame"), "p2Image", Picture(start.p2ParentImage, "Frame"));

            ProfileScreen profile = Own<ProfileScreen>(At(canvas, "ProfileScreen", false));
            Set(profile, "profileImage", Picture(profile.gameObject, "Picture/Frame"), "tileImage", tile,
                "scoreLabel", At(profile.wordContainer, "ScoreImage"));

            FbFriendList friends = Own<FbFriendList>(At(canvas, "FbFriendList", false));
            // friendListCollection is a one-element array holding the same container the
            // emptyPanel sits in.
            Set(friends, "friendListPrefab", friendRow, "emptyPanel", At(friends.friendListContainer, "emptyPanel"),
                "friendListCollection", new[] { friends.friendListContainer });

            MFS mfs = Own<MFS>(At(canvas, "MFS", false));
            Set(mfs, "inviteFriendPrefab", inviteRow);
            At(mfs.gameObject, "SendButton").AddComponent<Button>();
            // The second At call finds the SendButton made on the line above, and the text object
            // is moved under it.
            Under(At(mfs.gameObject, "SendButton"), mfs, "sendButtonText");
            Own<QuitScreen>(At(canvas, "QuitScreen", false));
            GameOverLayout(Own<GameOverScreen>(At(canvas, "GameOverScreen", false)).gameObject);

            // The bar starts hidden; each button's children are Label, Normal and Selected in that
            // order, and the UIController fields get the Button components, not the objects.
            GameObject bottom = At(canvas, "BottomPanel", false);
            foreach (string b in new[] { "gamesButton", "createButton", "friendsButton", "profileButton" })
            {
                GameObject button = At(bottom, b);
                Kids(button, "Label Normal Selected");
                Set(ui, b, button.AddComponent<Button>());
            }

            // A root object outside Canvas, inactive with its own Button, so a notification can be
            // clicked while showing.
            GameObject notif = new GameObject("NotifCanvas");
            notif.SetActive(false);
            notif.AddComponent<Button>();

            // Both mainCanvas and homeCanvas point at the one Canvas. Dictionary() reads the word
            // file at this point, so a missing file stops the scene from being built.
            Set(ui, "conn", m[typeof(Connection)], "mainCamera", menuCamera, "mainCanvas", canvas, "homeCanvas", canvas,
                "fbLoginScreen", fbLogin.gameObject, "anonymousLoginScreen", anonymous.gameObject, "multiplayerScreen", home,
                "createScreen", At(canvas, "CreateScreen"), "gameStartScreen", start.gameObject, "profileScreen", profile.gameObject,
                "facebookList", friends.gameObject, "mfsScreen", mfs.gameObject, "quitScreen", At(canvas, "QuitScreen"),
                "gameOverScreen", At(canvas, "GameOverScreen"), "bottomPanel", bottom,
                "ftueBottomPanel", At(bottom, "FtueBottomPanel", false), "loadingScreen", At(canvas, "LoadingScreen", false),
                "loadingAnimationPanel", At(canvas, "LoadingAnimation", false), "playerListPrefab", row,
                "notifCanvas", notif, "notifCanvasProfileImage", Picture(notif, "Picture"), "notifCanvasText", At(notif, "Text"),
                "botSpriteSheet", new Texture2D(1, 1, TextureFormat.RGBA32, false) { name = "botSprites" },
                "dictionaryScriptableObject", Dictionary());

            // Tutorial overlays: all hidden until the tutorial shows them.
            foreach (FieldInfo f in typeof(FTUE).GetFields())
                if (f.FieldType == typeof(GameObject) && f.GetValue(ftue) is GameObject g && g.transform.parent == ftue.transform) g.SetActive(false);
            // screens is the empty list Own gave the field, so it ends up with exactly Screen0 to
            // Screen15, all inactive.
            for (int i = 0; i < 16; i++) ftue.screens.Add(At(ftue.gameObject, "Screen" + i, false));

            // Runs last, with the board tile and chat bubble prefabs already made.
            BuildBoard(ui, boardTile, chatBubble);
        }

        // The board container (UIController.scrabblePrefabContainer): GameController, its camera,
        // the 225 slots, the rack and the board's panels. Inactive until a game is shown.
        static void BuildBoard(UIController ui, GameObject boardTile, GameObject chatBubble)
        {
            GameObject board = new GameObject("Board");
            // Turned off before any component is added, so the whole board tree stays inactive
            // until the game turns Board on.
            board.SetActive(false);
            GameController gc = Own<GameController>(board);
            Set(ui, "scrabblePrefabContainer", board);
            Set(gc, "boardTilePrefab", boardTile, "dictChecking", true);   // words are checked against the dictionary

            GameObject cam = gc.cameraScale;
            // Tagged so Unity's Camera.main finds the board camera; the menu camera is not tagged.
            cam.tag = "MainCamera";
            // An orthographic size of 9 shows 18 units of height around the origin, which takes in
            // the slot rows from y = 7 to y = -7.
            cam.AddComponent<Camera>().orthographicSize = 9f;
            cam.transform.position = new Vector3(0f, 0f, -12.87f);
            Own<CameraScale>(cam);

            GameObject slots = At(board, "Slots");
            Own<GameBoard>(slots);
            for (int i = 0; i < 15; i++)
                for (int j = 0; j < 15; j++)
                {
                    // Slots are numbered row-major: i = 7, j = 7 gives Slot112 at (0, 0), the
                    // centre; Slot0 is at (-7, 7) and Slot224 at (7, -7).
                    GameObject slot = At(slots, "Slot" + (i * 15 + j));
                    slot.layer = 9;
                    slot.transform.localPosition = new Vector3(j - 7f, 7f - i, 0f);
                    slot.AddComponent<BoxCollider2D>();
                    Own<BoardSlot>(slot);
                    int w = Constants.WORD_FACTORS[i, j], l = Constants.LETTER_FACTORS[i, j];
                    // The word factor is checked first, so a square with both factors shows TW or
                    // DW; a square with both factors at 1 gets an empty label.
                    At(slot, "Label").AddComponent<TextMesh>().text = w == 3 ? "TW" : w == 2 ? "DW" : l == 3 ? "TL" : l == 2 ? "DL" : "";
                    // Added in the same row-major order, so an index into BoardSlots equals the
                    // slot's number.
                    gc.BoardSlots.Add(slot);
                }

            // The rack below the board: seven slots, each with its tile.
            for (int i = 0; i < 7; i++) gc.UITileSlots.Add(At(board, "Rack/Slot" + i));
            for (int i = 0; i < 7; i++)
            {
                GameObject tile = At(board, "Rack/Tile" + i);
                // Tile and slot share one position, x = i - 3 at y = -9: Tile0 at -3, Tile6 at 3.
                tile.transform.localPosition = gc.UITileSlots[i].transform.localPosition = new Vector3(i - 3f, -9f, 0f);
                Set(Own<UITile>(tile), "UISlot", gc.UITileSlots[i]);
                // UITile.UISlot and UISlot.UITile point at each other, so each tile knows its slot
                // and each slot its tile.
                Set(Own<UISlot>(gc.UITileSlots[i]), "UITile", tile);
                tile.AddComponent<BoxCollider2D>();
                Own<Transformer>(tile);
            }
            // uiTiles is read back through each slot's link, so uiTiles[i] is Tile i;
            // swapDottedLines is stored as an empty array of seven and filled in place on the next
            // line.
            Set(gc, "uiTiles", gc.UITileSlots.ConvertAll(s => s.GetComponent<UISlot>().UITile).ToArray(),
                "swapDottedLines", new GameObject[7]);
            for (int i = 0; i < 7; i++) gc.swapDottedLines[i] = At(board, "SwapLines/Line" + i, false);

            foreach (GameObject block in new[] { gc.oldScoreBlock, gc.newScoreBlock })
            {
                block.AddComponent<SpriteRenderer>();
                Own<Transformer>(block);
                At(block, "Score").AddComponent<TextMesh>();
            }
            Own<Transformer>(gc.menuPanel);
            Own<MyMenu>(gc.menuPanel);
            Own<NextGameButton>(gc.nextGameButton);
            Set(Own<SwordAnim>(gc.nextGameButton), "ringPanel", At(gc.nextGameButton, "RingPanel"));
            Set(Own<ShowClickAnim>(gc.playButton), "click", At(gc.playButton, "Icon/Click"));
            At(gc.playButton, "Label");
            Kids(gc.newGameButton, "Icon Label");
            At(gc.restartMatchButton, "Icon");
            // Score headers: the simple one (player1, player2) and the flipped one; the dialog's
            // texts and the last word sit inside their panels.
            Under(gc.simplePlayerScorePanel, gc, "player1 player2");
            Under(gc.player1, gc, "currentPlayerTxt currentPlayerScore");
            At(gc.player1, "Turn");
            Picture(gc.player1, "Picture/Frame");
            Under(gc.player2, gc, "opponentTxt opponentScore");
            Picture(gc.player2, "Picture/Frame");
            Under(gc.flipPlayerScorePanel, gc, "flipP1Name flipP1Text flipP2Name flipP2Text");
            Set(gc, "flipP1Image", Picture(gc.flipPlayerScorePanel, "P1Picture"), "flipP2Image", Picture(gc.flipPlayerScorePanel, "P2Picture"));
            Under(gc.confirmationDialog, gc, "confirmationDialogTxt confirmationDialogButtonText");
            At(board, "LastWordBox").AddComponent<Image>();
            Under(At(board, "LastWordBox"), gc, "LastWordPlayed");
            // The board's game-over panel gets the same layout as the menu's, so the same index
            // paths reach the same parts.
            GameOverLayout(At(gc.gameOverScreen, "Panel"));

            // Letter bag viewer: one tile per letter and the blank, each with its count.
            foreach (string name in "A B C D E F G H I J K L M N O P Q R S T U V W X Y Z JokerTile".Split(' '))
            {
                GameObject bag = At(gc.tileBagViewer, name);
                bag.tag = "LetterBagSize";
                At(bag, "Weight").AddComponent<Text>();
            }

            BotWaitAnim wait = Own<BotWaitAnim>(gc.botMoveUI);
            Set(wait, "profileImage", Picture(gc.botMoveUI, "Picture/Frame"));
            // The Timer sits beside BotWaitAnim on the bot's move panel.
            Own<Timer>(gc.botMoveUI);
            Own<BotAnim>(gc.botAnimationPanel);
            Own<BotAnim>(gc.wordenAnimationPanel);
            // Both bot panels have a BotAnim, which End below needs on the same object.
            gc.botAnimationPanel.AddComponent<ThinkingAnimation>();
            gc.wordenAnimationPanel.AddComponent<ThinkingAnimation>();
            Own<FbLoginPopup>(gc.fbPopupScreen);
            ChatScreen chat = Own<ChatScreen>(gc.chatPanel);
            Set(chat, "chatPrefab", chatBubble, "chatOpponentImage", Picture(gc.chatPanel, "Picture/Frame").GetComponent<Image>());
            foreach (BotAnim a in new[] { gc.botAnimationPanel.GetComponent<BotAnim>(), gc.wordenAnimationPanel.GetComponent<BotAnim>() })
                a.textBubble.SetActive(false);

            // Hidden only after every child has been built and moved; the board is already
            // inactive, so these stay hidden when Board is turned on.
            Off(gc, "bingoPopUp confirmationDialog ErrorAlert fiftyPlusPopUp thirtyPlusPopUp SelectJokerLetter SwapBlock tileBagViewer " +
                "emptyPanel morePanelAlertBox lessButton gameOverScreen fbPopupScreen chatPanel botMoveUI botAnimationPanel " +
                "wordenAnimationPanel centreGridIcon oldScoreBlock newScoreBlock flipPlayerScorePanel recallButton particleEffect " +
                "nextGameButton newGameButton restartMatchButton menuPanel");
        }

        // ---- assets ----

        // The dictionary asset, read from the shipped word list ("word score" a line).
        static DictionaryScriptableObject Dictionary()
        {
            // The word list is looked for in a Data folder beside the program.
            string[] lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Data", "words.txt"));
            List<string> w = new List<string>();
            List<int> s = new List<int>();
            foreach (string line in lines)
            {
                string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Blank lines and lines with a single word are skipped; any words after the second
                // are ignored.
                if (parts.Length < 2) continue;
                w.Add(parts[0].ToLowerInvariant());
                // int.Parse uses the current culture and throws on a score that is not a whole
                // number; words and scores stay in step, e.g. "Cat 5" gives "cat" with 5 at the
                // same index.
                s.Add(int.Parse(parts[1]));
            }
            DictionaryScriptableObject d = ScriptableObject.CreateInstance<DictionaryScriptableObject>();
            Set(d, "words", w.ToArray(), "scores", s.ToArray());
            return d;
        }

        // The bots' pictures: Resources.LoadAll<Sprite>("botSprites") gives one "sprites-<name>"
        // each (LoadImage maps "botProfiles/<name>" to it).
        static void AddBotSprites()
        {
            // A set, so when WORDEN_INDEX or TRAINER_BOT falls within 0 to TOTAL_MP_BOTS - 1, that
            // bot still gets one sprite, not two.
            HashSet<int> bots = new HashSet<int> { Constants.WORDEN_INDEX, Constants.TRAINER_BOT };
            for (int i = 0; i < Constants.TOTAL_MP_BOTS; i++) bots.Add(i);
            Texture2D sheet = new Texture2D(64, 64, TextureFormat.RGBA32, false) { name = "botSprites" };
            foreach (int i in bots)
            {
                // Every sprite covers the whole 64 by 64 sheet with its pivot at the centre.
                Sprite sprite = Sprite.Create(sheet, new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f));
                // Takes the bot's "pic" value and turns its "botProfiles/" prefix into "sprites-",
                // so "botProfiles/x" becomes "sprites-x".
                sprite.name = Constants.GET_BOT_INFO(i)["pic"].Replace("botProfiles/", "sprites-");
                EngineHost.AddResource("botSprites", sprite);
            }
        }
    }

    // The bot panels' "thinking" animation: its clip ends with an animation event that calls
    // BotAnim.OnFinish on the panel.
    public class ThinkingAnimation : MonoBehaviour
    {
        /// <summary>
        /// Each time the panel turns on, End is due three seconds later.
        /// </summary>
        void OnEnable() => Invoke("End", 3f);
        /// <summary>
        /// Hiding the panel first cancels it, so OnFinish never runs for a hidden panel, and
        /// showing it again starts a full three seconds.
        /// </summary>
        void OnDisable() => CancelInvoke("End");
        void End() => GetComponent<BotAnim>().OnFinish();
    }
}
