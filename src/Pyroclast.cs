/*
 * Controls a flying enemy that closes in on the player, sways in the air, and picks at random
 * between a projectile attack and a dashing melee swing, with the male flag changing both attacks.
 * Update steers wishSpeed and starts an attack whenever inAction is clear; ShootAttack and
 * SwingAttack hold inAction for their duration. SwingAttackMove sets attacking, which freezes
 * chasing and facing so the dash keeps its direction. Once no longer active, the body falls and
 * spins under this class's own code and is destroyed after leaving the padded camera view.
 */
using UnityEngine;
using System.Collections;
using Live2D.Cubism.Core;

public class Pyroclast : EnemyMovementBase {
	[SerializeField] GameObject bullet;
	[SerializeField] AudioClip shootSound;
	[SerializeField] AudioClip swingSound;
	[SerializeField] Transform spawnPosition;
	[SerializeField] BoxCollider2D attackHitbox;
    [SerializeField] AudioClip whiteWarningSound;
    [SerializeField] GameObject whiteWarning;

    [SerializeField] bool male;

	float minRange = 4;
	float maxRange = 6;
	float moveSpeed = 10;

	float swayClock1;
	float swayClock2;
	float swaySpeed1;
	float swaySpeed2;

	bool visible;

	float bulletSpeed = 20;

	bool attacking;

	void Start() {
		healthMax = 120;

		money = Random.Range(20, 25);

		base.Start();

		gravitySimulated = false;

		swaySpeed1 = Random.Range(3f, 3.5f);
		swaySpeed2 = Random.Range(3f, 3.5f);

		flying = true;

		visibilityRange = 5;

        allowOverlap = true;

        originalBoxColliderSize = boxCollider2D.size;
    }

	Vector2 originalBoxColliderSize;
	Vector2 flyingBoxColliderSize = new Vector2(0.98f, 1f);

	void Update() {
		base.Update();

		if (health <= healthMax / 2 && clothed) {
			Instantiate(stripEffect, transform.position, Quaternion.identity);
			clothed = false;
		}

		SeePlayer();

		if (active) {
			if (state != State.Watching) {
				if (state == State.Fighting) {
					if (player != null && !attacking) {
						// Beyond maxRange the wish speed is replaced by a pull toward the player;
						// closer than that, only the lift and sway below are added.
						if (Vector2.Distance(player.transform.position, transform.position) > maxRange) {
							wishSpeed = (player.transform.position - transform.position).normalized * moveSpeed;
						}
						if (player.transform.position.y > transform.position.y - 1) {
							wishSpeed += new Vector2(0, moveSpeed);
						}
						if (player.transform.position.x > transform.position.x) {
							facingRight = true;
						} else {
							facingRight = false;
						}
					}
					if (!inAction) {
						if (Random.Range(0f, 1f) < 0.5f) {
							StartCoroutine(ShootAttack());
						} else {
							StartCoroutine(SwingAttack());
						}
					}
				}
			}

			// Two sine clocks with slightly different speeds give a wobble that drifts out of
			// step; wrapping at 2π keeps each clock bounded without changing its sine.
			swayClock1 += Time.deltaTime * swaySpeed1;
			if (swayClock1 > 2 * Mathf.PI) {
				swayClock1 -= 2 * Mathf.PI;
			}
			swayClock2 += Time.deltaTime * swaySpeed2;
			if (swayClock2 > 2 * Mathf.PI) {
				swayClock2 -= 2 * Mathf.PI;
			}
			wishSpeed += new Vector2(Mathf.Sin(swayClock1), Mathf.Sin(swayClock2)) * 5;
		} else {
            // visible comes from the previous frame's viewport check, so the body is removed once
            // it is more than 20% of the view past a screen edge.
            if (!visible) {
                Destroy(gameObject);
            }
            moveSimulated = false;
			moveVelocity.y -= gravity * Time.deltaTime;
			transform.position += (Vector3)moveVelocity * Time.deltaTime;
			animator.transform.eulerAngles += new Vector3(0, 0, Time.deltaTime * 500);
        }

		Vector2 viewportPos = Camera.main.WorldToViewportPoint(transform.position);
		if (viewportPos.x < -0.2f || viewportPos.x > 1.2f || viewportPos.y < -0.2f || viewportPos.y > 1.2f) {
			visible = false;
		} else {
			visible = true;
		}
	}

