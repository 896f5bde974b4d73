/*
 * Exercises level-part components inside a started game: each test builds GameObjects near the
 * player's starting position, advances time with the host's Wait and Frame helpers, and then
 * checks transforms, components, score and log output. The constructor starts the game and records
 * the player's position in near, which serves as the reference point for every distance used
 * later. Place is the shared helper that creates an object named after a component type,
 * optionally under a parent, and adds that component.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The parts for level prefabs, placed near the player in the example's scene.
/// </summary>
public class LevelPartsTests : GameTest {
    /// <summary>
    /// Player position read right after StartGame; the tests put a part far ahead of it (30 or 40
    /// units forward) and then move it to 10 units forward to cross the distance at which the part
    /// reacts.
    /// </summary>
    Vector3 near;

    public LevelPartsTests() {
        StartGame();
        near = player.transform.position;
    }

    /// <summary>
    /// The parent is set first with worldPositionStays false, and the world position is assigned
    /// afterwards, so the object still ends up exactly at the given point.
    /// </summary>
    static T Place<T>(Vector3 at, GameObject parent = null) where T : Component {
        var go = new GameObject(typeof(T).Name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.transform.position = at;
        return go.AddComponent<T>();
    }

    [Fact]
    public void PowerupsAreCollectedWithinReachAndSafePointsMarkThePartReached() {
        Click("Play");
        WaitFor(() => player.gameObject.activeSelf, 3);
        // The powerup 12 units to the right stays in the scene while the one 9 units to the right
        // is collected, so the pickup range lies between those distances; the close one carries
        // the extra argument 3, and the score afterwards is 3.
        var far = PlacePowerup(player.transform.position + 12 * Vector3.right, Powerup.PowerupType.Gem);
        var close = PlacePowerup(player.transform.position + 9 * Vector3.right, Powerup.PowerupType.Gem, 3);
        host.Wait(0.2f);
        Assert.Equal(3, player.score);
        // Unity's overloaded == reports a destroyed object as null, so this shows that the
        // collected powerup was destroyed.
        Assert.True(close == null);
        Assert.True(far != null);
        Assert.Same(main.track.firstPart, player.GetSafePosition().trackPart);
        Turn();
        host.Wait(0.2f);
        var second = player.GetSafePosition().trackPart;
        Assert.True(main.track.parts.IndexOf(second) >= 1);
        // After the turn, the safe position lies on a later part and equals that part's own
        // origin; the loop below confirms this is a part without any SafePoint child.
        Assert.Equal(second.transform.position, player.GetSafePosition().position);
        foreach (Transform child in second.transform) Assert.True(child.GetComponent<SafePoint>() == null);
    }

    [Fact]
    public void AppearOutOfThinAirShowsItsTargetWhenThePlayerComesClose() {
        var holder = new GameObject("Holder");
        // The holder starts inactive so that every field is assigned before the component's
        // activation callbacks run when the holder is switched on.
        holder.SetActive(false);
        var appear = Place<AppearOutOfThinAir>(near + 30 * Vector3.forward, holder);
        appear.gameObject.AddComponent<AudioSource>();
        appear.target = new GameObject("Target");
        appear.target.transform.SetParent(appear.transform, false);
        appear.fx = new GameObject("Fx");
        appear.fx.transform.SetParent(appear.transform, false);
        appear.audioClip = new AudioClip("appear");
        holder.SetActive(true);
        // The target is hidden right after activation and stays hidden while it is 30 units ahead,
        // even after half a second.
        Assert.False(appear.target.activeSelf);
        host.Wait(0.5f);
        Assert.False(appear.target.activeSelf);

        // One frame at 10 units ahead is enough to reveal the target, detach the fx from its
        // parent and log the sound line; one second later the target's scale has settled at one.
        appear.transform.position = near + 10 * Vector3.forward;
        host.Frame();
        Assert.True(appear.target.activeSelf);
        Assert.Null(appear.fx.transform.parent);
        Assert.Contains("[sound] appear", output.ToString());
        host.Wait(1);
        Assert.Equal(Vector3.one, appear.target.transform.localScale);
    }

    [Fact]
    public void FallingDropsWithoutItsColliderOnlyWhenThePlayerComesClose() {
        var falling = Place<Falling>(near + 40 * Vector3.forward);
        // With the part 40 units away and a Collider added, no Rigidbody appears during the first
        // half second.
        var collider = falling.gameObject.AddComponent<Collider>();
        host.Wait(0.5f);
        Assert.Null(falling.GetComponent<Rigidbody>());

        // Within one frame at 10 units, a Rigidbody is added and the collider is disabled; one
        // second later the object has fallen below y = -3.
        falling.transform.position = near + 10 * Vector3.forward;
        host.Frame();
        Assert.NotNull(falling.GetComponent<Rigidbody>());
        Assert.False(collider.enabled);
        host.Wait(1);
        Assert.True(falling.transform.position.y < -3);
    }

    [Fact]
    public void AnimationsMoveScaleRotateAndFadeWithTime() {
        var fluctuate = Place<AnimFluctuate>(near);
        var pulsate = Place<AnimPulsate>(near);
        var rotate = Place<AnimRotate>(near);
        rotate.angularVelocity = 90;
        var oscillate = Place<AnimUiOscillate>(near);
        var sprite = Place<SpritePulsateAlpha>(near);
        sprite.min = 0.2f;
        host.Frame();
        // t0 is read after one frame has already run, so the expected rotation angle is 90 degrees
        // per second times (t - t0) plus one Host.FrameSeconds for that earlier frame.
        var t0 = Time.time;
        host.Wait(1);
        float t = Time.time;

        // Pulsate scale is 1 + 0.1 sin(time), so it stays within [0.9, 1.1]. Oscillate's anchored
        // y is 10 cos(time). Sprite alpha maps sin from [-1, 1] onto [min, 1]; with min 0.2 and
        // sin(t) = 0, alpha is 0.2 + 0.8 * 0.5 = 0.6.
        Assert.InRange(pulsate.transform.localScale.x, 0.9f, 1.1f);
        Assert.Equal(1 + 0.1f * Mathf.Sin(t), pulsate.transform.localScale.x, 4);
        var expected = Quaternion.AngleAxis(90 * (t - t0 + Host.FrameSeconds), Vector3.up);
        Assert.Equal(expected.y, rotate.transform.localRotation.y, 2);
        Assert.Equal(10 * Mathf.Cos(t), ((RectTransform)oscillate.transform).anchoredPosition.y, 3);
        Assert.Equal(0.2f + 0.8f * (Mathf.Sin(t) + 1) / 2, sprite.GetComponent<SpriteRenderer>().color.a, 4);

        // low and high start inverted so that the first sample sets both; over 130 frames the
        // fluctuating offset must come within 0.01 of ±1 without going past it.
        float low = 1, high = -1;
        for (int i = 0; i < 130; i++) {
            host.Frame();
            low = Mathf.Min(low, fluctuate.transform.position.y - near.y);
            high = Mathf.Max(high, fluctuate.transform.position.y - near.y);
        }
        Assert.InRange(low, -1f, -0.99f);
        Assert.InRange(high, 0.99f, 1f);
    }

    [Fact]
    public void RepeatSpriteBoundaryTilesTheSpriteAndHidesIt() {
        var holder = new GameObject("Holder");
        holder.SetActive(false);
        var go = new GameObject("Wall");
        go.transform.SetParent(holder.transform, false);
        go.transform.localScale = new Vector3(3, 2, 1);
        var sr = go.AddComponent<SpriteRenderer>();
        // A pivot of (1, 1) puts the origin at the top-right corner of the 100×100 sprite.
        sr.sprite = Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(1, 1));
        go.AddComponent<RepeatSpriteBoundary>();
        // With a 3×2 scale the component creates one child tile per unit, 3 × 2 = 6 tiles, each
        // 1×1 in world bounds. It also disables the original renderer, and this pivot triggers no
        // warning text.
        holder.SetActive(true);
        int tiles = 0;
        foreach (Transform tile in go.transform) {
            tiles++;
            Assert.Equal(new Vector3(1, 1, 0), tile.GetComponent<SpriteRenderer>().bounds.size);
        }
        Assert.Equal(6, tiles);
        Assert.False(sr.enabled);
        Assert.DoesNotContain("You forgot change the sprite pivot", output.ToString());
    }
}

