using BepInEx;
using HarmonyLib;
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WildDoroMod;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace WildDoro
{
    /// <summary>
    /// Grab-driven trap: grabs 1-3 squeak, grab 4 makes it unstable, grab 5 speeds the blinking,
    /// and grab 6 or later arms a 3 second fuse.
    /// </summary>
    public class WildDoro : Trap
    {
        [SerializeField]
        public UnityEngine.Events.UnityEvent onExplode;

        [SerializeField] private ParticleScriptExplosion particleScriptExplosion;
        [SerializeField] private Rigidbody rb;
        private MeshRenderer[] meshRenderers;
        [SerializeField] public Transform center;

        // 음향 설정
        [SerializeField] public Sound squeakSound; // 찌익찌익 소리
        [SerializeField] public Sound bounceSound; // 바운스 소리
        [SerializeField] public Sound warningSound; // 경고 소리 (4번째 잡기)
        [SerializeField] public Sound explodeSound; // 폭발 소리

        private Quaternion initialRotation;
        private Vector3 initialPosition;

        // 잡힌 상태에서의 흔들림 관련 변수
        private Vector3 shakeStartPosition;
        private Quaternion shakeStartRotation;

        [SerializeField] public AnimationCurve instabilityVisualCurve;

        public float explosionRadius = 3.0f;
        public int explosionPlayerDamage = 75;
        public int explosionEnemyDamage = 200;

        // 상태 추적 변수
        private int grabCount = 0;
        private bool isUnstable = false;
        private bool isShaking = false;
        private bool isAboutToExplode = false;
        private bool isExploding = false;
        private bool isBouncing = false; // 튕기는 상태 추적
        private float shakeTimer = 0f;
        private float detonationTimer = 0f;
        private float lastCollisionTime = 0f;

        // 튕기는 설정
        [SerializeField] public float bounceForce = 5f; // 튕기는 강도
        public float bounceTorque = 20f; // 회전력
        [SerializeField] public float bounceInterval = 0.5f; // 튕기는 간격
        private float bounceTimer = 0f;

        // 깜빡이는 색상 관리
        [SerializeField] public Color normalColor = Color.white;
        [SerializeField] public Color warningColor = Color.yellow;
        [SerializeField] public Color dangerColor = Color.red;
        [SerializeField] public float blinkSpeed = 2f; // 깜빡임 속도

        // 그랩 횟수 관리
        public int maxGrabCount = 6; // 최대 그랩 횟수 (폭발 직전)
        public float shakeDuration = 0.5f; // 흔들림 지속시간
        public float shakeIntensity = 0.05f; // 흔들림 강도 (감소됨)

        private List<Material> doroMaterials = new List<Material>();

        // 튕기는 시간 제한 관리
        private float totalBounceTime = 10f; // 총 튕기는 시간
        private float bounceTimeRemaining = 0f; // 남은 튕기는 시간
        private bool hasReachedMaxBounceTime = false; // 최대 튕기는 시간에 도달했는지

        private bool wasGrabbed = false; // 이전 잡힌 상태 추적

        /// <summary>
        /// Called through the Trap base so its setup still runs before the components are cached.
        /// </summary>
        public override void Start()
        {
            base.Start();
            particleScriptExplosion = GetComponent<ParticleScriptExplosion>();
            rb = GetComponent<Rigidbody>();

            // 모든 MeshRenderer와 Material들 수집
            meshRenderers = GetComponentsInChildren<MeshRenderer>();
            if (meshRenderers != null && meshRenderers.Length > 0)
            {
                foreach (MeshRenderer mr in meshRenderers)
                {
                    // Reading mr.material gives each renderer its own material instance, so the
                    // emission changes below affect only this object.
                    if (mr.material != null)
                    {
                        doroMaterials.Add(mr.material);
                    }
                }
            }

            // 초기 위치와 회전 저장
            initialRotation = transform.rotation;
            initialPosition = transform.position;
        }

        // Start's material instances are not freed with the object, so they are destroyed with it.
        private void OnDestroy()
        {
            foreach (Material mat in doroMaterials)
            {
                Destroy(mat);
            }
        }

        public override void Update()
        {
            base.Update();

            // 잡혔을 때 효과 처리
            if (physGrabObject != null)
            {
                // Edge detection: a grab is counted once, when grabbed turns true, not on every
                // frame it is held.
                if (physGrabObject.grabbed && !wasGrabbed)
                {
                    // 잡혔을 때 한 번만 실행
                    OnGrabbed();
                    wasGrabbed = true;
                }
                else if (!physGrabObject.grabbed && wasGrabbed)
                {
                    // 놓았을 때
                    wasGrabbed = false;
                }
            }

            // 해도로가 불안정한 상태일 때 튕기기
            if (isUnstable && !hasReachedMaxBounceTime && !physGrabObject.grabbed && !isExploding)
            {
                // Counts down only while the object is free, so held time does not use up the
                // bounce budget.
                if (bounceTimeRemaining > 0f)
                {
                    // 시간 차감
                    bounceTimeRemaining -= Time.deltaTime;
                    HandleBouncing();
                }
                else
                {
                    // 튕기는 시간이 끝나면 깜빡임만 계속
                    StopBouncing();
                }
            }

            // 흔들림 효과 처리
            if (isShaking)
            {
                shakeTimer += Time.deltaTime;

                if (shakeTimer >= shakeDuration)
                {
                    // 흔들림 종료
                    shakeTimer = 0f;
                    isShaking = false;

                    // The start pose is restored only if the object is still held; a released
                    // object keeps the pose it was let go in.
                    if (physGrabObject != null && physGrabObject.grabbed)
                    {
                        transform.rotation = shakeStartRotation;
                        transform.position = shakeStartPosition;
                    }
                }
                else
                {
                    // 진행률에 따른 흔들림 적용
                    ApplyShakeEffect();
                }
            }

            // 폭발 모드일 때 추가 동작
            if (isExploding)
            {
                // Keeps counting after reaching 3 seconds, so Explode is called on every later
                // frame. ExplodeLogic's isAboutToExplode guard makes the repeats do nothing.
                detonationTimer += Time.deltaTime;

                // 3초 후 폭발
                if (detonationTimer >= 3.0f)
                {
                    Explode();
                }
            }
        }

        /// <summary>
        /// Runs its body once; hasReachedMaxBounceTime also blocks any further bouncing and
        /// collision kicks.
        /// </summary>
        private void StopBouncing()
        {
            if (!hasReachedMaxBounceTime)
            {
                hasReachedMaxBounceTime = true;

                // 튕기기 완전히 정지
                if (rb != null && SemiFunc.IsMasterClientOrSingleplayer())
                {
                    rb.velocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                }

                // 깜빡임은 계속 유지
                StartContinuousBlinking();
            }
        }

        private Coroutine blinkCoroutine;

        /// <summary>
        /// Stops any running loop first so that two loops never toggle the same materials.
        /// </summary>
        private void StartContinuousBlinking()
        {
            // 기존 깜빡임 코루틴이 있다면 중단
            if (blinkCoroutine != null)
            {
                StopCoroutine(blinkCoroutine);
            }

            // 새로운 깜빡임 코루틴 시작
            blinkCoroutine = StartCoroutine(ContinuousBlinkCoroutine());
        }

        private IEnumerator ContinuousBlinkCoroutine()
        {
            // The loop ends once the object is no longer unstable or has started exploding.
            while (isUnstable && !isExploding)
            {
                // 위험 상태 색상으로 깜빡임
                if (doroMaterials.Count > 0)
                {
                    // 그랩 횟수에 따른 깜빡임 강도 조절
                    float intensity = grabCount >= maxGrabCount - 1 ? 1.0f : 0.6f;

                    foreach (Material mat in doroMaterials)
                    {
                        if (mat != null)
                        {
                            mat.SetColor("_EmissionColor", dangerColor * 2.0f * intensity);
                            mat.EnableKeyword("_EMISSION");
                        }
                    }

                    // Each phase lasts half a period: at blinkSpeed 2 that is 0.25 s on and 0.25 s
                    // off, and after the x1.5 at grab 5 it is about 0.167 s.
                    yield return new WaitForSeconds(0.5f / blinkSpeed);

                    // 위험 상태 색상 끄기
                    foreach (Material mat in doroMaterials)
                    {
                        if (mat != null)
                        {
                            mat.SetColor("_EmissionColor", Color.black);
                        }
                    }

                    yield return new WaitForSeconds(0.5f / blinkSpeed);
                }
                else
                {
                    // 재질이 없어도 깜빡임 간격 유지
                    yield return new WaitForSeconds(0.5f);
                }
            }
        }

        /// <summary>
        /// In multiplayer only the master sends the RPC, so grabCount rises once per grab on every
        /// client. Other clients do nothing here.
        /// </summary>
        private void OnGrabbed()
        {
            // 멀티플레이어 환경에서 RPC 호출
            if (GameManager.instance.gameMode == 0)
            {
                OnGrabbedLogic();
            }
            else if (PhotonNetwork.IsMasterClient)
            {
                photonView.RPC("OnGrabbedRPC", RpcTarget.All);
            }
        }

        [PunRPC]
        private void OnGrabbedRPC()
        {
            OnGrabbedLogic();
        }

        private void OnGrabbedLogic()
        {
            grabCount++;

            // The squeak plays on grabs 1-3, and the bounce sound plays on later grabs.
            if (!isUnstable)
            {
                // 첫 번째 잡기: 찌익찌익 소리 + 가벼운 흔들림
                if (squeakSound != null)
                {
                    squeakSound.Play(physGrabObject.centerPoint);
                }
            }
            else if (isUnstable && bounceSound != null)
            {
                // 불안정 상태에서 잡기: 바운스 소리
                bounceSound.Play(physGrabObject.centerPoint);
            }

            // The grab thresholds 4, 5 and 6 are fixed numbers. maxGrabCount only scales the shake
            // and the blink brightness.
            if (grabCount == 4 && !isUnstable)
            {
                // 4번째 잡기: 불안정 상태 시작 (깜빡임과 튕기기)
                isUnstable = true;
                // The !isUnstable check means this block runs only once.
                isBouncing = true;

                // 튕기는 시간 카운트 시작
                bounceTimeRemaining = totalBounceTime;
                StartContinuousBlinking();

                // 불안정 경고 소리
                if (warningSound != null)
                {
                    warningSound.Play(physGrabObject.centerPoint);
                }

                // 적들이 주의깊게 살펴보도록 설정
                enemyInvestigate = true;
                // Enemies are drawn in from 15 m, then 20 m after grab 5 and 25 m once armed.
                enemyInvestigateRange = 15f;
            }
            else if (grabCount == 5 && isUnstable)
            {
                // 5번째 잡기: 긴급 상황 (더 빠른 깜빡임)
                blinkSpeed *= 1.5f; // 50% 더 빠른 깜빡임

                // 강조 경고 소리 (이펙트 없음)
                if (warningSound != null)
                {
                    warningSound.Play(physGrabObject.centerPoint, 1.2f, 1.5f); // 더 크고 멀리 들리는 소리
                }

                enemyInvestigateRange = 20f; // 범위 더 확대
            }
            else if (grabCount >= 6 && !isExploding)
            {
                // 6번째 잡기: 폭발 시작
                StartExploding();
            }

            // 잡힌 상태에서의 흔들림: 폭발 카운턴이 높을수록 강해짐
            shakeStartPosition = transform.position;
            shakeStartRotation = transform.rotation;
            isShaking = true;
            shakeTimer = 0f;
        }

        private void StartExploding()
        {
            // Blocks a second start, which would reset detonationTimer and push the blast back.
            if (isExploding) return;

            isExploding = true;
            detonationTimer = 0f;

            // 깜빡임 코루틴 중단하고 폭발 상태로 전환
            if (blinkCoroutine != null)
            {
                // Stopped before setting a steady glow; otherwise the loop could turn the emission
                // back to black.
                StopCoroutine(blinkCoroutine);
            }

            // 폭발 임박 소리
            if (explodeSound != null)
            {
                explodeSound.Play(physGrabObject.centerPoint);
            }

            // 폭발 상태의 지속적인 붉은 색 설정
            if (doroMaterials.Count > 0)
            {
                foreach (Material mat in doroMaterials)
                {
                    if (mat != null)
                    {
                        // A steady glow at three times the danger colour, brighter than the
                        // blink's double.
                        mat.SetColor("_EmissionColor", dangerColor * 3.0f);
                        mat.EnableKeyword("_EMISSION");
                    }
                }
            }

            // 강력한 경고 신호 보내기
            enemyInvestigateRange = 25f;
        }

        private void ApplyShakeEffect()
        {
            if (physGrabObject != null && physGrabObject.grabbed)
            {
                // 그랩 횟수에 따라 흔들림 강도 증가
                float intensityMultiplier = Mathf.Clamp01(grabCount / (float)maxGrabCount);
                float currentShakeAmount = shakeIntensity * intensityMultiplier;

                // 3D 회전 흔들림
                Vector3 offset = new Vector3(
                    Random.Range(-currentShakeAmount, currentShakeAmount),
                    Random.Range(-currentShakeAmount, currentShakeAmount),
                    Random.Range(-currentShakeAmount, currentShakeAmount)
                ) * 100f;

                transform.rotation = shakeStartRotation * Quaternion.Euler(offset);

                // 위치 흔들림 (작은 범위로)
                Vector3 positionOffset = new Vector3(
                    Random.Range(-currentShakeAmount, currentShakeAmount),
                    Random.Range(-currentShakeAmount, currentShakeAmount),
                    Random.Range(-currentShakeAmount, currentShakeAmount)
                ) * 0.1f;

                transform.position = shakeStartPosition + positionOffset;
            }
        }

        private void HandleBouncing()
        {
            // Rigidbody가 물리 법칙에 따라 자연스럽게 튕기도록
            if (rb != null)
            {
                // 현재 속도가 낮을 때만 추가 힘 적용 (자연스러운 튕김 유지)
                if (rb.velocity.magnitude < 1f)
                {
                    // The timer runs on every client, but only the master applies force.
                    bounceTimer += Time.deltaTime;

                    if (bounceTimer >= bounceInterval)
                    {
                        bounceTimer = 0f;

                        if (SemiFunc.IsMasterClientOrSingleplayer())
                        {
                            // 위쪽으로 약간의 랜덤한 힘 가하기
                            Vector3 randomDirection = new Vector3(
                                Random.Range(-1f, 1f),
                                Random.Range(0.5f, 1f),
                                Random.Range(-1f, 1f)
                            ).normalized;

                            rb.AddForce(randomDirection * bounceForce, ForceMode.Impulse);
                            rb.AddTorque(Random.insideUnitSphere * bounceTorque, ForceMode.Impulse);

                            // 바운스 소리
                            if (bounceSound != null)
                            {
                                if (SemiFunc.IsMultiplayer())
                                {
                                    // The master triggers the sound through RPC so every client
                                    // hears each kick once.
                                    photonView.RPC("PlayBounceSoundRPC", RpcTarget.All);
                                }
                                else
                                {
                                    PlayBounceSound();
                                }
                            }
                        }
                    }
                }
            }
        }

        [PunRPC]
        private void PlayBounceSoundRPC()
        {
            PlayBounceSound();
        }

        private void PlayBounceSound()
        {
            if (bounceSound != null)
            {
                bounceSound.Play(transform.position);
            }
        }

        // 충돌 처리 - 불안정 상태에서 튕김 추가
        private void OnCollisionEnter(Collision collision)
        {
            // 불안정 상태에서 충돌 시
            if (isUnstable && !hasReachedMaxBounceTime && !isExploding)
            {
                // 마지막 충돌로부터 시간이 지났을 때만
                if (Time.time - lastCollisionTime > 0.2f)
                {
                    lastCollisionTime = Time.time;

                    // 충돌 시 소리 재생
                    if (bounceSound != null)
                    {
                        // Played locally on each client that sees the collision, with no RPC.
                        bounceSound.Play(transform.position);
                    }

                    // 해도로의 속도가 낮을 때만 추가 충격 가하기 (자연스러운 튕김)
                    if (rb != null && rb.velocity.magnitude < bounceForce && SemiFunc.IsMasterClientOrSingleplayer())
                    {
                        // Bounces the current heading off the first contact's surface normal, at
                        // half strength.
                        Vector3 forceDirection = Vector3.Reflect(rb.velocity.normalized, collision.contacts[0].normal);
                        rb.AddForce(forceDirection * bounceForce * 0.5f, ForceMode.Impulse);
                        rb.AddTorque(Random.insideUnitSphere * bounceTorque * 0.5f, ForceMode.Impulse);
                    }
                }
            }
        }

        /// <summary>
        /// In single player this runs locally; in multiplayer only the master sends the RPC to all
        /// clients.
        /// </summary>
        public void Explode()
        {
            // 멀티플레이어 환경에서 RPC 호출
            if (GameManager.instance.gameMode == 0)
            {
                ExplodeLogic();
            }
            else if (PhotonNetwork.IsMasterClient)
            {
                photonView.RPC("ExplodeRPC", RpcTarget.All);
            }
        }

        [PunRPC]
        private void ExplodeRPC()
        {
            ExplodeLogic();
        }

        private void ExplodeLogic()
        {
            // Makes repeated calls, from Update each frame or from repeated RPCs, do nothing on
            // every client.
            if (isAboutToExplode) return;
            isAboutToExplode = true;

            // 깜빡임 코루틴 정지
            if (blinkCoroutine != null)
            {
                StopCoroutine(blinkCoroutine);
            }

            // 폭발 효과
            if (particleScriptExplosion != null && center != null)
            {
                // The blast spawns at center, so nothing is spawned or damaged if center is not
                // assigned.
                particleScriptExplosion.Spawn(
                    center.position,
                    explosionRadius,
                    explosionPlayerDamage,
                    explosionEnemyDamage,
                    1.0f,
                    false,
                    false
                );
            }

            onExplode?.Invoke();

            // 오브젝트 파괴
            if (SemiFunc.IsMasterClientOrSingleplayer())
            {
                PhysGrabObjectImpactDetector impactDetector = GetComponent<PhysGrabObjectImpactDetector>();
                if (impactDetector != null)
                {
                    impactDetector.DestroyObject(true);
                }
            }
        }
    }
}
