using I2.Loc;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Ui;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.UiMenus
{
    [Collection("Game UiMenus")]
    public class HudTests : System.IDisposable
    {
        public HudTests()
        {
            GameBoot.Ensure();
            Ui.BackToTitle();
        }

        public void Dispose()
        {
            Ui.BackToTitle();
        }

        [Fact]
        public void CoinsPaidToThePlayerShowTheNewTotalOnTheHudAndFlyOff()
        {
            var hud = Ui.Object("CoinDisplay", null, typeof(UiPlayerCoinDisplay));
            var count = Ui.Object("Count", hud.transform, typeof(TextMeshPro)).GetComponent<TextMeshPro>();
            var flyoffLabel = Ui.Object("Flyoff", hud.transform, typeof(TextMeshPro), typeof(UICoinFlyoff)).GetComponent<TextMeshPro>();
            Ui.Set(flyoffLabel.GetComponent<UICoinFlyoff>(), "_textLabel", flyoffLabel);
            Ui.Set(flyoffLabel.GetComponent<UICoinFlyoff>(), "_fadeDuration", 0.5f);
            Ui.Set(hud.GetComponent<UiPlayerCoinDisplay>(), "_countText", count);
            Ui.Set(hud.GetComponent<UiPlayerCoinDisplay>(), "_flyoff", flyoffLabel.GetComponent<UICoinFlyoff>());
            foreach (var t in hud.GetComponentsInChildren<Transform>(true)) t.gameObject.SetActive(true);
            EngineLoop.RunFrames(1);
            int before = SuperLuckyRecordManager.Instance.LevelStats.TotalCoins.GetIntValue();

            TrinketRewardManager.CollectPendingCoins(5);
            Assert.Equal((before + 5).ToString(), count.text);
            Assert.Equal("5", flyoffLabel.text);
            Assert.Equal(1f, flyoffLabel.color.a);
            EngineLoop.RunFrames(40);
            Assert.Equal(0f, flyoffLabel.color.a);

            // A purchase pays out without a flyoff of its own.
            TrinketRewardManager.CollectPendingCoins(-3, wasPurchase: true);
            Assert.Equal((before + 2).ToString(), count.text);
            Assert.Equal(0f, flyoffLabel.color.a);
        }

        [Fact]
        public void MessageScreenShowsItsTitleAndTextAndHidesAnEmptyTitle()
        {
            var message = UIMessage.Show("Warning", "Your machine does not meet the min spec.");
            var screen = message.GetComponent<UIMessage>();
            Assert.Equal("Warning", screen.TitleText.GetComponent<TextMeshPro>().text);
            Assert.Equal("Your machine does not meet the min spec.", screen.BodyText.GetComponent<TextMeshPro>().text);

            var untitled = UIMessage.Show(string.Empty, "Controller disconnected").GetComponent<UIMessage>();
            Assert.False(untitled.TitleText.activeSelf);
            Assert.True(untitled.BodyText.activeSelf);
            untitled.Destroy();
            EngineLoop.RunFrames(1);
            Assert.True(untitled == null);
        }

        [Fact]
        public void LoadingScreenShowsATipWhileALevelLoadsAndGoesAway()
        {
            var languages = new GameObject("Languages").AddComponent<LanguageSource>();
            languages.mSource.mLanguages.Add(new LanguageData { Name = "English", Code = "en" });
            languages.mSource.mTerms.Add(new TermData { Term = "loading_tip_01", Languages = new[] { "Burrow under fences!" } });
            LocalizationManager.CurrentLanguage = "English";
            var tipText = UiLoadingScreen.Instance.transform.Find("Tip/TipText").GetComponent<TextMeshProUGUI>();

            bool shown = false;
            GameHook.Instance.LoadScene("SC_GatheringGolems_01", GameHook.LoadType.Start);
            for (int i = 0; i < 300 && !shown; i++)
            {
                EngineLoop.RunFrames(1);
                shown = UiLoadingScreen.Instance.gameObject.activeSelf;
            }
            Assert.True(shown);
            Assert.Equal("Burrow under fences!", tipText.text);
            Ui.Settle();
            Assert.False(UiLoadingScreen.Instance.gameObject.activeSelf);
            Assert.Equal("SC_GatheringGolems_01", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void ShamrockCounterShowsTheDisplayForTheLevelsCloverCount()
        {
            var counter = Ui.Object("ShamrockCounter", null, typeof(UIShamrockCounter));
            var one = Ui.Object("One", counter.transform);
            var four = Ui.Object("Four", counter.transform);
            Ui.Set(counter.GetComponent<UIShamrockCounter>(), "_oneCloverLevelDisplay", one);
            Ui.Set(counter.GetComponent<UIShamrockCounter>(), "_fourCloverLevelDisplay", four);
            Object.DontDestroyOnLoad(counter);
            counter.SetActive(true);
            EngineLoop.RunFrames(1);
            Assert.False(one.activeSelf || four.activeSelf);

            Ui.Load("SC_GatheringGolems_01");
            Assert.True(four.activeSelf);
            Assert.False(one.activeSelf);
            Object.Destroy(counter);
        }

        // Plays the toast's animator controller: its State (0 hidden, 2 visible) follows BeVisible a frame later.
        class ToastAnimation : MonoBehaviour
        {
            void LateUpdate()
            {
                var animator = GetComponent<Animator>();
                animator.SetInteger("State", animator.GetBool("BeVisible") ? 2 : 0);
            }
        }

        static TextMeshPro Toast(out Animator animator)
        {
            var go = new GameObject("Toast");
            go.SetActive(false);
            animator = go.AddComponent<Animator>();
            go.AddComponent<ToastAnimation>();
            var content = new GameObject("Content").AddComponent<TextMeshPro>();
            content.transform.SetParent(go.transform);
            var toast = go.AddComponent<UiToast>();
            Ui.Set(toast, "_animator", animator);
            Ui.Set(toast, "_content", content);
            go.SetActive(true);
            return content;
        }

        [Fact]
        public void ToastsShowOneAtATimeInOrderAndStayLongerWhenNothingWaits()
        {
            var content = Toast(out Animator animator);
            UiToast.Show("coins", ToastContent.CreateRaw("Coins", "100 coins", (Sprite)null));
            UiToast.Show("quest", ToastContent.CreateRaw("Quest", "Quest done", (Sprite)null));
            UiToast.Show("coins", ToastContent.CreateRaw("Coins", "200 coins", (Sprite)null));

            EngineLoop.RunFrames(3);
            Assert.Equal("200 coins", content.text);
            Assert.True(animator.GetBool("BeVisible"));

            // Another toast waits, so this one goes after 3 s.
            EngineLoop.RunFrames(148);
            Assert.True(animator.GetBool("BeVisible"));
            EngineLoop.RunFrames(5);
            Assert.Equal("Quest done", content.text);
            Assert.True(animator.GetBool("BeVisible"));

            // The last one stays 5 s, then the toast hides with nothing left.
            EngineLoop.RunFrames(240);
            Assert.True(animator.GetBool("BeVisible"));
            EngineLoop.RunFrames(20);
            Assert.False(animator.GetBool("BeVisible"));
            EngineLoop.RunFrames(50);
            Assert.False(animator.GetBool("BeVisible"));
        }

        [Fact]
        public void TheToastOnScreenIsUpdatedInPlaceWithABloop()
        {
            var content = Toast(out Animator animator);
            UiToast.Show("quest", ToastContent.CreateRaw("Quest", "1/3", (Sprite)null));
            EngineLoop.RunFrames(3);
            Assert.False(animator.GetBool("Bloop"));

            UiToast.Show("quest", ToastContent.CreateRaw("Quest", "2/3", (Sprite)null));
            Assert.Equal("2/3", content.text);
            Assert.True(animator.GetBool("Bloop"));

            // Not queued again: it hides after the idle time and nothing follows.
            EngineLoop.RunFrames(260);
            Assert.False(animator.GetBool("BeVisible"));
            EngineLoop.RunFrames(10);
            Assert.False(animator.GetBool("BeVisible"));
        }
    }
}
