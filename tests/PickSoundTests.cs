/*
 * xUnit tests of the grab sound, whose 1.5 s clip the stub AudioSource reports as playing for that
 * long after Play, and of the warnings logged for a missing AudioSource or PhysGrabObject.
 */
using Example;
using PickSoundMod;
using UnityEngine;
using Xunit;

public class PickSoundTests : Scene
{
    private static bool Playing(GameObject root) => root.GetComponent<AudioSource>().isPlaying;

    /// <summary>
    /// Counts occurrences in the captured log: text holding the line twice splits into three
    /// pieces, giving 2.
    /// </summary>
    private int Logged(string line) => log.ToString().Split(line).Length - 1;

    [Fact]
    public void AGrabPlaysTheSoundOnce()
    {
        var root = Spawn("picksound");
        Assert.False(Playing(root));

        Play(root, "grab");
        Assert.True(Playing(root));
        Host.Wait(Host.ClipLength + 0.5f);
        Assert.False(Playing(root));
    }

    [Fact]
    public void AGrabRestartsTheSoundOnlyOnceItHasEnded()
    {
        var root = Spawn("picksound");
        Play(root, "grab");
        Host.Wait(1f);
        // A regrab about 1 s into the clip must not restart it: 0.5 s later, past 1.5 s since the
        // first grab, it has stopped.
        Play(root, "release", "grab", "release");
        Host.Wait(0.5f);
        Assert.False(Playing(root));

        Play(root, "grab");
        Assert.True(Playing(root));
    }

    [Fact]
    public void WithoutItsSoundItWarnsOnceAGrabAndWithoutItsGrabObjectEveryFrame()
    {
        var mute = new GameObject("mute");
        mute.AddComponent<PhysGrabObject>();
        mute.AddComponent<PickSound>();
        Play(mute, "grab");
        Host.Wait(0.5f);
        Play(mute, "release", "grab");
        // Two grabs, one held for 25 frames, give two warnings: one per grab.
        Assert.Equal(2, Logged("Sound component is null"));

        new GameObject("loose").AddComponent<PickSound>();
        Host.Wait(0.2f);
        // 0.2 s is 10 frames, one warning in each.
        Assert.Equal(10, Logged("PhysGrabObject component is null"));
    }
}
