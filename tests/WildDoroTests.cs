/*
 * Spawns doro objects, drives them with grab, release and bump events and simulated time, then
 * checks their recorded sounds, emission colour, enemy investigate range, body velocity and
 * explosion spawns. The first three grabs only squeak, grabs four and five warn and widen the
 * range, and grab six arms an explosion that goes off about three seconds later. Blinks are
 * counted from frame-to-frame changes in the emission's red channel. The multiplayer test clears
 * the master-client flag to show that a non-master copy reacts to no grabs.
 */
using Example;
using Photon.Pun;
using UnityEngine;
using Xunit;

public class WildDoroTests : Scene
{
    private static WildDoro.WildDoro Doro(GameObject root) => root.GetComponent<WildDoro.WildDoro>();

    /// <summary>
    /// A grab counts only as a full grab-and-release pair.
    /// </summary>
    private static void Grabs(GameObject root, int count)
    {
        for (var grab = 0; grab < count; grab++) Play(root, "grab", "release");
    }

    /// <summary>How often the emission lights up in so many seconds.</summary>
    private static int Blinks(GameObject root, float seconds)
    {
        var blinks = 0;
        // Because the bound is a float, a fractional last frame still runs, so the window never
        // falls short of the given seconds.
        for (var frame = 0; frame < seconds / Host.Frame; frame++)
        {
            var dark = Host.Emission(root).r == 0f;
            Host.Wait(Host.Frame);
            // Only a change from dark to lit counts, so a light that stays on adds nothing.
            if (dark && Host.Emission(root).r > 0f) blinks++;
        }
        return blinks;
    }

    [Fact]
    public void SixGrabsArmItAndItExplodesThreeSecondsLater()
    {
        var root = Spawn("wilddoro");
        var doro = Doro(root);

        Grabs(root, 3);
        Assert.Equal(3, doro.squeakSound.played.Count);
        Assert.Empty(doro.warningSound.played);

        Grabs(root, 1);
        Assert.Single(doro.warningSound.played);
        // The range rises by 5 at each step: 15, then 20, then 25 at grab six.
        Assert.Equal(15f, doro.enemyInvestigateRange);

        Grabs(root, 1);
        // The second warning is louder, at volume 1.2.
        Assert.Equal(1.2f, doro.warningSound.played[1].volume);
        Assert.Equal(20f, doro.enemyInvestigateRange);

        Grabs(root, 1);
        Assert.Single(doro.explodeSound.played);
        Assert.Equal(25f, doro.enemyInvestigateRange);
        Assert.Equal(Color.red * 3f, Host.Emission(root));

        // Waiting 2.8 seconds and then 0.3 more brackets the fuse: there is no blast at first,
        // then exactly one, and the object is destroyed.
        Host.Wait(2.8f);
        Assert.Empty(root.GetComponent<ParticleScriptExplosion>().spawned);
        Host.Wait(0.3f);
        var blast = Assert.Single(root.GetComponent<ParticleScriptExplosion>().spawned);
        Assert.Equal((doro.center.position, 3f, 75, 200), blast);
        Assert.True(root.destroyed);
    }

    [Fact]
    public void AHeldGrabCountsOnceUntilReleased()
    {
        var root = Spawn("wilddoro");

        Play(root, "grab");
        // Holding for a second adds no squeak.
        Host.Wait(1f);
        Assert.Single(Doro(root).squeakSound.played);

        Play(root, "release", "grab");
        Assert.Equal(2, Doro(root).squeakSound.played.Count);
    }

    [Fact]
    public void AGrabShakesItWhileHeldAndLettingGoLeavesItWhereItIs()
    {
        var root = Spawn("wilddoro");
        var start = root.transform.rotation;

        Play(root, "grab");
        Assert.NotEqual(start, root.transform.rotation);

        var carried = new Vector3(1f, 2f, 3f);
        root.transform.position = carried;
        // The position set while held survives the release, so nothing resets it.
        Play(root, "release");
        Host.Wait(1f);
        Assert.Equal(carried, root.transform.position);
    }

    [Fact]
    public void BlinkingRunsFromGrabFourAndIsFasterAfterGrabFive()
    {
        var root = Spawn("wilddoro");

        Grabs(root, 3);
        Assert.Equal(0, Blinks(root, 2f));

        Grabs(root, 1);
        var unstable = Blinks(root, 2f);
        Assert.True(unstable > 0);

        Grabs(root, 1);
        Assert.True(Blinks(root, 2f) > unstable);
    }

    [Fact]
    public void TheBounceTimeRunsDownOnlyWhileFreeAndEndsStoppedAndBlinking()
    {
        var root = Spawn("wilddoro");
        var doro = Doro(root);
        var body = root.GetComponent<Rigidbody>();
        Grabs(root, 3);

        Play(root, "grab");
        // Eleven seconds of holding must not use up the bounce time, since the body still moves
        // after the release.
        Host.Wait(11f);
        Play(root, "release");
        Host.Wait(1f);
        Assert.NotEqual(Vector3.zero, body.velocity);
        var bounces = doro.bounceSound.played.Count;
        Play(root, "bump");
        Assert.Equal(bounces + 1, doro.bounceSound.played.Count);

        // Another 9.5 free seconds use it up: the body stops and bumps go silent, but blinking
        // goes on.
        Host.Wait(9.5f);
        Assert.Equal(Vector3.zero, body.velocity);
        Play(root, "bump");
        Assert.Equal(bounces + 1, doro.bounceSound.played.Count);
        Assert.True(Blinks(root, 1f) > 0);
    }

    [Fact]
    public void InMultiplayerTheMastersRpcsCountEachGrabAndOtherClientsNone()
    {
        var root = Spawn("wilddoro", multiplayer: true);
        Grabs(root, 3);
        Assert.Equal(3, Doro(root).squeakSound.played.Count);
        Assert.Empty(Doro(root).warningSound.played);
        Grabs(root, 3);
        Assert.Equal(2, Doro(root).warningSound.played.Count);
        Assert.Single(Doro(root).explodeSound.played);
        Host.Wait(3.1f);
        Assert.Single(root.GetComponent<ParticleScriptExplosion>().spawned);
        Assert.True(root.destroyed);

        var client = Spawn("wilddoro", multiplayer: true);
        // Clearing the flag after spawning makes this object a non-master copy, where six grabs
        // play no sound at all.
        PhotonNetwork.IsMasterClient = false;
        Grabs(client, 6);
        Assert.Empty(Doro(client).squeakSound.played);
        Assert.Empty(Doro(client).explodeSound.played);
    }
}
