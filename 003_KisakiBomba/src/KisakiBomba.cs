/*
 * Adds a bomb trap through a BepInEx plugin that applies Harmony patches, one pair of which only
 * logs around PlayerController.Start. The bomb starts beeping when grabbed and counts down while
 * it is held. Letting go resets the countdown, unless a heavy impact made it irreversible. When
 * the countdown reaches timeTillExplosion, the bomb explodes. Each beep shortens the gap to the
 * next one and flashes the antenna's emission on a private material copy. Beeping, the
 * irreversible countdown and the explosion run locally in singleplayer; otherwise the master
 * client sends them as RPCs to all clients.
 */
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Events;
using Photon.Pun;

namespace KisakiBomba
{
    [BepInPlugin("com.Obtetro.kisakibomba", "Kisaki Bomba", "1.0.1")]
    public class Plugin : BaseUnityPlugin
    {
        internal static ManualLogSource Log;

        private void Awake()
        {
            Log = Logger;
            var harmony = new Harmony("com.Obtetro.kisakibomba");
            // PatchAll applies every Harmony patch class in this assembly, PlayerControllerPatch
            // included.
            harmony.PatchAll();
        }
    }

    /// <summary>
    /// Writes debug lines before and after PlayerController.Start without changing its behaviour.
    /// </summary>
    [HarmonyPatch(typeof(PlayerController))]
    static class PlayerControllerPatch
    {
        [HarmonyPrefix]
        [HarmonyPatch("Start")]
        static void Start_Prefix(PlayerController __instance)
        {
            Plugin.Log.LogDebug($"{__instance} Start Prefix");
        }
        [HarmonyPostfix]
        [HarmonyPatch("Start")]
        static void Start_Postfix(PlayerController __instance)
        {
            Plugin.Log.LogDebug($"{__instance} Start Postfix");
        }

    }
    public class KisakiBomba : Trap
    {
        /// <summary>
        /// Radius and damage values are passed unchanged to ParticleScriptExplosion.Spawn in
        /// ExplodeLogic; timeTillExplosion is the length of the countdown in seconds.
        /// </summary>
        public float explosionRadius = 1.2f;
        public int explosionPlayerDamage = 20;
        public int explosionEnemyDamage = 50;
        public float timeTillExplosion = 5f;
        public bool stunEffect = true;
        public UnityEvent onExplode;

        private bool isBeeping = false;
        /// <summary>
        /// Set on the first ExplodeLogic call so that later calls return at once.
        /// </summary>
        private bool isAboutToExplode = false;
        private float beepTimer = 0f;
        private float explosionTimer = 0f;
        /// <summary>
        /// Seconds until the next beep: it starts at 1, shrinks to 80% after each beep with a floor
        /// of 0.1, and returns to 1 whenever beeping restarts or is cancelled.
        /// </summary>
        private float beepInterval = 1f;

        private ParticleScriptExplosion particleScriptExplosion;

        public MeshRenderer antenaMeshRenderer;
        public Transform center;
        public Sound beepSound;

        public Color normalColor = Color.white;
        public Color warningColor = new Color(1f, 0f, 0f, 1f);
        public float emissionIntensity = 3f;
        private Material antenaMaterial;

        private bool isBlinking = false;
        private Coroutine blinkCoroutine;

        private bool debugMode = true;
        /// <summary>
        /// Once set, the countdown keeps running after the bomb is released; nothing in this class
        /// clears it.
        /// </summary>
        private bool isIrreversibleCountdown = false;

        public override void Start()
        {
            base.Start();

            particleScriptExplosion = GetComponent<ParticleScriptExplosion>();

            FindAntenaMesh();
            SetupAntenaMaterial();

            // Configura o evento de impacto pesado

            var impactDetector = GetComponent<PhysGrabObjectImpactDetector>();
            if (impactDetector != null)
            {
                // A heavy break can start the irreversible countdown, and destroying the object by
                // impact detonates the bomb at once.
                impactDetector.onBreakHeavy.AddListener(OnHeavyImpact);
                impactDetector.onDestroy.AddListener(Explode);
            }
        }

        /// <summary>
        /// Search order: the inspector value, then a direct child named "antena", then any child
        /// mesh whose name contains "antena" ignoring case, then the first MeshRenderer found on
        /// the bomb or its children. If all of these fail the field stays null and every emission
        /// step is skipped.
        /// </summary>
        private void FindAntenaMesh()
        {
            if (antenaMeshRenderer == null)
            {
                var antenaTransform = transform.Find("antena");
                if (antenaTransform != null)
                {
                    antenaMeshRenderer = antenaTransform.GetComponent<MeshRenderer>();
                }

                if (antenaMeshRenderer == null)
                {
                    MeshRenderer[] allMeshes = GetComponentsInChildren<MeshRenderer>();
                    foreach (MeshRenderer mesh in allMeshes)
                    {
                        if (mesh.name.ToLower().Contains("antena"))
                        {
                            antenaMeshRenderer = mesh;
                            break;
                        }
                    }
                }

                if (antenaMeshRenderer == null)
                {
                    antenaMeshRenderer = GetComponentInChildren<MeshRenderer>();
                }
            }
        }

