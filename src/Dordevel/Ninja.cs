/*
 * Controls one runner: its animator parameters, a shadow that shrinks with jump height, a speed
 * tag, jumps, and its horizontal place relative to the local player. StartRunning walks it right
 * to the start mark at -width/2, where GoToStart snaps it into place and sets onStart. Only after
 * that does SetRelativePosition ease it toward currentPosition minus the player's position and
 * show an edge arrow when it is outside the view. width and height are read from the main
 * orthographic camera in Start.
 */
namespace Dordevel
{
	using UnityEngine;
	using System.Collections;
	using System;
	using UnityEngine.UI;
	using UnityEngine.Analytics;
	using System.Collections.Generic;
	using ExitGames.Client.Photon;

	public class Ninja : MonoBehaviour {
		public int _lastMessageNum;
		private Animator NinjaAnimator;

		public GameObject Tag;
		public Transform leftArrow, rightArrow;

		public Action OnStartPositionAction;

		public NinjaBody ninjaBody;
		public Transform shadow;
		public float shadowMaxScale;
		public float shadowMinScale;

		public int trackNum;
		public float runSpeed;
		public float runAnimationKoeff;
		private float runAnimationSpeed;
		public bool run;
		public bool isReady;

		public float currentPosition;

		/// <summary>
		/// Last network position and the Time.time it was stamped. ComputePosition extrapolates
		/// from them, and SetRelativePosition times its easing from the stamp.
		/// </summary>
		public float m_NetworkPosition, m_NetworkUpdateTime;//Networked values
		private float ZeroPositionShift;
		private float height, width;
		Coroutine tagCoroutine;

		void Awake()
		{
			NinjaAnimator = ninjaBody.gameObject.GetComponent<Animator>();
		}
		public void SetTrack(int track)
		{
			trackNum = track;
			// Each track gets its own physics layer: track 0 uses layer 11, track 2 uses layer 13.
			ninjaBody.gameObject.layer = 11 + track;
			_lastMessageNum = 0;
			currentPosition = 0;
			leftArrow.gameObject.SetActive(false);
			rightArrow.gameObject.SetActive(false);
			ninjaBody.body.isKinematic = false;
		}

		public void SetSpeed(float speed)
		{
			// Speed changes are ignored unless running. runSpeed is overwritten last so the tag
			// can show both the old and the new value.
			if(!run) return;

			
			if(speed > runSpeed)
			{
				NinjaAnimator.SetTrigger("fast");
			}

			if(tagCoroutine != null) StopCoroutine(tagCoroutine);
			tagCoroutine = StartCoroutine(ShowSpeedTag(runSpeed, speed));

			runSpeed = speed;
		}

		/// <summary>
		/// Shows the previous speed for 0.3 s, then the new speed for the rest of one second, then
		/// hides the tag.
		/// </summary>
		IEnumerator ShowSpeedTag(float prevSpeed, float curSpeed)
		{
			const float init = 0.3f;
			float showtime = init;
			var text = Tag.GetComponentInChildren<TextMesh>();
			text.text = prevSpeed.ToString();
			Tag.SetActive(true);
			while(showtime > 0)
			{
				showtime -= Time.deltaTime;
				yield return null;
			}
			text.text = curSpeed.ToString();
			showtime = 1f - init;
			while(showtime > 0)
			{
				showtime -= Time.deltaTime;
				yield return null;
			}
			Tag.SetActive(false);
		}

		// Use this for initialization
		void Start ()
		{
			height = Camera.main.orthographicSize;
			width = height * Camera.main.aspect;
		}
		
		// Update is called once per frame
		void Update ()
		{
			if(!run) return;

			if(null != NinjaAnimator)
			{
				NinjaAnimator.SetBool("isonground", ninjaBody.isOnGround);
				NinjaAnimator.SetFloat("speed", GetRunAnimationSpeed(runSpeed));
			}

			ScaleShadow(ninjaBody.transform.localPosition.y);
		}

		void ScaleShadow(float bodyHeight)
		{
			var clampedHeight = Mathf.Clamp01(bodyHeight);
			var scale = Mathf.Lerp(shadowMaxScale, shadowMinScale, clampedHeight);
			// X is the scale squared. With max 1 and min 0.5, a body height of 0.5 gives scale
			// 0.75, so the shadow is 0.5625 by 0.75.
			shadow.localScale = new Vector3(scale*scale, scale, 1);
		}

		void ComputePosition()
		{
			float extrapTime = Time.time - m_NetworkUpdateTime;			//Calc extrapolation time

			// Subtracts width/2 and adds elapsed time times runSpeed. For example, network 10,
			// width 8, 0.5 s at speed 4 gives 10 − 4 + 2 = 8.
			float extrapolatedPosition = m_NetworkPosition  - width/2 + extrapTime * runSpeed;//Predict object position based on data states
			currentPosition = extrapolatedPosition;
		}