	void LateUpdate() {
		// Sets the model parameter at index 14 from the male flag each frame before the base
		// LateUpdate runs.
		if (male) {
			model.Parameters[14].Value = 1;
		} else {
			model.Parameters[14].Value = 0;
		}
		base.LateUpdate();
	}

	protected IEnumerator ShootAttack() {
		inAction = true;
		SetSfxPlayer(whiteWarningSound, spawnPosition.position, true);
		Instantiate(whiteWarning, spawnPosition.position, Quaternion.identity, spawnPosition.transform);
		animator.SetTrigger("Attack1Ready");
		yield return StartCoroutine(WaitForTrigger());
		animator.SetTrigger("Attack1");
		if (male) {
			SetSfxPlayer(shootSound, transform.position, true);
			// i takes only -1 and 1, giving two 10-damage bullets rotated 15 degrees either side
			// of the aim line around the Z axis.
			for (int i = -1; i <= 1; i++) {
                if (i == 0) continue;
                ProjectileMovement newBullet = Instantiate(bullet, spawnPosition.position, Quaternion.identity).GetComponent<ProjectileMovement>();
				Vector3 bulletDirection = (player.transform.position - spawnPosition.position).normalized * bulletSpeed;
				newBullet.SetVelocity(Quaternion.AngleAxis(15 * i, Vector3.forward) * bulletDirection);
				newBullet.SetDamage(10);
			}
		} else {
			SetSfxPlayer(shootSound, transform.position, true);
			ProjectileMovement newBullet = Instantiate(bullet, spawnPosition.position, Quaternion.identity).GetComponent<ProjectileMovement>();
			newBullet.SetVelocity(((player.transform.position - spawnPosition.position).normalized * bulletSpeed));
			newBullet.SetDamage(20);
		}
		yield return new WaitForSeconds(1.5f);
		inAction = false;
	}

	IEnumerator SwingAttack() {
		inAction = true;
		animator.SetTrigger("Attack2");
		yield return StartCoroutine(WaitForTrigger());
		StartCoroutine(SwingAttackMove(facingRight));
		SetSfxPlayer(swingSound, attackHitbox.transform.position, true);
		// The non-male variant swings a second time after one second; inAction then stays set for
		// 2.5 seconds after the last swing starts.
		if (!male) {
			yield return new WaitForSeconds(1);
			animator.SetTrigger("Attack2");
			yield return StartCoroutine(WaitForTrigger());
			StartCoroutine(SwingAttackMove(facingRight));
			SetSfxPlayer(swingSound, attackHitbox.transform.position, true);
		}
		yield return new WaitForSeconds(2.5f);
		inAction = false;
	}

	IEnumerator SwingAttackMove(bool toRight) {
		attacking = true;
		// The collider uses the flying size during the dash and is restored after the loop ends.
		boxCollider2D.size = flyingBoxColliderSize;
		if (toRight) {
			moveVelocity.x += 20;
		} else {
			moveVelocity.x -= 20;
		}
		// The initial impulse heads toward the player's height: 30 down if the player is lower, 30
		// up otherwise.
		if (player.transform.position.y < transform.position.y) {
			moveVelocity.y -= 30;
		} else {
			moveVelocity.y += 30;
		}
		bool alreadyHit = false;
		float clock = 0;
		// For one second of frame time the dash keeps pushing wishSpeed; alreadyHit limits the
		// player to one 20-damage hit per swing, found by testing the hitbox against mask 128.
		while (clock < 1) {
			if (toRight) {
				wishSpeed.x += 30;
			} else {
				wishSpeed.x -= 30;
			}
            if (player.transform.position.y < transform.position.y) {
                wishSpeed.y -= 20;
			} else {
				wishSpeed.y += 20;
			}
			if (alreadyHit == false) {
				if (Util.OverlapBoxColliderAll(attackHitbox, 128).Length != 0) {
					player.GetHit(20, true, toRight ? Vector2.right : -Vector2.right);
					alreadyHit = true;
				}
			}
			clock += Time.deltaTime;
			yield return null;
		}
		boxCollider2D.size = originalBoxColliderSize;
		attacking = false;
	}
}
