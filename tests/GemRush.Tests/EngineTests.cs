using Calvabex.GemRush;
using TMPro;
using UnityEngine;
using Xunit;

// The engine stand-in's frame loop, coroutines and tweens, as the project's MonoBehaviours use them.
[Collection("Engine")]
public class EngineTests {
	/// <summary>
	/// Wires an ErrorMessage with a 0.2 s fade-in and a 1 s wait, then runs one frame so its
	/// start-up has run before a test shows anything; the window starts inactive.
	/// </summary>
	static ErrorMessage NewErrorMessage() {
		StandInHost.Reset();
		var msg = new GameObject("Error").AddComponent<ErrorMessage>();
		msg.text = new GameObject("Text").AddComponent<TextMeshProUGUI>();
		msg.window = new GameObject("Window").AddComponent<HideActive>();
		msg.fadeInTime = 0.2f;
		msg.waitTime = 1f;
		StandInHost.Frame();
		return msg;
	}

	[Fact]
	public void ErrorMessageShowsItsWindowThenHidesItAfterTheWait() {
		var msg = NewErrorMessage();
		Assert.False(msg.window.gameObject.activeSelf);

		msg.ShowMessage("Server unreachable");
		StandInHost.Frame();
		Assert.True(msg.window.gameObject.activeSelf);
		Assert.Equal("Server unreachable", msg.text.text);
		float shownAt = Time.realtimeSinceStartup;

		Assert.True(StandInHost.RunUntil(() => msg.window.Hidden, 5f));
		Assert.False(msg.window.gameObject.activeSelf);
		// The 0.2 s fade-in plus the 1 s wait gives 1.2 s; the range leaves room for the frame
		// steps.
		Assert.InRange(Time.realtimeSinceStartup - shownAt, 1.19f, 1.25f);
	}

	[Fact]
	public void ANewErrorMessageRestartsTheWait() {
		var msg = NewErrorMessage();
		msg.ShowMessage("first");
		StandInHost.RunUntil(() => false, 1f);
		msg.ShowMessage("second");
		StandInHost.RunUntil(() => false, 0.6f);
		// By now 1.6 s have passed since the first message, which is past its 1.2 s, so a window
		// still showing means the second message restarted the wait.
		Assert.False(msg.window.Hidden);
		Assert.Equal("second", msg.text.text);
		Assert.True(StandInHost.RunUntil(() => msg.window.Hidden, 1f));

		// A toast shown again stays for its whole wait too.
		var toast = new GameObject("Toast").AddComponent<TextToast>();
		toast.items = new System.Collections.Generic.List<Hideable> { msg.window };
		toast.inverted = new System.Collections.Generic.List<Hideable>();
		toast.text = msg.text;
		toast.showTime = 1f;
		toast.Toast("first");
		StandInHost.RunUntil(() => false, 1f);
		toast.Toast("second");
		StandInHost.RunUntil(() => false, 1f);
		// This is two seconds after the first toast but one after the second, so it is still shown
		// only because showTime restarted.
		Assert.False(toast.Hidden);
		Assert.True(StandInHost.RunUntil(() => toast.Hidden, 1f));
	}

	[Fact]
	public void SfxManagerRegistersTheEffectsUnderItByNameInAwake() {
		StandInHost.Reset();
		var root = new GameObject("Sfx");
		SoundEffect Child(string name) {
			var go = new GameObject(name);
			go.transform.SetParent(root.transform, false);
			return go.AddComponent<SoundEffect>();
		}
		var click = Child("Click");
		var clickAgain = Child("Click");
		var win = Child("Win");
		var source = root.AddComponent<AudioSource>();
		var mgr = root.AddComponent<SfxManager>();

		Assert.Same(mgr, SfxManager.one);
		// Two children are named Click, and only the first is kept under that name, yet both get
		// the AudioSource.
		Assert.Equal(2, mgr.effects.Count);
		Assert.Same(click, mgr.effects["Click"]);
		Assert.Same(win, mgr.effects["Win"]);
		Assert.Same(source, clickAgain.audioSource);
	}

	[Fact]
	public void HideFadeCutsInputAtOnceAndFadesOutUnlessShownAgain() {
		StandInHost.Reset();
		var fade = new GameObject("Panel").AddComponent<HideFade>();
		var group = fade.GetComponent<CanvasGroup>();

		fade.Hide(0.5f);
		Assert.False(group.interactable);
		Assert.True(StandInHost.RunUntil(() => group.alpha == 0f, 1f));

		fade.Show(0.5f);
		StandInHost.Frame();
		// Hide(0) comes right after Show, and after a full second alpha is still 0, so the Show's
		// fade-in doesn't bring the panel back.
		fade.Hide(0f);
		StandInHost.RunUntil(() => false, 1f);
		Assert.Equal(0f, group.alpha);
		Assert.True(fade.Hidden);
	}
}