        private void SetupAntenaMaterial()
        {
            if (antenaMeshRenderer != null && antenaMeshRenderer.material != null)
            {
                // The renderer gets its own material copy so emission changes affect only this
                // bomb's antenna.
                antenaMaterial = new Material(antenaMeshRenderer.material);
                antenaMeshRenderer.material = antenaMaterial;


                // Falls back to the Standard shader when the current shader has no emission colour
                // to drive.
                if (!antenaMaterial.HasProperty("_EmissionColor"))
                {
                    antenaMaterial.shader = Shader.Find("Standard");
                }


                antenaMaterial.EnableKeyword("_EMISSION");
                antenaMaterial.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;


                antenaMaterial.SetColor("_EmissionColor", Color.black);


                if (antenaMaterial.HasProperty("_Color"))
                {
                    antenaMaterial.SetColor("_Color", normalColor);
                }


                // Flashes the antenna red for one second at spawn, then returns the emission to
                // black.
                StartCoroutine(TestEmission());
            }
        }

        // The antenna's material copy is not freed with the bomb, so it is destroyed with it.
        private void OnDestroy()
        {
            if (antenaMaterial != null)
            {
                Destroy(antenaMaterial);
            }
        }

        private IEnumerator TestEmission()
        {
            if (antenaMaterial != null)
            {

                antenaMaterial.SetColor("_EmissionColor", warningColor * emissionIntensity);
                yield return new WaitForSeconds(1f);
                antenaMaterial.SetColor("_EmissionColor", Color.black);
            }
        }

        public override void Update()
        {
            base.Update();


            // In multiplayer, StartBeeping only acts on the master client, so a grab seen on
            // another client starts nothing there.
            if (physGrabObject != null && physGrabObject.grabbed && !isBeeping)
            {
                StartBeeping();
            }


            if (isBeeping)
            {
                beepTimer += Time.deltaTime;


                if (beepTimer >= beepInterval)
                {
                    beepTimer = 0f;
                    PlayBeepSound();
                    TriggerBlink();


                    // Successive gaps are 1, 0.8, 0.64 and 0.512 seconds, and so on until the 0.1
                    // floor. The blink already started this tick read the interval from before
                    // this shrink.
                    beepInterval = Mathf.Max(0.1f, beepInterval * 0.8f);
                }


                // While the countdown is irreversible, the timer runs whether or not the bomb is
                // held.
                if (isIrreversibleCountdown || (physGrabObject != null && physGrabObject.grabbed))
                {
                    explosionTimer += Time.deltaTime;

                    UpdateVisualIntensity();

                    if (explosionTimer >= timeTillExplosion)
                    {
                        Explode();
                    }
                }
                else if (!isIrreversibleCountdown)
                {
                    // The bomb was released during a reversible countdown, so beeping stops and
                    // the next grab starts again from a full countdown.
                    StopAllBlinks();
                    isBeeping = false;
                    explosionTimer = 0f;
                    beepInterval = 1f;
                    ResetVisuals();
                }
            }
        }

        private void UpdateVisualIntensity()
        {
            // The elapsed fraction of the countdown: 2.5 s of a 5 s fuse gives 0.5.
            float warningLevel = Mathf.Clamp01(explosionTimer / timeTillExplosion);
        }

        private void TriggerBlink()
        {
            // Stopping the previous blink first keeps a single blink coroutine running and starts
            // each flash from black.
            StopAllBlinks();

            if (antenaMaterial != null)
            {
                blinkCoroutine = StartCoroutine(BlinkCoroutine());
            }
        }

        private void StopAllBlinks()
        {
            if (blinkCoroutine != null)
            {
                StopCoroutine(blinkCoroutine);
                blinkCoroutine = null;
            }

            isBlinking = false;


            if (antenaMaterial != null)
            {
                antenaMaterial.SetColor("_EmissionColor", Color.black);
            }
        }

