// The hosts' part, done as the mod loader and the game do it: loads the plug-ins, starts the game and
// a player, builds one object as its prefab holds it (art is a blank placeholder), plays the game's
// events on it in frames of a fixed length and prints after each what a player would see and hear.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using Photon.Pun;
using PickSoundMod;
using UnityEngine;

namespace Example
{
    public static class Host
    {
        public const float Frame = 0.02f;
        public const float ClipLength = 1.5f;
        private static readonly string[] Prefabs = { "wilddoro", "kisakibomba", "picksound" };
        private static readonly string[] Events = { "grab", "release", "wait", "impact", "bump" };
        private const string Usage =
            "usage: Example [--multiplayer] wilddoro|kisakibomba|picksound [grab|release|wait SECONDS|impact|bump]...";

        public static int Main(string[] args)
        {
            var words = args.Where(arg => arg != "--multiplayer").ToArray();
            var events = new List<(string word, float seconds)>();
            var valid = words.Length > 0 && Prefabs.Contains(words[0]);
            for (var i = 1; valid && i < words.Length; i++)
            {
                var word = words[i];
                var seconds = 0f;
                valid = word == "wait"
                    ? ++i < words.Length && float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) && seconds >= 0f
                    : Events.Contains(word);
                events.Add((word, seconds));
            }
            if (!valid)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            LoadPlugins();
            StartGame(args.Contains("--multiplayer"));
            var root = Build(words[0]);
            Wait(Frame);
            Console.WriteLine($"spawn: {Describe(root)}");
            foreach (var (word, seconds) in events)
            {
                Play(root, word, seconds);
                Console.WriteLine($"{word}{(word == "wait" ? " " + seconds.ToString(CultureInfo.InvariantCulture) : "")}: {Describe(root)}");
            }
            return 0;
        }

        /// <summary>As the mod loader does: each [BepInPlugin] class goes onto a GameObject of its own,
        /// which runs its Awake.</summary>
        public static void LoadPlugins()
        {
            var assemblies = new[] { typeof(WildDoroMod.Plugin).Assembly, typeof(PickSoundMod.Plugin).Assembly, typeof(KisakiBomba.Plugin).Assembly };
            foreach (var type in assemblies.SelectMany(assembly => assembly.GetTypes()).Where(type => type.GetCustomAttribute<BepInPlugin>() != null))
                new GameObject(type.FullName).AddComponent(type);
        }

        /// <summary>The game's manager (single player, or multiplayer with this program the master client)
        /// and a player, started by one frame.</summary>
        public static void StartGame(bool multiplayer)
        {
            new GameObject("GameManager").AddComponent<GameManager>().gameMode = multiplayer ? 1 : 0;
            PhotonNetwork.IsMasterClient = multiplayer;
            new GameObject("Player").AddComponent<PlayerController>();
            Wait(Frame);
        }

        /// <summary>The object as its prefab holds it; it starts on the next frame.</summary>
        public static GameObject Build(string prefab)
        {
            var root = new GameObject(prefab);
            root.AddComponent<PhysGrabObject>();
            if (prefab == "picksound")
            {
                root.AddComponent<AudioSource>().clip = new AudioClip { name = "talk", length = ClipLength };
                root.AddComponent<PickSound>();
                return root;
            }
            root.AddComponent<Rigidbody>();
            root.AddComponent<PhotonView>();
            root.AddComponent<ParticleScriptExplosion>();
            root.AddComponent<PhysGrabObjectImpactDetector>();
            Child(root, prefab == "kisakibomba" ? "antena" : "body").AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
            var center = Child(root, "center").transform;
            if (prefab == "kisakibomba")
            {
                var bomb = root.AddComponent<KisakiBomba.KisakiBomba>();
                bomb.beepSound = new Sound();
                bomb.center = center;
            }
            else
            {
                var doro = root.AddComponent<WildDoro.WildDoro>();
                doro.squeakSound = new Sound();
                doro.bounceSound = new Sound();
                doro.warningSound = new Sound();
                doro.explodeSound = new Sound();
                doro.center = center;
            }
            return root;
        }

        public static GameObject Child(GameObject root, string name)
        {
            var child = new GameObject(name);
            child.transform.parent = root.transform;
            return child;
        }

        /// <summary>One of the game's events, then the frames it takes: one, or as many as the wait.</summary>
        public static void Play(GameObject root, string word, float seconds = 0f)
        {
            var grabObject = root.GetComponent<PhysGrabObject>();
            if (word == "grab") grabObject.grabbed = true;
            if (word == "release") grabObject.grabbed = false;
            if (word == "impact") root.GetComponent<PhysGrabObjectImpactDetector>()?.onBreakHeavy.Invoke();
            if (word == "bump")
                root.SendMessage("OnCollisionEnter", new Collision { contacts = new[] { new ContactPoint { normal = new Vector3(0f, 1f, 0f) } } });
            Wait(word == "wait" ? seconds : Frame);
        }

        public static void Wait(float seconds)
        {
            for (var frames = (int)Math.Round(seconds / Frame); frames > 0; frames--) Engine.Step(Frame);
        }

        /// <summary>The glow of the object's first renderer.</summary>
        public static Color Emission(GameObject root) =>
            root.transform.GetComponentInChildren<MeshRenderer>().material.GetColor("_EmissionColor");

        /// <summary>What a player would see and hear of the object now.</summary>
        public static string Describe(GameObject root)
        {
            var parts = new List<string> { $"t={Time.time:F2}s" };
            var trap = root.GetComponent<Trap>();
            if (trap == null)
            {
                parts.Add($"playing={root.GetComponent<AudioSource>().isPlaying}");
            }
            else
            {
                parts.AddRange(trap.GetType().GetFields().Where(field => field.FieldType == typeof(Sound))
                    .Select(field => $"{field.Name}={((Sound)field.GetValue(trap)).played.Count}"));
                parts.Add($"emission={Emission(root)}");
                parts.Add($"range={trap.enemyInvestigateRange}");
                parts.Add($"velocity={root.GetComponent<Rigidbody>().velocity}");
                foreach (var blast in root.GetComponent<ParticleScriptExplosion>().spawned)
                    parts.Add($"blast at {blast.position} radius {blast.radius} damage {blast.playerDamage}/{blast.enemyDamage}");
            }
            parts.Add($"destroyed={root.destroyed}");
            return string.Join(" ", parts);
        }
    }
}
