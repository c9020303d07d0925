using System.Reflection;
using Playful.SuperLucky.Ui;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.UiMenus
{
    public class HudTests
    {
        public HudTests()
        {
            EngineLoop.Reset();
        }

        static T Set<T>(T target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return target; }
            }
            throw new System.MissingFieldException(target.GetType().Name, field);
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
            Set(toast, "_animator", animator);
            Set(toast, "_content", content);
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
