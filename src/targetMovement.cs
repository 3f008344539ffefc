/*
 * A minimal enemy; SetHealth sets both maximum and current health.
 */
using UnityEngine;

public class TargetMovement : EnemyMovementBase 
{
  void Start() 
  {
    base.Start();
  }

  void Update()
  {
    base.Update();
  }

  public void SetHealth(int health)
  {
    healthMax = health;
    this.health = healthMax;
  }
}
