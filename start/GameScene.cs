// What Unity's scene file and the player's taps would give the game: its objects, their components,
// inspector values, references and scene-set button listeners, built in code (art is blank); then taps
// on the active buttons, and a text picture of what the screen shows.
using System;
using System.Collections.Generic;
using System.Linq;
using Dordevel;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class GameScene
{
	/// <summary>Builds the scene inactive, wires it, then activates it.</summary>
	public static GameController Build()
	{
		Engine.Reset();
		var root = new GameObject("Scene");
		// As in Unity, components added under an inactive root get no Awake, OnEnable or Start
		// until it is activated, so the controllers first run with every reference below already
		// set.
		root.SetActive(false);
		var r = root.transform;

		var camera = Add<Camera>("Camera", r);
		// Size 5 and aspect 1.6 give a view 8 units to each side of x = 0, the span Lanes draws.
		camera.orthographicSize = 5;
		camera.aspect = 1.6f;
		// Each controller and window is a direct child of the root, and Screen prints one line per
		// such child, in the order they are added here.
		var gc = Add<GameController>("GameController", r);
		var scene = gc.scene = Add<SceneController>("SceneController", r);
		gc.adscontrol = Add<AdController>("AdController", Make("Ads", r).transform);
		var audio = Make("Audio", r);
		audio.AddComponent<AudioSource>();
		audio.AddComponent<AudioController>().jump = new AudioClip { name = "jump" };
		gc.vsListener = Add<RaceManager>("RaceManager", r);
		var notifications = Add<NotificationManager>("NotificationManager", r);

		var menu = scene.menu = Add<MenuScreenController>("Menu", r);
		var m = menu.transform;
		menu.PlayButton = MakeButton("Play", m, "play");
		menu.OnlineButton = MakeButton("Online", m, null);
		menu.AchievementButton = MakeButton("Achievements", m, "achievements");
		menu.RatingButton = MakeButton("Rating", m, "rating");
		var sound = MakeButton("Sound", m, null);
		menu.soundToggle = sound.gameObject;
		var toggle = sound.gameObject.AddComponent<SoundToggle>();
		toggle.soundButton = sound;
		toggle.onSprite = new Sprite { name = "sound on" };
		toggle.offSprite = new Sprite { name = "sound off" };
		// The panels' order matters: MenuButtons[1] holds Offline, [2] the online choices and [3]
		// the invite buttons.
		menu.MenuButtons = new[] { "StartPanel", "PlayPanel", "OnlinePanel", "InvitePanel" }.Select(n => Make(n, m)).ToArray();
		menu.OfflineButton = MakeButton("Offline", menu.MenuButtons[1].transform, "offline");
		menu.FastMatchButton = MakeButton("FastMatch", menu.MenuButtons[2].transform, "fast_match");
		menu.ViewInvitesButton = MakeButton("ViewInvites", menu.MenuButtons[2].transform, "view_invites");
		menu.InviteFriendsButton = MakeButton("InviteFriends", menu.MenuButtons[2].transform, "invite_friends");
		menu.Invite1Friend = MakeButton("Invite1", menu.MenuButtons[3].transform, "invite_1");
		menu.Invite2Friend = MakeButton("Invite2", menu.MenuButtons[3].transform, "invite_2");
		menu.BackButton = MakeButton("Back", m, "back");
		menu.RoomProgressBar = Add<Image>("RoomProgress", m);
		menu.RoomStatus = Add<Text>("RoomStatus", m);
		// At the start only StartPanel and the loose menu buttons show; the other panels and Back
		// are hidden.
		foreach (var hidden in menu.MenuButtons.Skip(1).Append(menu.BackButton.gameObject))
			hidden.SetActive(false);

		var lives = scene.livesPanel = Add<LivesController>("Lives", r);
		lives.heart_sprite = new Sprite { name = "heart" };
		lives.heart_crossed_sprite = new Sprite { name = "crossed heart" };
		lives.lives_panel = Make("Hearts", lives.transform);
		for (int i = 0; i < 5; i++)
			Add<Image>("Heart", lives.lives_panel.transform);
		lives.timer_panel = Make("TimerPanel", lives.transform);
		lives.timerText = Add<Text>("TimerText", lives.timer_panel.transform);

		var game = scene.game = Add<GameScreenController>("Game", r);
		var g = game.transform;
		// The game screen starts off, so the menu is what the first picture shows;
		// SceneController.ShowScreen turns it on.
		game.gameObject.SetActive(false);
		game.gameTime = 60;
		game.RunSpeed = 8;
		game.MinSpeed = 4;
		game.MaxSpeed = 30;
		game.SpeedStep = 2;
		game.gravity = 3;
		game.JumpForce = 10;
		game.barrelStep = 2;
		game.startBarrelDistance = 10;
		game.distanceStep = 40;
		game.Tracks = new Transform[3];
		for (int i = 0; i < 3; i++)
		{
			// Track i sits at y = 2 − 3i, that is 2, −1 and −4; its ground box, 1000 wide and 1
			// tall, is centred half a unit lower so its top is level with the track.
			game.Tracks[i] = Make("Track" + i, g, new Vector3(0, 2 - 3 * i)).transform;
			var ground = Add<BoxCollider2D>("Ground", game.Tracks[i], new Vector3(0, -0.5f));
			ground.size = new Vector2(1000, 1);
			// Layer 11 + i keeps the lanes apart: the physics step only matches colliders on one
			// layer, and Lanes reads lane n from layer 10 + n.
			ground.gameObject.layer = 11 + i;
		}
		game.Backgrounds = new Transform[2];
		for (int i = 0; i < 2; i++)
		{
			game.Backgrounds[i] = Make("Background" + i, g).transform;
			game.Backgrounds[i].gameObject.AddComponent<SpriteRenderer>().size = new Vector3(20, 10);
		}
		game.BarrelsPool = Pool<Barrel>("BarrelsPool", "barrel", 40, g);
		game.SpeedupsPool = Pool<Speedup>("SpeedupsPool", "speedup", 20, g);
		game.NinjasPool = Make("NinjasPool", g).transform;
		game.NinjasPool.gameObject.SetActive(false);
		// Enum.GetNames lists the colors in value order, so ColoredNinjas[(int)NinjasColors.Red]
		// is the ninja named Red.
		game.ColoredNinjas = Enum.GetNames(typeof(NinjasColors)).Select(n => MakeNinja(n, game.NinjasPool).transform).ToArray();
		game.timerText = Add<Text>("Timer", g);
		game.startText = Add<Text>("StartText", g);
		game.distanceText = Add<TextMesh>("Distance", g);
		game.distanceText.gameObject.AddComponent<MeshRenderer>();
		game.PauseButton = MakeButton("Pause", g, "pause");
		// Jump and Balance are kept in no field; they are reached only through their listeners.
		MakeButton("Jump", g, "jump", game.PlayerJump);
		MakeButton("Balance", g, null, game.ShowBalancePanel);
		game.BalancePanel = Make("BalancePanel", g);
		game.BalancePanel.SetActive(false);
		MakeButton("FakeOnline", game.BalancePanel.transform, null, game.FakeOnline);
		MakeButton("TestPutBarrel", game.BalancePanel.transform, null, game.TestPutBarrel);
		MakeButton("HideBarrels", game.BalancePanel.transform, null, game.HideBarrels);
		MakeButton("CancelNotifications", game.BalancePanel.transform, null, notifications.CancelAll);

		// Offline and Repeat share this listener, so a repeated race goes through the same steps,
		// energy included.
		UnityAction startOffline = () =>
		{
			scene.ShowScreen(Screens.game);
			game.ResetGame();
			game.StartOfflineGame();
			gc.MinusEnergy();
		};
		menu.OfflineButton.onClick.AddPersistentListener(startOffline);

		var results = scene.results = Add<GameEndWindow>("Results", r);
		var w = results.transform;
		results.endText = Add<Text>("EndText", w);
		results.places = Enumerable.Range(1, 3).Select(i => Add<Text>("Place" + i, w)).ToArray();
		results.closeButton = MakeButton("Close", w, "close");
		results.menuButton = MakeButton("Menu", w, "menu");
		results.repeatButton = MakeButton("Repeat", w, "repeat", startOffline);
		results.ratingButton = MakeButton("Rating", w, "rating");
		MakeButton("Share", w, "share_button", game.ShareResult);

		var pause = scene.pause = Add<PauseWindow>("PauseWindow", r);
		pause.closeButton = MakeButton("Close", pause.transform, "close");
		MakeButton("Quit", pause.transform, "quit", pause.Quit);

		var popup = scene.popupLayer = Add<PopupLayer>("PopupLayer", r);
		// The popup layer is itself a button, so tapping PopupLayer calls popup.Click;
		// SceneController closes the windows on popupLayer.click.
		popup.gameObject.AddComponent<Button>().onClick.AddPersistentListener(popup.Click);
		// Pause shows its window and the popup layer together, so PopupLayer can be tapped while
		// the window is open.
		game.PauseButton.onClick.AddPersistentListener(() =>
		{
			pause.gameObject.SetActive(true);
			popup.gameObject.SetActive(true);
			pause.Setup();
		});
		// The windows are hidden only now, after their buttons and listeners exist.
		foreach (var window in new Component[] { results, pause, popup })
			window.gameObject.SetActive(false);

		root.SetActive(true);
		return gc;
	}

	private static GameObject Make(string name, Transform parent, Vector3 position = default)
	{
		var o = new GameObject(name);
		o.transform.SetParent(parent);
		// The position is local, relative to the parent, so children follow wherever their parent
		// is placed.
		o.transform.localPosition = position;
		return o;
	}

	private static T Add<T>(string name, Transform parent, Vector3 position = default) where T : Component, new()
	{
		return Make(name, parent, position).AddComponent<T>();
	}

	private static Button MakeButton(string name, Transform parent, string stringId, UnityAction onClick = null)
	{
		// Every button gets an Image and a child Text named Label; with no string id the label
		// gets no LocalizedText, and nothing here gives it a text.
		var button = Add<Button>(name, parent);
		button.gameObject.AddComponent<Image>();
		var label = Add<Text>("Label", button.transform);
		if (stringId != null)
			label.gameObject.AddComponent<LocalizedText>().sringId = stringId;
		if (onClick != null)
			button.onClick.AddPersistentListener(onClick);
		return button;
	}

	private static Transform Pool<T>(string name, string tag, int count, Transform parent) where T : Component, new()
	{
		var pool = Make(name, parent);
		// Each item is a trigger box tagged barrel or speedup, with a sprite and a T; NinjaBody
		// tells them apart by that tag, and the inactive pool keeps them out of the physics step,
		// which only takes objects active in the hierarchy.
		pool.SetActive(false);
		for (int i = 0; i < count; i++)
		{
			var item = Add<BoxCollider2D>(tag, pool.transform);
			item.isTrigger = true;
			item.tag = tag;
			item.gameObject.AddComponent<SpriteRenderer>();
			item.gameObject.AddComponent<T>();
		}
		return pool.transform;
	}

	private static Ninja MakeNinja(string name, Transform pool)
	{
		var ninja = Make(name, pool).AddComponent<Ninja>();
		// The body's default box is 1 tall, so on landing the physics step sets its centre to the
		// ground's centre plus 1, that is the track's y + 0.5, the same height as its local 0.5
		// here.
		var body = Add<NinjaBody>("Body", ninja.transform, new Vector3(0, 0.5f));
		body.body = body.gameObject.AddComponent<Rigidbody2D>();
		body.gameObject.AddComponent<BoxCollider2D>();
		body.gameObject.AddComponent<Animator>();
		ninja.ninjaBody = body;
		ninja.Tag = Make("Tag", ninja.transform, new Vector3(0, 2));
		ninja.Tag.AddComponent<TextMesh>();
		ninja.Tag.SetActive(false);
		ninja.leftArrow = Make("LeftArrow", ninja.transform).transform;
		ninja.rightArrow = Make("RightArrow", ninja.transform).transform;
		ninja.shadow = Make("Shadow", ninja.transform).transform;
		ninja.shadowMaxScale = 1;
		ninja.shadowMinScale = 0.5f;
		ninja.runAnimationKoeff = 0.1f;
		return ninja;
	}

	/// <summary>Taps the active button of that name, as a player would; says why when it cannot.</summary>
	public static string Click(string name)
	{
		// Names repeat (Close and Rating each belong to two parts), so the first active match is
		// the one tapped.
		var button = Engine.ActiveBehaviours().OfType<Button>().FirstOrDefault(b => b.name == name);
		if (button == null)
			return "no button " + name + " on the screen";
		if (!button.interactable)
			return name + " cannot be tapped yet";
		// A failing listener is reported as text instead of ending the input loop; null means the
		// tap went through.
		try
		{
			button.onClick.Invoke();
		}
		catch (Exception e)
		{
			return "exception in " + name + ": " + e;
		}
		return null;
	}

	/// <summary>
	/// What the screen shows, a line for each part: texts, [buttons: labels], sprites, and on the
	/// race screen each lane from the left edge to the right (R runner, ^ in the air, o barrel, > speedup).
	/// </summary>
	public static string Screen()
	{
		var lines = new List<string>();
		var root = GameObject.Find("Scene");
		// Every direct child of the root is a part; an inactive part, or one with nothing to show,
		// gets no line.
		for (int i = 0; i < root.transform.childCount; i++)
		{
			var part = root.transform.GetChild(i).gameObject;
			var items = new List<string>();
			if (part.activeSelf)
				Describe(part, items);
			if (items.Count > 0)
				lines.Add(part.name + ": " + string.Join("  ", items));
		}
		if (GameController.instance.scene.game.gameObject.activeSelf)
			lines.AddRange(Lanes());
		return string.Join(Environment.NewLine, lines);
	}

	private static void Describe(GameObject o, List<string> items)
	{
		var button = o.GetComponent<Button>();
		var text = o.GetComponent<Text>()?.text ?? o.GetComponent<TextMesh>()?.text;
		var sprite = o.GetComponent<Image>()?.sprite;
		// A button is one bracketed item and its children are not walked, so its Label is not
		// listed a second time; GetComponentInChildren finds that label.
		if (button != null)
		{
			var label = o.GetComponentInChildren<Text>()?.text;
			items.Add("[" + o.name + (string.IsNullOrEmpty(label) ? "" : ": " + label) + (sprite == null ? "" : ", " + sprite.name) + (button.interactable ? "" : ", locked") + "]");
			return;
		}
		if (!string.IsNullOrEmpty(text))
			items.Add("\"" + text + "\"");
		if (sprite != null)
			items.Add("(" + sprite.name + ")");
		// Only children that are active themselves are walked; the object they hang from is
		// already known to be active.
		for (int i = 0; i < o.transform.childCount; i++)
			if (o.transform.GetChild(i).gameObject.activeSelf)
				Describe(o.transform.GetChild(i).gameObject, items);
	}

	private static IEnumerable<string> Lanes()
	{
		const int cells = 48;
		// With the camera Build sets, width is 8, so the row spans x from −8 to 8.
		float width = Camera.main.orthographicSize * Camera.main.aspect;
		var colliders = GameObject.Find("Scene").GetComponentsInChildren<Collider2D>();
		for (int lane = 0; lane < 3; lane++)
		{
			var row = Enumerable.Repeat('.', cells).ToArray();
			foreach (var c in colliders.Where(c => c.gameObject.layer == 11 + lane && c.transform.position.x > -width && c.transform.position.x < width))
			{
				var body = c.GetComponent<NinjaBody>();
				var sprite = c.GetComponent<SpriteRenderer>();
				// Ground boxes have no body and no sprite, and a barrel or speedup whose sprite is
				// disabled is skipped too.
				if (body == null && (sprite == null || !sprite.enabled))
					continue;
				// Cell = (x + 8) / 16 × 48: x = 0 gives 24 and x = 7.9 gives 47; the strict bounds
				// keep the cell within 0 to 47, and a later collider overwrites an earlier one in
				// the same cell.
				row[(int)((c.transform.position.x + width) / (2 * width) * cells)] =
					body != null ? (body.isOnGround ? 'R' : '^') : c.tag == "barrel" ? 'o' : '>';
			}
			yield return "Lane " + (lane + 1) + ": " + new string(row);
		}
	}
}
