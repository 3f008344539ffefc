/*
 * Drives a ranged enemy that turns around every few seconds while watching and, once fighting,
 * aims at the player along a visible line before throwing a spear. Update checks line of sight
 * with a linecast, runs an Aim/Attack sub-state machine and styles the aiming line. The Attack
 * coroutine holds inAction while it throws, which stops Update from advancing the state machine
 * until the coroutine sets the sub-state back to Aim.
 */
using UnityEngine;
using System.Collections;
using Live2D.Cubism.Core;

public class NoctideMale : EnemyMovementBase {
	/// <summary>
	/// Seconds left before the facing flips while watching; reset to 5 after each flip.
	/// </summary>
	float moveClock = 5;

	float spearSpeed = 50;

	/// <summary>
	/// Base aim time in seconds; each reset adds a random offset to it.
	/// </summary>
	float attackClockMax = 1.5f;

	[SerializeField] GameObject spear;
	[SerializeField] AudioClip attackSound;

	[SerializeField] LineRenderer lineRenderer;
	[SerializeField] Transform spearSpawnPosition;

	enum SubState {
		Aim, Attack
	}
	SubState subState;

	float attackClock;

	Color lineColor;

	bool targetable;

	void Start() {
		healthMax = 100;

		money = Random.Range(20, 25);

		base.Start();

		moveAcceleration = 50f;

		attackClock = attackClockMax;

		visibilityRange = 8f;
	}

	void Update() {
		base.Update();

		if (health <= healthMax / 2 && clothed) {
			Instantiate(stripEffect, transform.position, Quaternion.identity);
			clothed = false;
		}

		SeePlayer();

		if (targetable) {
			if (state == State.Fighting) {
				lineRenderer.gameObject.SetActive(true);
				lineRenderer.SetPosition(0, player.transform.position);
				lineRenderer.SetPosition(1, spearSpawnPosition.position);
			} else {
				lineRenderer.gameObject.SetActive(false);
			}
		} else {
			lineRenderer.gameObject.SetActive(false);
		}
		
		if (!inAction) {
			if (state == State.Watching) {
				moveClock -= Time.deltaTime;
				if (moveClock <= 0) {
					facingRight = !facingRight;
					moveClock = 5;
				}
			} else if (state == State.Fighting) {
				// Any hit tagged Block between the player and the spear spawn point blocks the
				// shot; the mask 8 limits which layers the cast tests.
				RaycastHit2D[] hits = Physics2D.LinecastAll(player.transform.position, spearSpawnPosition.position, 8);
				targetable = true;
				for (int i = 0; i < hits.Length; i++) {
					if (hits[i].transform.CompareTag("Block")) {
						targetable = false;
					}
				}
				switch (subState) {
					case SubState.Aim:
						if (player.transform.position.x - transform.position.x > 0) {
							facingRight = true;
						} else {
							facingRight = false;
						}
						if (targetable) {
							attackClock -= Time.deltaTime;
						} else {
							// A blocked line restarts the countdown at 1.0 to 2.0 seconds, so the
							// line must stay clear for a whole countdown before a throw.
							attackClock = attackClockMax + Random.Range(-0.5f, 0.5f);
						}
						if (attackClock <= 0 && targetable) {
							attackClock = attackClockMax + Random.Range(0, 1f);
							subState = SubState.Attack;
						}
						lineColor = new Color(1, 1, 1, 0.35f);
						lineRenderer.startWidth = 0.04f;
						break;
					case SubState.Attack:
						if (player.transform.position.x - transform.position.x > 0) {
							facingRight = true;
						} else {
							facingRight = false;
						}
						lineColor = new Color(1, 1, 0, 0.7f);
						lineRenderer.startWidth = 0.08f;
						// The coroutine sets inAction before its first yield, so the next frame
						// skips this block and only one throw starts.
						StartCoroutine(Attack(15, 0.4f));
						break;
				}
				lineRenderer.startColor = lineColor;
				lineRenderer.endColor = lineColor;
			}
		}
	}

	void LateUpdate() {
		base.LateUpdate();
	}

	protected IEnumerator Attack(int damage, float delay) {
		animator.SetTrigger("Attack");
		inAction = true;
		yield return StartCoroutine(WaitForTrigger());
		SetSfxPlayer(attackSound, transform.position, true);
		ProjectileMovement newSpear = Instantiate(spear, spearSpawnPosition.position, Quaternion.identity).GetComponent<ProjectileMovement>();
		newSpear.SetVelocity(((player.transform.position - spearSpawnPosition.position).normalized * spearSpeed));
		newSpear.SetDamage(damage);
		yield return new WaitForSeconds(1);
		inAction = false;
		subState = SubState.Aim;
	}
}
