/*
 * Tests the store-bound views, the Tr translation table, PageSwitcher, UiAnimation transitions and
 * AchievementMessage by building objects under one inactive root and stepping time with
 * Engine.Frame. Each test adds its components while the root is inactive, wires their fields, then
 * activates the root so every component starts with its fields already set.
 */
using System;
using Fenvaria;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The store-bound views, Tr, and the page switcher and UI transitions.
/// </summary>
public class ViewAndUiTests : GameTest {
    readonly GameObject root = new GameObject("Root");
    readonly Store store;

    public ViewAndUiTests() {
        // Keeping the root inactive defers Unity's Awake and OnEnable on everything added below
        // until a test calls root.SetActive(true).
        root.SetActive(false);
        store = Add<Store>("Store");
    }

    T Add<T>(string name, GameObject parent = null) where T : Component {
        var go = new GameObject(name, typeof(RectTransform));
        // worldPositionStays is false, so a new child keeps its local layout instead of being
        // moved to preserve its world position.
        go.transform.SetParent((parent ?? root).transform, false);
        return go.AddComponent<T>();
    }

    [Fact]
    public void ViewsFollowTheirKeysBothWays() {
        var target = new GameObject("Target");
        var alternate = new GameObject("Alternate");
        var active = Add<BoolToActiveView>("Active");
        active.store = store; active.key = "on"; active.target = target; active.alternateTarget = alternate;
        var button = Add<Button>("Button");
        var interactable = button.gameObject.AddComponent<BoolToInteractableView>();
        interactable.store = store; interactable.key = "on"; interactable.button = button; interactable.negate = true;
        var boolText = Add<Text>("BoolText");
        var boolString = boolText.gameObject.AddComponent<BoolToStringView>();
        boolString.store = store; boolString.key = "on"; boolString.label = boolText; boolString.trueString = ".Yes";
        var toggle = Add<Toggle>("Toggle");
        var toggleView = toggle.gameObject.AddComponent<BoolToToggleView>();
        toggleView.store = store; toggleView.key = "on"; toggleView.toggle = toggle;
        var bitmap = Add<BitmapText>("Time");
        var time = bitmap.gameObject.AddComponent<DateTimeToStringView>();
        time.store = store; time.key = "when"; time.label = bitmap;
        var formattedText = Add<Text>("Formatted");
        var formatted = formattedText.gameObject.AddComponent<FormattedStringView>();
        formatted.store = store; formatted.keys = new[] { "n", "name" }; formatted.label = formattedText; formatted.formatString = "{1}: {0}";
        var intText = Add<Text>("Int");
        var ints = intText.gameObject.AddComponent<IntToStringView>();
        ints.store = store; ints.key = "n"; ints.label = intText; ints.strings = new[] { "zero", "one", "many" };
        var field = Add<InputField>("Field");
        var fieldView = field.gameObject.AddComponent<StringToInputFieldView>();
        fieldView.store = store; fieldView.key = "name"; fieldView.inputField = field;
        var stringText = Add<Text>("String");
        var stringView = stringText.gameObject.AddComponent<StringView>();
        stringView.store = store; stringView.key = "n"; stringView.label = stringText; stringView.format = true; stringView.formatString = "Level {0}";
        var trText = Add<Text>("Tr");
        trText.gameObject.AddComponent<TrText>().tr = ".Yes";
        // The key is stored lowercase as ".yes" while the views ask for ".Yes", so the checks
        // below also show that a capital first letter in the key capitalizes the result.
        Tr.LoadFromString(".yes\nen yes indeed");
        store.Set("name", "Ann");
        store.Set("n", 7);
        store.Set("when", new DateTime(2020, 1, 1, 18, 5, 0));
        root.SetActive(true);
        Engine.Frame(0.1f);

        Assert.False(target.activeSelf);
        Assert.True(alternate.activeSelf);
        // negate is true, so a false "on" makes the button interactable.
        Assert.True(button.interactable);
        Assert.Equal("false", boolText.text);
        // \s accepts whichever whitespace the time formatter puts before PM, and 18:05 formats as
        // 6:05.
        Assert.Matches(@"^6:05\sPM$", bitmap.text);
        Assert.Equal("Ann: 7", formattedText.text);
        // strings has three entries: 7 is past the end and gives "many", and -3 later gives
        // "zero", so values outside the array map to the last or first entry.
        Assert.Equal("many", intText.text);
        Assert.Equal("Ann", field.text);
        Assert.Equal("Level 7", stringText.text);
        Assert.Equal("Yes indeed", trText.text);

        // These checks run with no frame in between, so a store change reaches the views as soon
        // as Set is called.
        store.Set("on", true);
        store.Set("n", -3);
        Assert.True(target.activeSelf);
        Assert.False(alternate.activeSelf);
        Assert.False(button.interactable);
        Assert.Equal("Yes indeed", boolText.text);
        Assert.True(toggle.isOn);
        Assert.Equal("zero", intText.text);
        Assert.Equal("Level -3", stringText.text);

        // Changing the toggle and the input field writes back to the store, and the formatted view
        // then picks up the new name.
        toggle.isOn = false;
        Assert.False(store.Get<bool>("on"));
        field.text = "Bob";
        Assert.Equal("Bob", store.Get<string>("name"));
        Assert.Equal("Bob: -3", formattedText.text);
    }

