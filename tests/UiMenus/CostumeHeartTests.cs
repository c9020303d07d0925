/*
 * Builds a level scene by hand around the costume screen and the heart board, then drives them
 * with key presses and frame runs. Load subscribes Build to sceneLoaded, so each scene other than
 * the title gets level settings, a camera rig, a floor, a player with three health and costume
 * slots, and a costume screen wired by Ui.Set. Dispose unsubscribes, returns to the title and
 * clears checkpoints. Open fires the screen's shared trigger and waits out the fade, and Close
 * presses Escape and waits for the player's release. The costume tests note ownership and coins
 * first and restore them in finally blocks.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using I2.Loc;
using InControl;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Camera.Cinemachine;
using Playful.SuperLucky.Config;
using Playful.SuperLucky.Gameplay.Character;
using Playful.SuperLucky.Gameplay.Interactables;
using Playful.SuperLucky.Gameplay.Motors.Player;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Player;
using Playful.SuperLucky.Records;
using Playful.Events;
using Playful.SuperLucky.UI;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.Ui.Costume;
using Playful.SuperLucky.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

namespace Tests.UiMenus
{
    // The costume screen and the heart board's loss animation: both need the level's camera rig and player.
    [Collection("Game UiMenus")]
    public class CostumeHeartTests : IDisposable
    {
        /// <summary>
        /// Set by Build on each scene load; Load's wait and the tests read the player from it.
        /// </summary>
        PlayerController _player;
        /// <summary>
        /// Kept so the fall test can switch the floor off and on.
        /// </summary>
        GameObject _floor;
        /// <summary>
        /// The costume screen built with the last loaded scene.
        /// </summary>
        UIScreenCostume _shop;

        /// <summary>
        /// Boots the game and goes back to the title, so each test starts outside a level.
        /// </summary>
        public CostumeHeartTests()
        {
            GameBoot.Ensure();
            Ui.BackToTitle();
        }

        public void Dispose()
        {
            // Unsubscribes so scenes loaded by later tests are not built on.
            SceneManager.sceneLoaded -= Build;
            Ui.BuildScenes(false);
            Ui.BackToTitle();
            // Drops the checkpoints of this test's level.
            CheckpointManager.Clear();
        }

        static T Child<T>(string name, Transform parent) where T : Component
        {
            var go = new GameObject(name);
            // worldPositionStays false places the child at the parent's origin.
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        // What the scene holds, as the camera and player parts build it: level settings, the camera rig (with the
        // HUD camera), a floor, the player with its motors, its health and its costume pieces, and the costume screen.
        void Build(Scene scene, LoadSceneMode mode)
        {
            // The title screen is where tests wait between levels, so it gets nothing.
            if (scene.name == "TitleScreen") return;
            var settings = Ui.Object("LevelSettings", null, typeof(LevelSettings)).GetComponent<LevelSettings>();
            settings.UseCinemachineCamera = true;
            settings.gameObject.SetActive(true);

            var rig = CameraRig.Build(n => Ui.Object(n));
            rig.AddHudCamera(typeof(Camera), typeof(FlatscreenHUDCamera));
            rig.Rig.SetActive(true);
            new GameObject("Lod").AddComponent<GlobalLod>();

            _floor = new GameObject("Floor");
            // A cube 1000 units on a side, centred at y = -500, so its top face lies at y = 0 and
            // the player lands on it.
            _floor.AddComponent<BoxCollider>().size = new Vector3(1000f, 1000f, 1000f);
            _floor.transform.position = new Vector3(0f, -500f, 0f);

            var go = Ui.Object("Player");
            var player = LevelPlayer.Build(go);
            player.Collider.center = new Vector3(0f, 1f, 0f);
            var health = go.AddComponent<CharacterHealth>();
            // Three hearts; the heart board test expects three heart containers from this.
            health.MaxHealth = health.CurrentHealth = 3;
            // Ui.Set fills serialized fields by name, here the motor's landing sensor.
            Ui.Set(go.GetComponent<PlayerDefaultMotor>(), "_defaultTargetingSensor", Child<LandingTargetSensor>("Sensor", go.transform));
            var swapper = go.AddComponent<PlayerCostumeSwapper>();
            // The four costume mesh slots of the swapper, each given its own renderer child.
            foreach (var piece in new[] { "_headLuckyMeshPrefabComponent", "_bodyLuckyMeshPrefabComponent", "_feetLuckyMeshPrefabComponent", "_capeLuckyMeshPrefabComponent" })
                Ui.Set(swapper, piece, Child<SkinnedMeshRenderer>(piece, go.transform));
            // Worn head costumes appear as children of this Head transform, which the tests check.
            Child<Transform>("Head", go.transform);
            _player = player;
            // The model spot at z = 40 is where opening the screen puts the player.
            _shop = Shop(new Vector3(0f, 0f, 40f));
            go.SetActive(true);
        }

        /// <summary>
        /// Switches scene building on and hooks Build before loading, so the new scene is built
        /// before its first frames. It then waits up to 500 frames for the player to land and lose
        /// its input lock.
        /// </summary>
        void Load(string scene)
        {
            Ui.BuildScenes(true);
            SceneManager.sceneLoaded += Build;
            Ui.Load(scene);
            GameBoot.RunUntil(() => _player.MoveState == PlayerMoveState.Grounded && !_player.HasInputLock, 500);
        }

        static PlayerCostume Costume(string name)
        {
            // Looks a head costume up by asset name; Array.Find gives null if none matches.
            return Array.Find(PlayerCostumeManager.Instance.AvailableHeadCostumes, c => c.name == name);
        }

        // The costume screen as the hub holds it: two rows of cells (heads, bodies) with their selectors, the model's
        // spot, the texts, the hint bar and the shop's own coin count; a shared trigger opens it.
        static UIScreenCostume Shop(Vector3 modelSpot)
        {
            var screen = Ui.Object("CostumeScreen", null, typeof(Canvas), typeof(UIScreenCostume));
            var shop = screen.GetComponent<UIScreenCostume>();
            // One scroll row with a single cell template whose animators, price text and preview
            // images are all wired. Its selection event is routed to the screen's
            // UpdateCostumeSelected.
            CostumeScrollView Row(string name)
            {
                var row = Ui.Object(name, screen.transform, typeof(ScrollPositionController), typeof(CostumeScrollView));
                var cell = Ui.Object("Cell", row.transform, typeof(RectTransform), typeof(CostumeScrollViewCell), typeof(Animator));
                var cellView = cell.GetComponent<CostumeScrollViewCell>();
                Ui.Set(cellView, "_scrollAnimator", cell.GetComponent<Animator>());
                Ui.Set(cellView, "_stateAnimator", Ui.Object("State", cell.transform, typeof(Animator)).GetComponent<Animator>());
                Ui.Set(cellView, "_price", Ui.Object("Price", cell.transform, typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
                foreach (var image in new[] { "_previewImage", "_previewImageBg", "_previewImageLocked", "_lockIcon", "_previewImageLockedBg" })
                    Ui.Set(cellView, image, Ui.Object(image, cell.transform, typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>());
                var view = row.GetComponent<CostumeScrollView>();
                Ui.Set(view, "_scrollPositionController", row.GetComponent<ScrollPositionController>());
                Ui.Set(view, "cellBase", cell);
                view.OnCostumeChanged = new CostumeScrollView.CostumeSelectionChangedEvent();
                view.OnCostumeChanged.AddListener(shop.UpdateCostumeSelected);
                return view;
            }
            Ui.Set(shop, "_scrollViewTop", Row("Heads"));
            Ui.Set(shop, "_scrollViewBottom", Row("Bodies"));
            Ui.Set(shop, "_selectorTop", Ui.Object("SelectorTop", screen.transform, typeof(Animator)).GetComponent<Animator>());
            Ui.Set(shop, "_selectorBottom", Ui.Object("SelectorBottom", screen.transform, typeof(Animator)).GetComponent<Animator>());
            var banner = Ui.Object("Unlock", screen.transform, typeof(Animator));
            Ui.Object("Text", banner.transform, typeof(RectTransform), typeof(TextMeshProUGUI), typeof(Localize), typeof(Playful.SuperLucky.Ui.Text.TextShaderSwapper))
                .GetComponent<TextMeshProUGUI>().fontSharedMaterial = new Material(Shader.Find("TMPro/Distance Field ZTest"));
            Ui.Set(shop, "_costumeUnlock", banner.GetComponent<Animator>());
            var model = Ui.Object("Model", screen.transform);
            model.transform.position = modelSpot;
            Ui.Set(shop, "_modelAchor", model);
            Ui.Set(shop, "_modelRotationSpeed", 90f);
            Ui.Set(shop, "_screenCanvas", screen.GetComponent<Canvas>());
            // Open fires this trigger name to show the screen.
            Ui.Set(shop, "_showScreenOnTrigger", "open_costume_shop");
            // The localization term the flavor text takes for a costume that needs DLC.
            Ui.Set(shop, "_dlcRequiredTerm", "costume_dlc_required");
            Ui.Set(shop, "_coinDisplay", Ui.Object("Coins", screen.transform, typeof(UiPlayerCoinDisplay)).GetComponent<UiPlayerCoinDisplay>());
            Ui.Set(shop, "_textTitle", Ui.Object("Title", screen.transform, typeof(TextMeshProUGUI), typeof(Localize)).GetComponent<Localize>());
            Ui.Set(shop, "_textFlavor", Ui.Object("Flavor", screen.transform, typeof(RectTransform), typeof(TextMeshProUGUI), typeof(Localize)).GetComponent<Localize>());
            Ui.Set(shop, "_actionBar", Ui.ActionBar(screen.transform));
            // The hat is the only main head costume offered here.
            shop.MainCostumes = new[] { Costume("HeadAlt") };
            // The HUD's own coin display, which takes the instance back once the screen closes.
            Ui.Object("HudCoins", null, typeof(UiPlayerCoinDisplay)).SetActive(true);
            // Every child is switched on while the root stays off. The root comes on last, so the
            // screen's components start with every reference already set.
            foreach (var t in screen.GetComponentsInChildren<Transform>(true)) t.gameObject.SetActive(t != screen.transform);
            screen.SetActive(true);
            return shop;
        }

        /// <summary>
        /// The profile's total coins, the stat the screen spends.
        /// </summary>
        static RecordStatManager.Stat Coins { get { return SuperLuckyRecordManager.Instance.ProfileStats.TotalCoins; } }

        /// <summary>
        /// A body costume at the given scroll position, priced 10, with no attachments. Its
        /// requirement list starts empty for the test to fill.
        /// </summary>
        static PlayerCostumeBody Body(string name, int order)
        {
            var body = ScriptableObject.CreateInstance<PlayerCostumeBody>();
            body.name = name;
            body.CostumeScrollOrder = order;
            body.Price = 10;
            body.Attachments = new PlayerCostume.Attachment[0];
            body.Requirements = new List<Playful.SuperLucky.Gameplay.GameProgress.GameProgressRequirement>();
            return body;
        }

        void Open(UIScreenCostume shop)
        {
            Playful.Unity.Events.SharedTrigger.Send("open_costume_shop", (GameObject)null);
            // Waits up to 300 frames for the screen to be shown and the fade to clear. Two more
            // frames let it settle.
            GameBoot.RunUntil(() => shop.gameObject.activeSelf && !GlobalFadeController.IsPartiallyFadedOut, 300);
            EngineLoop.RunFrames(2);
        }

        void Close(UIScreenCostume shop)
        {
            Ui.Press(Key.Escape);
            // The screen is done once it gives the player back.
            GameBoot.RunUntil(() => !shop.gameObject.activeSelf && _player.MoveState != PlayerMoveState.Locked, 300);
        }

        [Fact]
        public void CostumeScreenPreviewsTheBrowsedCostumeSellsItForCoinsAndTheWornOneStaysOnLeaving()
        {
            var costumes = PlayerCostumeManager.Instance;
            var hat = Costume("HeadAlt");
            // Ownership is noted before ClearSaveState so the finally block can restore it.
            bool hadHat = costumes.DoesPlayerOwnCostume(hat);
            costumes.ClearSaveState();
            Load("Chapter01_Hub_Skyworld");
            var shop = _shop;
            var head = _player.transform.Find("Head");
            // The profile's coin total, put back in the finally block.
            int coinsBefore = Coins.GetIntValue();
            try
            {
                Coins.SetValue(30);
                Assert.False(shop.gameObject.activeSelf);

                Open(shop);
                // Opening moved the player to the model spot given to Shop.
                Assert.Equal(new Vector3(0f, 0f, 40f), _player.transform.position);
                Assert.Equal(PlayerMoveState.Locked, _player.MoveState);
                Assert.True(UIInputManager.DisableShowMenu);
                // No head costume is worn before browsing.
                Assert.Equal(0, head.childCount);

                // The hat is not owned: browsing to it shows it on the model and offers it for sale.
                Ui.Press(Key.RightArrow);
                EngineLoop.RunFrames(10);
                // The hat is previewed on the player's Head.
                Assert.Equal("Hat(Clone)", head.GetChild(0).name);
                Assert.Equal("costume_hat", shop.transform.Find("Title").GetComponent<Localize>().Term);
                Ui.Press(Key.Return);
                Assert.False(UiDialogueBox.IsDialogueActive(), "30 coins do not buy a 50-coin hat");
                Close(shop);
                Assert.Equal(0, head.childCount);
                // Closing moves the player off the model spot and gives the menu back.
                Assert.NotEqual(new Vector3(0f, 0f, 40f), _player.transform.position);
                Assert.False(UIInputManager.DisableShowMenu);

                // 30 + 40 = 70 coins, so the 50-coin hat leaves 20, as asserted below.
                TrinketRewardManager.CollectPendingCoins(40); // a hub's coins are the profile's
                Open(shop);
                Ui.Press(Key.RightArrow);
                EngineLoop.RunFrames(10);
                Ui.Press(Key.Return);
                // The first Return opens the purchase dialogue and the second confirms it.
                Assert.True(UiDialogueBox.IsDialogueActive());
                Ui.Press(Key.Return);
                EngineLoop.RunFrames(10);
                Assert.True(costumes.DoesPlayerOwnCostume(hat));
                Assert.Equal(20, Coins.GetIntValue());
                // The screen's own coin display follows the purchase.
                Assert.Equal(20, shop.transform.Find("Coins").GetComponent<UiPlayerCoinDisplay>().DisplayedCount);

                // Wearing it: the reaction can be skipped, the screen closes and the hat stays on.
                Ui.Press(Key.Return);
                // The first Return wears the hat, the second skips the reaction.
                Ui.Press(Key.Return);
                GameBoot.RunUntil(() => !shop.gameObject.activeSelf && !GlobalFadeController.IsPartiallyFadedOut, 300);
                Assert.Same(hat, costumes.ActiveCostumeHead);
                // After closing, the HUD's display is the coin display instance again.
                Assert.Equal("HudCoins", UiPlayerCoinDisplay.Instance.name);
                Assert.Equal("Hat(Clone)", head.GetChild(0).name);
                // The player stays locked until the equip animation state exits; OnStateExit is
                // called by hand below, then frames run for the release.
                Assert.Equal(PlayerMoveState.Locked, _player.MoveState);
                ScriptableObject.CreateInstance<PlayerCostumeNotifyEquipComplete>().OnStateExit(_player.VisualController.Animator, default(AnimatorStateInfo), 0);
                EngineLoop.RunFrames(30);
                Assert.NotEqual(PlayerMoveState.Locked, _player.MoveState);
            }
            finally
            {
                Coins.SetValue(coinsBefore);
                costumes.ClearSaveState();
                // ClearSaveState drops the hat, so it is granted back only if it was owned before.
                if (hadHat) costumes.GrantOwnershipForCostume(hat);
            }
        }

        [Fact]
        public void CostumeScreenRefusesASecretCostumeOffersTheStoreForDlcRevealsAnEarnedOneAndWearsOnlyOwnedPairs()
        {
            // Two more bodies in the game's costume list: one behind a secret (a blackboard flag), one behind DLC.
            var secret = Body("BodySecret", 1);
            secret.SecretRequirementReasonTerm = "costume_secret_hint";
            // The secret body needs the blackboard flag test_secret_costume to be set.
            secret.Requirements.Add(new Playful.SuperLucky.Gameplay.GameProgress.GameProgressRequirement { RequirementType = Playful.SuperLucky.Gameplay.GameProgress.GameProgressRequirement.GameProgressRequirementType.Blackboard, RequiredBlackboardString = "test_secret_costume" });
            var dlc = Body("BodyDlc", 2);
            dlc.DlcUnlockedRequirement = Playful.SuperLucky.DownloadableContent.DownloadableContentStateManager.DlcPackageId.Dlc1;
            // The game's costume list; both bodies are removed again in finally.
            var list = GameConfiguration.Instance.GetComponentInChildren<Playful.SuperLucky.Startup.PlayerCostumeReference>().PlayerCostumes;
            var costumes = PlayerCostumeManager.Instance;
            var hat = Costume("HeadAlt");
            bool hadHat = costumes.DoesPlayerOwnCostume(hat);
            var blackboard = SuperLuckyRecordManager.Instance.GlobalBlackboard;
            list.Add(secret);
            list.Add(dlc);
            costumes.ClearSaveState();
            try
            {
                Load("Chapter01_Hub_Skyworld");
                var shop = _shop;
                var flavor = shop.transform.Find("Flavor").GetComponent<Localize>();
                var bodies = shop.transform.Find("Bodies").GetComponent<CostumeScrollView>();
                var selector = shop.transform.Find("SelectorBottom").GetComponent<Animator>();
                Open(shop);
                // Down moves the selector to the body row, the one the bodies test uses.
                Ui.Press(Key.DownArrow);
                Assert.True(selector.GetBool("ShowSelector"));
                Ui.Press(Key.RightArrow);
                EngineLoop.RunFrames(10);
                // The first step right lands on the secret body (scroll order 1), the next on the
                // DLC body (order 2).
                Assert.Same(secret, bodies.SelectedCostume);
                Assert.Equal("costume_secret_hint", flavor.Term);
                // An unrevealed secret shows no price in its cell at data index 1.
                Assert.Equal("", bodies.GetCellAtDataIndex(1).GetComponentInChildren<TextMeshProUGUI>().text); // no price shown
                Ui.Press(Key.Return);
                Assert.False(UiDialogueBox.IsDialogueActive(), "A secret costume cannot be bought");

                Ui.Press(Key.RightArrow);
                EngineLoop.RunFrames(10);
                Assert.Equal("costume_dlc_required", flavor.Term);
                Ui.Press(Key.Return);
                Assert.True(UiDialogueBox.IsDialogueActive(), "A DLC costume offers the store");
                Ui.Press(Key.Return);
                // Confirming goes to the store, which needs the Steam overlay: without it the player is told so.
                var notice = GameObject.Find("UiDialogueBoxConfirm(Clone)");
                Assert.True(notice.activeSelf);
                // The store path fails without the overlay and shows this notice instead.
                Assert.Equal("steam_overlayrequired_storefunction", notice.transform.Find("Description").GetComponent<Localize>().Term);
                Ui.Press(Key.Return);
                Assert.False(UiDialogueBox.IsDialogueActive());
                // Going through the store does not grant the costume.
                Assert.False(costumes.DoesPlayerOwnCostume(dlc));
                Close(shop);

                // The secret found: the next visit reveals the costume on its own, then lets the player browse.
                blackboard.SetBool("test_secret_costume", true, shop);
                var banner = shop.transform.Find("Unlock").GetComponent<Animator>();
                Open(shop);
                Ui.Press(Key.Escape); // ignored during the reveal
                Assert.True(shop.gameObject.activeSelf);
                // After 40 frames the banner shows the secret body, but the reveal is not yet
                // recorded.
                EngineLoop.RunFrames(40);
                Assert.True(banner.GetBool("Display"));
                Assert.Same(secret, bodies.SelectedCostume);
                Assert.False(secret.GetHasBeenRevealed());
                // After 100 more frames the banner hides and the reveal is recorded.
                EngineLoop.RunFrames(100);
                Assert.False(banner.GetBool("Display"));
                Assert.True(secret.GetHasBeenRevealed());
                // Once revealed, the cell shows the price of 10 set by Body.
                Assert.Equal("x10", bodies.GetCellAtDataIndex(1).GetComponentInChildren<TextMeshProUGUI>().text);

                // Wearing an owned head with an unowned body is refused: the selector goes to the body row, which errs.
                Ui.Press(Key.UpArrow);
                Assert.Same(Costume("HeadDefault"), shop.transform.Find("Heads").GetComponent<CostumeScrollView>().SelectedCostume);
                // Cleared so the check after Return sees the selector raised anew.
                selector.ResetTrigger("ShowSelector");
                Ui.Press(Key.Return);
                Assert.True(selector.GetBool("ShowSelector"));
                // The error trigger plays on the unowned body's cell, and the screen stays open.
                Assert.True(bodies.GetCellAtDataIndex(1).transform.Find("State").GetComponent<Animator>().GetBool("TriggerError"));
                Assert.True(shop.gameObject.activeSelf);
                Close(shop);
                // The body worn after closing is still the default one.
                Assert.Same(costumes.DefaultCostumes.Find(c => c is PlayerCostumeBody), costumes.ActiveCostumeBody);
            }
            finally
            {
                // The secret's own flag and the reveal and notify flags named after BodySecret,
                // cleared so a later run starts unrevealed.
                foreach (var flag in new[] { "test_secret_costume", "costume_shop_has_revealed_BodySecret", "costume_shop_has_notified_BodySecret" })
                    blackboard.SetBool(flag, false, (Component)null);
                // Removes the added bodies from the game's list again.
                list.Remove(secret);
                list.Remove(dlc);
                costumes.ClearSaveState();
                if (hadHat) costumes.GrantOwnershipForCostume(hat);
            }
        }

        [Fact]
        public void HeartBoardMarksTheLostHeartOnDamageAndFollowsThePlayerThroughAFallRespawn()
        {
            // The HUD's heart board, kept across levels: a canvas, the anchor it moves and the board under it; the heart
            // prefab holds its full and empty hearts and an animator.
            var hud = Ui.Object("Hud", null, typeof(RectTransform));
            // Kept across scene loads, so the board built here outlives the load in Load.
            UnityEngine.Object.DontDestroyOnLoad(hud);
            var anchor = Ui.Object("Anchor", hud.transform, typeof(RectTransform)).transform;
            var board = Ui.Object("Hearts", anchor, typeof(UIHeartDisplay), typeof(Animator)).GetComponent<UIHeartDisplay>();
            var heart = Ui.Object("Heart", Ui.Object("Prefabs", hud.transform).transform, typeof(UIHeartContainer), typeof(Animator)).GetComponent<UIHeartContainer>();
            var visuals = Ui.Object("Visuals", heart.transform);
            heart.FullHeart = Ui.Object("Full", visuals.transform);
            heart.EmptyHeart = Ui.Object("Empty", visuals.transform);
            // The heart prefab's visuals show from its start.
            heart.SetVisibleOnStart = true;
            Ui.Set(heart, "_toShow", visuals);
            Ui.Set(board, "_heartPrefab", heart.gameObject);
            Ui.Set(board, "_anchorToMoveHeartContainer", anchor);
            Ui.Set(board, "_parentRectTransform", hud.GetComponent<RectTransform>());
            Ui.Set(board, "_animator", board.GetComponent<Animator>());
            // Lets this board replace any board instance already present.
            Ui.Set(board, "_overrideExistingInstance", true);
            // The Prefabs parent stays off so its heart stays a template and only the board's
            // copies are active.
            foreach (var t in hud.GetComponentsInChildren<Transform>(true)) t.gameObject.SetActive(t.name != "Prefabs");
            try
            {
                Load("SC_GatheringGolems_01");
                // Waits for the board to set itself up from the player's health.
                GameBoot.RunUntil(() => board.Setup, 100);
                var hearts = new List<Animator>();
                foreach (Transform t in board.transform) hearts.Add(t.GetComponent<Animator>());
                // One heart per point of the player's MaxHealth of 3.
                Assert.Equal(3, hearts.Count);
                // Left idle for 150 frames, the board scales out.
                EngineLoop.RunFrames(150);
                Assert.True(board.GetComponent<Animator>().GetBool("ScaleOut"));

                // A hit: the board comes up, the hearts still held play "Gained" and the third plays "Lost".
                _player.SendEvent(new DamageInteractionEvent(_player.transform, DamageType.Default, 1));
                EngineLoop.RunFrames(2);
                Assert.False(board.GetComponent<Animator>().GetBool("ScaleOut"));
                // With 2 health, hearts 0 and 1 play Gained and heart 2 plays Lost.
                Assert.True(hearts[0].GetBool("Gained") && hearts[1].GetBool("Gained") && !hearts[1].GetBool("Lost"));
                Assert.True(hearts[2].GetBool("Lost"));
                // Without a respawn the anchor stays at its resting spot.
                Assert.Equal(Vector3.zero, anchor.localPosition);
                // Triggers are reset so later checks see only new ones.
                foreach (var a in hearts) { a.ResetTrigger("Gained"); a.ResetTrigger("Lost"); }
                GameBoot.RunUntil(() => _player.MovementEnabled, 200);

                // A fall: while the screen is faded out the board stands over the player; the second heart goes, then the
                // board slides back.
                GameConfiguration.Instance.ActiveLevelSettings.DeathY = _player.transform.position.y - 3f;
                _floor.SetActive(false);
                GameBoot.RunUntil(() => _player.IsDoingFallRespawnSequence, 200);
                // The floor returns so the respawn lands on it.
                _floor.SetActive(true);
                GameBoot.RunUntil(() => GlobalFadeController.IsFadedOut, 200);
                EngineLoop.RunFrames(2);
                // While the screen is faded out the anchor has moved away from rest.
                Assert.NotEqual(Vector3.zero, anchor.localPosition);
                Assert.False(hearts[1].GetBool("Lost"));
                // The second heart plays Lost after the fall, taking health from 2 to 1.
                GameBoot.RunUntil(() => hearts[1].GetBool("Lost"), 300);
                Assert.True(hearts[0].GetBool("Gained") && !hearts[0].GetBool("Lost"));
                EngineLoop.RunFrames(50);
                // Fifty frames later the board is back at rest.
                Assert.Equal(Vector3.zero, anchor.localPosition);
            }
            finally
            {
                // The board was kept across loads, so it is switched off at the end.
                hud.SetActive(false);
            }
        }
    }
}
