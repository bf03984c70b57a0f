/*
 * Builds bare UI objects on a reset engine and drives them through pointer calls and frames: two
 * toggle buttons wired to an Example group, and a Panel opened and closed.
 */
using RENNOTIA.OGAT;
using RENNOTIA.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace OGAT.Tests
{
	public class UITests
	{
		static ToggleButton makeToggle(string name, Example group)
		{
			GameObject go = new GameObject(name);
			go.AddComponent<RectTransform>();
			ToggleButton tb = go.AddComponent<ToggleButton>();
			tb.toggledImage = go.AddComponent<Image>();
			// Each toggle reports to the group, which is what lets a click on b turn a off.
			tb.OnToggled.AddListener(() => group.OnToggled(tb));
			return tb;
		}

		[Fact]
		public void ExampleToggleGroupKeepsOneToggleOn()
		{
			Engine.Reset();
			new GameObject("audio").AddComponent<AudioManager>();
			Example group = new GameObject("group").AddComponent<Example>();
			ToggleButton a = makeToggle("a", group), b = makeToggle("b", group);
			group.toggleGroup = new[] { a, b };
			Engine.RunFrames(2);

			a.OnPointerEnter();
			a.OnPointerClick();
			// 120 frames leave time for the toggle's transition to settle before its state is
			// read.
			Engine.RunFrames(120);
			Assert.True(a.toggled);
			Assert.Equal(ToggleButton.State.Toggled, a.state);

			a.OnPointerExit();
			b.OnPointerEnter();
			b.OnPointerClick();
			Engine.RunFrames(120);
			Assert.True(b.toggled);
			Assert.False(a.toggled);
			Assert.Equal(ToggleButton.State.Idle, a.state);
		}

		[Fact]
		public void PanelOpensAndClosesOverFrames()
		{
			Engine.Reset();
			GameObject go = new GameObject("panel");
			Panel p = go.AddComponent<Panel>();
			p.rt = go.AddComponent<RectTransform>();
			Engine.RunFrames(2);
			p.SetOpen(true);
			Engine.RunFrames(120);
			Assert.Equal(Panel.State.Hover, p.state);
			// Once open, the panel rests in Hover with the component itself disabled.
			Assert.False(p.enabled);
			p.SetOpen(false);
			Engine.RunFrames(120);
			Assert.Equal(Panel.State.Idle, p.state);
		}
	}
}