    [Fact]
    public void TrTranslatesKeysWithCasingFallbackArgumentsAndOverlay() {
        // "#" starts a comment line, and ".menu {" opens a group that prefixes ".menu" to ".play"
        // and ".two-lines" up to the closing brace.
        Tr.LoadFromString("# test pack\n.menu {\n.play\nen play {0}\nde spielen {0}\n.two-lines\nen one\nen two\n}\n.now\nen now\n");
        // The argument ".now" is itself a key and is translated before it is placed into {0}.
        Assert.Equal("play now", Tr.anslate(".menu.play", ".now"));
        Assert.Equal("Play now", Tr.anslate(".Menu.play", ".now"));
        // Two leading capitals in ".MEnu" turn the whole result to upper case, while one capital
        // in ".Menu" only capitalizes the first letter.
        Assert.Equal("PLAY NOW", Tr.anslate(".MEnu.play", ".now"));
        // Several en lines under one key are joined with a newline.
        Assert.Equal("one\ntwo", Tr.anslate(".menu.two-lines"));
        // "de-AT" has no entry of its own and falls back to "de", and "fr" falls back to the en
        // text.
        Assert.Equal("spielen x", Tr.anslateTo("de-AT", ".menu.play", "x"));
        Assert.Equal("now", Tr.anslateTo("fr", ".now"));
        Assert.Null(Tr.anslate(".missing"));
        // Text that does not start with a dot is not looked up and is only formatted with its
        // arguments.
        Assert.Equal("plain 3", Tr.anslate("plain {0}", 3));
        Assert.Equal(string.Empty, Tr.anslate("  "));

        Tr.Merge(".now\nen right now");
        Assert.Equal("now\nright now", Tr.anslate(".now"));
        Assert.Equal("play x", Tr.anslate(".menu.play", "x"));
        Tr.LoadFromString(".other\nen other");
        Assert.Null(Tr.anslate(".now"));
        // A closing brace with no open group is rejected with a UnityException.
        Assert.Throws<UnityException>(() => Tr.LoadFromString("}\n"));
        Tr.LoadFromTextAsset("Language");
    }

    [Fact]
    public void PageSwitcherMovesBetweenPagesAndIgnoresShowsWhileMoving() {
        var switcher = Add<PageSwitcher>("Pages");
        var a = Add<RectTransform>("A", switcher.gameObject);
        var b = Add<RectTransform>("B", switcher.gameObject);
        var c = Add<RectTransform>("C", switcher.gameObject);
        root.SetActive(true);
        Engine.Frame(0.1f);
        // The first child starts as the current page and the other pages start hidden.
        Assert.Equal(0, switcher.currentPageIndex);
        Assert.False(b.gameObject.activeSelf);

        bool done = false;
        switcher.Show(b, true, () => done = true);
        // Show(c) is made while b is still moving in, so it is ignored: the checks below end on b,
        // and c stays hidden.
        switcher.Show(c);
        // A forward move places the incoming page at +100 x before it slides to zero.
        Assert.Equal(new Vector2(100, 0), b.anchoredPosition);
        Engine.Frame(0.25f);
        Assert.InRange(b.anchoredPosition.x, 1f, 99f);
        // 0.55 s have now passed in total, so the move has finished and the callback has run.
        Engine.Frame(0.3f);
        Assert.True(done);
        Assert.Equal(1, switcher.currentPageIndex);
        Assert.False(a.gameObject.activeSelf);
        Assert.False(c.gameObject.activeSelf);
        Assert.Equal(Vector2.zero, b.anchoredPosition);

        switcher.Show(0, false);
        // With forward false the incoming page starts at -100, and the page that leaves ends at
        // +100.
        Assert.Equal(new Vector2(-100, 0), a.anchoredPosition);
        Engine.Frame(0.6f);
        Assert.Equal(0, switcher.currentPageIndex);
        Assert.Equal(new Vector2(100, 0), b.anchoredPosition);
        // Index 5 does not exist, so the current page stays at 0.
        switcher.Show(5);
        Assert.Equal(0, switcher.currentPageIndex);
    }