        private IEnumerator BlinkCoroutine()
        {
            isBlinking = true;

            // Calcula a intensidade baseada no tempo restante até a explosão
            float warningIntensity = Mathf.Clamp01(explosionTimer / timeTillExplosion);
            // The emission stays fully lit for 0.1 s, then fades over 40% of half the interval.
            // With a 1 s interval the fade lasts 0.2 s; with a 0.1 s interval it lasts 0.02 s.
            float blinkDuration = beepInterval * 0.5f;
            float elapsed = 0f;

            // PISCA RÁPIDO NA COR VERMELHA (pisca 1x por beep)
            Color emissionColorOn = warningColor * emissionIntensity;

            // Acende
            antenaMaterial.SetColor("_EmissionColor", emissionColorOn);

            yield return new WaitForSeconds(0.1f);

            elapsed = 0f;
            float fadeOutTime = blinkDuration * 0.4f; // 40% do tempo para apagar
            // StopAllBlinks clears isBlinking, which ends this fade loop early.
            while (elapsed < fadeOutTime && isBlinking)
            {
                // Reduz o brilho
                float t = elapsed / fadeOutTime;
                float fadeOut = 1f - t;

                Color fadeColor = warningColor * (fadeOut * emissionIntensity);
                antenaMaterial.SetColor("_EmissionColor", fadeColor);

                elapsed += Time.deltaTime;
                yield return null;
            }

            // Apaga completamente
            antenaMaterial.SetColor("_EmissionColor", Color.black);
            isBlinking = false;
        }

        /// <summary>
        /// Only the master client forwards the impact in multiplayer, so each client receives a
        /// single RPC rather than one per client that saw the break.
        /// </summary>
        private void OnHeavyImpact()
        {
            if (GameManager.instance.gameMode == 0)
            {
                StartIrreversibleCountdown();
            }
            else if (PhotonNetwork.IsMasterClient)
            {
                photonView.RPC(nameof(StartIrreversibleCountdownRPC), RpcTarget.All);
            }
        }

        [PunRPC]
        private void StartIrreversibleCountdownRPC()
        {
            StartIrreversibleCountdown();
        }

        private void StartIrreversibleCountdown()
        {
            // A bomb that is already beeping, for example because it is held, is not made
            // irreversible by a heavy impact.
            if (!isBeeping)
            {
                isIrreversibleCountdown = true;
                StartBeeping();
            }
        }

        private void StartBeeping()
        {
            // On the master client the RPC to all clients also runs StartBeepingLogic locally, so
            // every client resets its timers together.
            if (GameManager.instance.gameMode == 0)
            {
                StartBeepingLogic();
            }
            else if (PhotonNetwork.IsMasterClient)
            {
                photonView.RPC(nameof(StartBeepingRPC), RpcTarget.All);
            }

        }

        [PunRPC]
        private void StartBeepingRPC()
        {
            StartBeepingLogic();
        }

        private void StartBeepingLogic()
        {
            isBeeping = true;
            beepTimer = 0f;
            explosionTimer = 0f;
            beepInterval = 1f;

            PlayBeepSound();

            TriggerBlink();

            // Sets the enemy investigation fields inherited from Trap, so nearby enemies within 10
            // units are drawn toward the beeping.
            enemyInvestigate = true;
            enemyInvestigateRange = 10f;
        }



        private void PlayBeepSound()
        {
            if (beepSound != null)
            {

                beepSound.Play(transform.position, 1f, 1f, 1f, 1f);
            }
        }

        private void ResetVisuals()
        {
            if (antenaMaterial != null)
            {
                antenaMaterial.SetColor("_EmissionColor", Color.black);
            }
        }

        private void OnBreak()
        {
            Explode();
        }

        public void Explode()
        {
            // Update calls Explode on every frame once the timer has expired, and destruction can
            // call it again; ExplodeLogic's guard makes only the first call take effect.
            if(GameManager.instance.gameMode == 0)
            {
                ExplodeLogic();
            }
            else if (PhotonNetwork.IsMasterClient)
            {
                photonView.RPC(nameof(ExplodeRPC), RpcTarget.All);
            }
        }

        [PunRPC]
        private void ExplodeRPC()
        {
            ExplodeLogic();
        }
        
        private void ExplodeLogic()
        {
            if (this.isAboutToExplode)
                return;
            this.isAboutToExplode = true;

            StopAllBlinks();

            // Without the explosion component or the center transform no blast is spawned, but
            // onExplode and the destruction still happen.
            if (this.particleScriptExplosion != null && this.center != null)
            {
                this.particleScriptExplosion.Spawn(this.center.position, this.explosionRadius, this.explosionPlayerDamage, this.explosionEnemyDamage, 1f, false, false, 1f);
            }

            this.onExplode?.Invoke();

            // Only the master client or singleplayer destroys the object; other clients only see
            // the blast and the event.
            if (SemiFunc.IsMasterClientOrSingleplayer())
            {
                var destroyController = GetComponent<PhysGrabObjectImpactDetector>();

                if (destroyController != null)
                {
                    destroyController.DestroyObject(true);
                }
            }
        }
    }
}