		bool onStart = false;
		float lastPosSetTime = 0f;
		public void GoToStart()
		{
			isReady = false;

			// Snaps to -width/2 and stops the start-run coroutine only once per run. Later calls
			// just clear isReady.
			if(!onStart)
			{
				if(goToStartCoroutine != null) StopCoroutine(goToStartCoroutine);

				transform.localPosition = new Vector2(-width/2, transform.localPosition.y);

				onStart = true;
			}
		}

		public void SetRelativePosition (float playerPosition)
		{
			// Does nothing until the start-run coroutine has reached the start mark.
			if(!onStart)
				return;

			GoToStart();
			
			var currentSecond = (Time.time - m_NetworkUpdateTime);
			// Easing fraction over 0.12 s since the network stamp. For example, 0.06 s gives 0.5,
			// and SmoothStep clamps values above 1.
			pctDone = currentSecond / 0.12f;
			Debug.Log(pctDone.ToString());
			transform.localPosition = 
				new Vector2(
					Mathf.SmoothStep(transform.localPosition.x, currentPosition - playerPosition - width/2, pctDone),
					transform.localPosition.y
				            );

			// Past either view edge the body turns kinematic, which also blocks Jump, and an arrow
			// is pinned to that edge at its height. Inside the view both arrows hide and physics
			// resumes.
			if(transform.position.x > width)
			{
				if(!ninjaBody.body.isKinematic) ninjaBody.body.isKinematic = true;
				if(!rightArrow.gameObject.activeSelf)
					rightArrow.gameObject.SetActive(true);

				if(leftArrow.gameObject.activeSelf)
					leftArrow.gameObject.SetActive(false);

				rightArrow.transform.position = new Vector2(width, transform.position.y);
			}
			else if(transform.position.x < -width)
			{
				if(!ninjaBody.body.isKinematic) ninjaBody.body.isKinematic = true;
				if(!leftArrow.gameObject.activeSelf)
					leftArrow.gameObject.SetActive(true);
				
				if(rightArrow.gameObject.activeSelf)
					rightArrow.gameObject.SetActive(false);

				leftArrow.transform.position = new Vector2(-width, transform.position.y);
			}
			else
			{
				if(rightArrow.gameObject.activeSelf)
					rightArrow.gameObject.SetActive(false);
				
				if(leftArrow.gameObject.activeSelf)
					leftArrow.gameObject.SetActive(false);

				if(ninjaBody.body.isKinematic) ninjaBody.body.isKinematic = false;
			}
		}

		public void Jump(float JumpForce)
		{
			if(ninjaBody.isOnGround && !ninjaBody.body.isKinematic)
			{
				ninjaBody.isOnGround = false;
				NinjaAnimator.SetTrigger("jump");
				ninjaBody.body.velocity = new Vector2 (0f, JumpForce);
				
				AudioController.instance.PlaySfx(AudioController.instance.jump);
			}
		}

		float GetRunAnimationSpeed(float runspeed)
		{
			return runspeed * runAnimationKoeff;
		}

		public void StartRunning()
		{
			run = true;
			Debug.Log(gameObject.name + " started run");
			if(null != NinjaAnimator)
			{
				NinjaAnimator.SetBool("run", true);
			}
			goToStartCoroutine = StartCoroutine(GoToStartRunPosition());
		}
		
		public void StopRunning()
		{
			run = false;
			if(null != NinjaAnimator)
			{
				
				NinjaAnimator.SetBool("run", false);
			}
		}

		Coroutine goToStartCoroutine;
		float pctDone = 0;
		IEnumerator GoToStartRunPosition()
		{
			Vector3 move_vector = Vector3.zero;

			onStart = false;
			Debug.Log(gameObject.name+"runspeed = "+runSpeed);
			// Adds the last step to roughly predict the next one, so the runner tends to stop
			// short of the mark rather than pass it. GoToStart then snaps it exactly into place.
			while(transform.localPosition.x + move_vector.x < -width/2)
			{
				runAnimationSpeed = GetRunAnimationSpeed(runSpeed);
				move_vector = new Vector2(8 * Time.deltaTime, 0f);
				transform.localPosition += move_vector;
				yield return null;
			}

			// Stamps the arrival time, so later extrapolation and easing start from arrival.
			m_NetworkUpdateTime = Time.time;
			if(OnStartPositionAction != null) OnStartPositionAction();
			GoToStart();
		}
	
	}
}