    [Fact]
    public void UiAnimationPlaysTransitionsOutsidePresentersAndThenCallsBack() {
        var panel = Add<RectTransform>("Panel");
        var ab = panel.gameObject.AddComponent<UiTransitionAB>();
        ab.trigger = "open";
        // State A sets scale to zero, and B sets no scale; the panel still ends at scale one.
        ab.A = new UiTransitionAB.State { pos = new Vector2(0, -50), scale = Vector2.zero };
        ab.B = new UiTransitionAB.State { pos = new Vector2(0, 50) };
        ab.duration = 0.5f;
        ab.disableOnComplete = true;
        var child = Add<UiTransitionMove>("Child", panel.gameObject);
        child.openPosition = new Vector2(10, 0);
        child.closePosition = new Vector2(-10, 0);
        var presented = Add<UiTransitionMove>("Presented", panel.gameObject);
        // A UiPresenter on this child keeps the panel's "open" from moving it, so its position
        // stays at zero.
        presented.gameObject.AddComponent<UiPresenter>();
        presented.openPosition = new Vector2(99, 0);
        root.SetActive(true);

        bool done = false;
        UiAnimation.Play(panel.gameObject, "open", () => done = true);
        Assert.True(UiAnimation.AreAnimationsPlaying());
        // Play sets every transition to its start state at once: the panel at A's position and the
        // child at closePosition.
        Assert.Equal(new Vector2(0, -50), ((RectTransform)panel.transform).anchoredPosition);
        Assert.Equal(new Vector2(-10, 0), child.position);
        Engine.Frame(0.5f);
        // After 0.5 s the callback has not yet run, although the panel's own duration is 0.5; by
        // 1.1 s in total it has.
        Assert.False(done);
        Engine.Frame(0.6f);
        Assert.True(done);
        Assert.Equal(new Vector2(10, 0), child.position);
        Assert.Equal(Vector2.zero, presented.position);
        Assert.Equal(Vector3.one, panel.localScale);
        // disableOnComplete deactivates the panel once its transition ends.
        Assert.False(panel.gameObject.activeSelf);

        UiAnimation.Play(child.gameObject, "close");
        Engine.Frame(1.1f);
        Assert.False(child.gameObject.activeSelf);
        bool unanswered = false;
        // No transition answers "shake", so the callback runs at once and no animation is left
        // playing.
        UiAnimation.Play(child.gameObject, "shake", () => unanswered = true);
        Assert.True(unanswered);
        Assert.False(UiAnimation.AreAnimationsPlaying());
        bool nothing = false;
        // An object with no transitions also calls back immediately.
        UiAnimation.Play(new GameObject("Empty"), "open", () => nothing = true);
        Assert.True(nothing);
    }

    [Fact]
    public void AchievementMessageStaysOpenLongerWhenShownAgain() {
        var message = Add<AchievementMessage>("Message");
        message.image = Add<Image>("Image", message.gameObject);
        message.label = Add<Text>("Label", message.gameObject);
        message.label.gameObject.AddComponent<UiTransitionMove>();
        root.SetActive(true);
        message.Show(1, "first");
        // Show without a sprite hides the image.
        Assert.False(message.image.gameObject.activeSelf);
        Engine.Frame(0.8f);
        // Showing again at 0.8 s restarts the open period: the message is still open 0.8 s later,
        // 1.6 s after the first Show, and has closed 1.1 s later.
        message.Show(1, "second", Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero));
        Assert.True(message.image.gameObject.activeSelf);
        Assert.Equal("second", message.label.text);
        Engine.Frame(0.8f);
        Assert.True(message.isOpen);
        Engine.Frame(0.3f);
        Assert.False(message.isOpen);
    }
}
