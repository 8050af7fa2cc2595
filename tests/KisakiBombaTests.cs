/*
 * xUnit tests that spawn the bomb through Scene's helpers, drive it with the host's events and
 * frames, and check its beeps, alert range, antenna glow, blasts and destruction against elapsed
 * time. Each Host.Wait rounds to whole 0.02 s frames, and each event takes a frame of its own, so
 * the times traced below are approximate by a frame or two.
 */
using Example;
using Photon.Pun;
using UnityEngine;
using Xunit;

public class KisakiBombaTests : Scene
{
    private static KisakiBomba.KisakiBomba Bomb(GameObject root) => root.GetComponent<KisakiBomba.KisakiBomba>();
    private static int Beeps(GameObject root) => Bomb(root).beepSound.played.Count;
    private static int Blasts(GameObject root) => root.GetComponent<ParticleScriptExplosion>().spawned.Count;
    /// <summary>
    /// The red glow times three, which scales the alpha too and gives (3, 0, 0, 3); Antenna below
    /// picks the renderer whose emission equals exactly this.
    /// </summary>
    private static readonly Color Lit = new Color(1f, 0f, 0f, 1f) * 3f;

    [Fact]
    public void HeldForFiveSecondsItBeepsFasterAndExplodes()
    {
        var root = Spawn("kisakibomba");

        Play(root, "grab");
        // The grab beeps at once and widens the range within which enemies investigate to 10.
        Assert.Equal(1, Beeps(root));
        Assert.Equal(10f, Bomb(root).enemyInvestigateRange);
        // The next beep comes within 1.1 s and the one after it within a further 0.8 s, so the gap
        // between beeps shrinks while the bomb is held.
        Host.Wait(1.1f);
        Assert.Equal(2, Beeps(root));
        Host.Wait(0.8f);
        Assert.Equal(3, Beeps(root));

        // About 4.9 s after the grab there is still no blast; 0.2 s later there is exactly one, at
        // the center, with radius 1.2 and damage 20 to players and 50 to enemies, and the object
        // is gone.
        Host.Wait(3f);
        Assert.Equal(0, Blasts(root));
        Host.Wait(0.2f);
        var blast = Assert.Single(root.GetComponent<ParticleScriptExplosion>().spawned);
        Assert.Equal((Bomb(root).center.position, 1.2f, 20, 50), blast);
        Assert.True(root.destroyed);
    }

    [Fact]
    public void LettingGoResetsTheCountdown()
    {
        var root = Spawn("kisakibomba");
        Play(root, "grab");
        // Held for 4 s, just short of the fuse, then let go: the glow must drop to black at once.
        Host.Wait(4f);
        Play(root, "release");
        Assert.Equal(new Color(0f, 0f, 0f, 1f), Host.Emission(root));

        var beeps = Beeps(root);
        // A fresh grab beeps again within 0.9 s, and with 4 s already spent on the first hold
        // there is no blast about 4.7 s into the second, so the count started over; one comes by
        // about 5.2 s.
        Play(root, "grab");
        Host.Wait(0.9f);
        Assert.Equal(beeps + 1, Beeps(root));
        Host.Wait(3.8f);
        Assert.Equal(0, Blasts(root));
        Host.Wait(0.5f);
        Assert.Equal(1, Blasts(root));
    }

    [Fact]
    public void AnImpactsCountdownRunsOnAfterLettingGo()
    {
        var root = Spawn("kisakibomba");
        // An impact starts the countdown by itself, with a beep.
        Play(root, "impact");
        Assert.Equal(1, Beeps(root));

        // Grabbing and letting go must not stop that countdown: nothing about 4.9 s after the
        // impact, then one blast and destruction by about 5.2 s.
        Play(root, "grab", "release");
        Host.Wait(4.8f);
        Assert.Equal(0, Blasts(root));
        Host.Wait(0.3f);
        Assert.Equal(1, Blasts(root));
        Assert.True(root.destroyed);
    }

    [Fact]
    public void BeingDestroyedExplodesItOnce()
    {
        var root = Spawn("kisakibomba");
        // Destroying it by the detector's route fires onDestroy, which must give exactly one
        // blast.
        root.GetComponent<PhysGrabObjectImpactDetector>().DestroyObject(true);
        Assert.Equal(1, Blasts(root));
        Assert.True(root.destroyed);
    }

    [Fact]
    public void TheAntennaIsFoundInOrderAndLitForOneSecondAtSpawn()
    {
        // Builds each bomb without Spawn so the change acts before the bomb's first frame, when it
        // starts and looks for its antenna.
        Host.StartGame(false);
        // Returns the renderer glowing Lit after that one frame, or null when none does.
        MeshRenderer Antenna(System.Action<GameObject, KisakiBomba.KisakiBomba> change)
        {
            var root = Host.Build("kisakibomba");
            change(root, Bomb(root));
            Host.Wait(Host.Frame);
            return System.Array.Find(root.transform.GetComponentsInChildren<MeshRenderer>(),
                renderer => renderer.material.GetColor("_EmissionColor").Equals(Lit));
        }
        MeshRenderer Add(GameObject root, string name)
        {
            var renderer = Host.Child(root, name).AddComponent<MeshRenderer>();
            renderer.material = new Material(Shader.Find("Unlit"));
            return renderer;
        }

        MeshRenderer assigned = null;
        // A renderer set in the field wins even with an unrelated name and an Unlit material; the
        // next assertion requires that its material has the Standard shader afterwards.
        var found = Antenna((root, bomb) => bomb.antenaMeshRenderer = assigned = Add(root, "other"));
        Assert.Same(assigned, found);
        Assert.Equal("Standard", assigned.material.shader.name);
        // With antena moved behind a Top_ANTENA child in the child order, antena is still the one
        // lit, so the name decides and not the order.
        Assert.Equal("antena", Antenna((root, bomb) =>
        {
            var antena = root.transform.Find("antena");
            antena.parent = null;
            Add(root, "Top_ANTENA");
            antena.parent = root.transform;
        }).name);
        // With no antena but a Top_ANTENA after body, Top_ANTENA is lit.
        Assert.Equal("Top_ANTENA", Antenna((root, bomb) =>
        {
            root.transform.Find("antena").name = "body";
            Add(root, "Top_ANTENA");
        }).name);
        // With neither name, the first renderer in the hierarchy, body, is lit.
        var first = Antenna((root, bomb) => root.transform.Find("antena").name = "body");
        Assert.Equal("body", first.name);

        // Over a second after spawning, the glow is back to black.
        Host.Wait(1.1f);
        Assert.Equal(new Color(0f, 0f, 0f, 1f), first.material.GetColor("_EmissionColor"));
    }

    [Fact]
    public void InMultiplayerTheMasterSendsEachStepAndOtherClientsWait()
    {
        // As master client in multiplayer, a held bomb still explodes after about 5.1 s.
        var root = Spawn("kisakibomba", multiplayer: true);
        Play(root, "grab");
        Host.Wait(5.1f);
        Assert.Equal(1, Blasts(root));
        Assert.True(root.destroyed);

        var other = Spawn("kisakibomba", multiplayer: true);
        Play(other, "impact");
        Assert.Equal(1, Beeps(other));

        var client = Spawn("kisakibomba", multiplayer: true);
        // Once this program is no longer master, neither a grab nor an impact makes this copy beep
        // or explode.
        PhotonNetwork.IsMasterClient = false;
        Play(client, "grab", "impact");
        Host.Wait(5.1f);
        Assert.Equal(0, Beeps(client));
        Assert.False(client.destroyed);
    }
}
