using UnityEngine;

// The end of every boss fight: at no energy the boss is dazed (cuffable), the hero throws the cuffs at it,
// and once the cuffs hit, the cuffed sequence fades out and leaves the level through OnExitLevel.
public abstract class BossController : NPCController
{
	private const float victoryTime = 2f;
	private const float fadeOutTime = 5.5f;
	private const float exitTime = 6.25f;

	public float cuffableTime = 10f;
	public float heroCuffDistance = 4f;

	protected AnimationState cuffableAnim;
	protected AnimationState cuffedAnim;
	protected float cuffTimer;
	protected OrbitCamera cuffCamera;
	protected Vignetting vignetting;
	protected Transform bossCuffCameraTarget;
	protected Transform heroCuffPosition;
	protected GameObject cuffsOnBoss;
	protected bool shownVictory;

	private bool cuffsThrown;
	private bool cuffsTimedOut;

	protected override void Start()
	{
		base.Start();

		bossCuffCameraTarget = transform;

		heroCuffPosition = new GameObject("Hero Cuff Position").transform;
		heroCuffPosition.parent = transform;
		heroCuffPosition.localPosition = new Vector3(0f, 0f, heroCuffDistance);
		heroCuffPosition.localRotation = Quaternion.Euler(0f, 180f, 0f);

		GameObject cameraObject = new GameObject("Cuff Camera");
		cameraObject.AddComponent<Camera>().enabled = false;
		cuffCamera = cameraObject.AddComponent<OrbitCamera>();
		vignetting = cameraObject.AddComponent<Vignetting>();
	}

	protected abstract void OnExitLevel();

	protected void StartCuffableImpl()
	{
		if (Debug.isDebugBuild) Debug.Log(gameObject.name + " is cuffable");

		cuffTimer = 0f;
		cuffsThrown = false;
		cuffsTimedOut = false;
		targetSpeed = 0f;
		moveSpeed = 0f;

		cuffableAnim.wrapMode = WrapMode.Loop;
		targetable.isActiveTarget = true;
		player.ForceTarget(targetable);
	}

	// The hero throws the cuffs as soon as the dazed boss is his target; the boss recovers if they never hit.
	protected WaitingForCuffsStatus WaitingForCuffsImpl()
	{
		animation.CrossFade(cuffableAnim.name);
		cuffTimer += Time.deltaTime;

		if (!cuffsThrown && player.GetComponent<ThirdPersonPlayerAttack>().CurrentTargetIs(targetable) && player.ThrowCuffs(targetable, default(ThrowCuffStyle)))
		{
			if (Debug.isDebugBuild) Debug.Log("Cuffs thrown at " + gameObject.name);

			cuffsThrown = true;
			cuffTimer = 0f;
			ShowCuffCamera();
		}

		cuffsTimedOut = cuffTimer > cuffableTime;
		return cuffsTimedOut ? WaitingForCuffsStatus.Timeout : WaitingForCuffsStatus.Waiting;
	}

	protected void StopCuffableImpl()
	{
		animation.Stop(cuffableAnim.name);

		if (cuffsTimedOut)
		{
			if (Debug.isDebugBuild) Debug.Log(gameObject.name + " recovered before being cuffed");

			Time.timeScale = 1f;
			player.KillFlyingCuffs();
			cuffCamera.camera.enabled = false;

			// the throw took the hero's control away
			if (cuffsThrown)
			{
				player.EnableController();
			}
		}

		cuffsTimedOut = false;
	}

	protected void StartCuffedImpl()
	{
		cuffTimer = 0f;
		shownVictory = false;
		targetSpeed = 0f;
		moveSpeed = 0f;
		Time.timeScale = 1f;
		targetable.isActiveTarget = false;

		cuffedAnim.wrapMode = WrapMode.Loop;
		cuffedAnim.normalizedTime = 0f;

		cuffsOnBoss = player.CreateBossCuffs(bossCuffCameraTarget.position);
		cuffsOnBoss.transform.parent = bossCuffCameraTarget;

		ShowCuffCamera();
	}

	// Shows the cuffed boss, fades out, then ends the level (the timings of the Black Phantom's own sequence).
	protected void BeingCuffedImpl()
	{
		animation.CrossFade(cuffedAnim.name);
		cuffTimer += Time.deltaTime;

		shownVictory = cuffTimer > victoryTime;

		if (cuffTimer > fadeOutTime)
		{
			vignetting.intensity = (cuffTimer - fadeOutTime) * 100f;
		}

		if (cuffTimer > exitTime)
		{
			OnExitLevel();
		}
	}

	protected void StopCuffedImpl()
	{
		animation.Stop(cuffedAnim.name);
		cuffCamera.camera.enabled = false;
	}

	private void ShowCuffCamera()
	{
		cuffCamera.transform.position = heroCuffPosition.position - heroCuffPosition.forward * 2f + Vector3.up * 1.5f;
		cuffCamera.target = bossCuffCameraTarget;
		cuffCamera.orbiting = true;
		cuffCamera.CutToTarget();
		cuffCamera.camera.enabled = true;
	}
}
