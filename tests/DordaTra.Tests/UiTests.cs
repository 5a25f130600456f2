/*
 * Builds the manager singletons once, and then checks two things. One is the view life cycle with
 * its open and close notifications, sent through Facade observers. The other is message-box
 * behaviour: button clicks run the matching action, an OK box closes by itself after enough
 * frames, and an action may open the next box. Engine.Frame advances the scene between steps so
 * that opening, closing and clicks take effect before the assertions.
 */
using System.Collections.Generic;
using DordaTra.Common.Observers;
using DordaTra.LCC.App;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI;
using DordaTra.LCC.UI.Controller;
using DordaTra.LCC.UI.View;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace DordaTra.Tests
{
    public class UiTests
    {
        private static void Scene()
        {
            // Each manager is created only when its Instance is null, so calling Scene from
            // several tests adds no duplicates.
            if (ResMgr.Instance == null) new GameObject("res").AddComponent<ResMgr>();
            if (UIMgr.Instance == null) new GameObject("ui").AddComponent<UIMgr>();
            if (MessageBoxController.Instance == null) new GameObject("box").AddComponent<MessageBoxController>();
        }

        [Fact]
        public void ViewsOpenOnceAndTellWhenTheyOpenAndClose()
        {
            Scene();
            var notes = new List<string>();
            // Kept in a variable so the same delegate can be removed afterwards.
            System.Action<DordaTra.Common.Observers.Interfaces.INotification> handler = n => notes.Add(n.Type);
            Facade.Instance.RegisterObserver(CaptureView.PATH, handler);
            var view = CaptureView.OpenView();
            Assert.Same(view, UIMgr.Instance.GetView<CaptureView>(LayerType.UI));
            // A second open returns the existing view yet still notifies OPEN, giving two OPEN
            // entries.
            Assert.Same(view, CaptureView.OpenView());
            view.Close();
            Engine.Frame();
            Facade.Instance.RemoveObserver(CaptureView.PATH, handler);
            Assert.Null(UIMgr.Instance.GetView<CaptureView>(LayerType.UI));
            // Unity's overloaded == reports a destroyed object as null even though the reference
            // remains.
            Assert.True(view == null);
            Assert.Equal(new[] { Const.OPEN, Const.OPEN, Const.CLOSE }, notes);
        }

        [Fact]
        public void MessageBoxAnswersRunTheirActions()
        {
            Scene();
            var ran = new List<string>();
            MessageBoxView.ShowWhetherMessage("t", "m", () => ran.Add("ok"), () => ran.Add("cancel"));
            Engine.Frame();
            EventSystem.Click(UIMgr.Instance.GetView<MessageBoxView>(LayerType.UI).transform.Find("m_CancelBtn").gameObject);
            Engine.Frame();
            MessageBoxView.ShowWhetherMessage("t", "m", () => ran.Add("ok"), () => ran.Add("cancel"));
            Engine.Frame();
            EventSystem.Click(UIMgr.Instance.GetView<MessageBoxView>(LayerType.UI).transform.Find("m_OKbtn").gameObject);
            Engine.Frame();
            MessageBoxView.ShowOKMessage("t", "m", () => ran.Add("auto"));
            // Unpaced frames let the 110 iterations reach the auto-close of the OK box without
            // waiting in real time.
            Engine.Paced = false;
            for (int i = 0; i < 110; i++) Engine.Frame();
            Assert.Equal(new[] { "cancel", "ok", "auto" }, ran);
            Assert.Null(UIMgr.Instance.GetView<MessageBoxView>(LayerType.UI));

            // The first box's OK action opens a second box, which must survive the first one
            // closing.
            MessageBoxView.ShowOKMessage("t", "first", () => MessageBoxView.ShowWhetherMessage("t", "second"), false);
            Engine.Frame();
            EventSystem.Click(UIMgr.Instance.GetView<MessageBoxView>(LayerType.UI).transform.Find("m_OKbtn").gameObject);
            Engine.Frame();
            var chained = UIMgr.Instance.GetView<MessageBoxView>(LayerType.UI);
            Assert.Equal("second", chained.transform.Find("m_MessageTMP").GetComponent<TMPro.TMP_Text>().text);
        }
    }
}
