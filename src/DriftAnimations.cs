/*
 * Makes an object wander around its starting local position. `Awake` records the home point. When
 * the object is idle, `Update` picks a random target within ±`RangeX`/`RangeY` of home.
 * `updatePosition` then re-schedules itself every 0.1 seconds until the target is reached, after
 * which the next `Update` picks a new target.
 */
using System;
using UnityEngine;

public class DriftAnimations : MonoBehaviour
{
    private bool moveIng;

    private Vector3 targetPoint;

    private Vector3 myPoint;

    public int RangeX = 20;

    public int RangeY = 20;

    public float speed = 1f;

    private void Start()
    {
    }

    private void Update()
    {
        if (!this.moveIng)
        {
            this.getTargetPoint();
            this.moveIng = true;
            // `Invoke` finds the method by its string name, so renaming `updatePosition` would
            // silently stop the motion.
            Invoke("updatePosition", 0.1f);
        }
    }

    /// <summary>
    /// Integer `Random.Range` excludes its maximum, so with a range of 20 the offset runs from -20
    /// to 19. Targets are always relative to home, never to the current position.
    /// </summary>
    private void getTargetPoint()
    {
        int x = UnityEngine.Random.Range(-this.RangeX, this.RangeX);
        int y = UnityEngine.Random.Range(-this.RangeY, this.RangeY);
        this.targetPoint = this.myPoint;
        this.targetPoint.x = this.targetPoint.x + x;
        this.targetPoint.y = this.targetPoint.y + y;
    }

    private void Awake()
    {
        this.myPoint = transform.localPosition;
    }

    /// <summary>
    /// Each axis moves by at most `speed` per tick, clamped so it never passes the target. For
    /// example, with speed 1 and x going from 0 to 3, x goes 1, 2, 3 over three ticks.
    /// </summary>
    private void updatePosition()
    {
        Vector3 position = transform.localPosition;
        if (position.x > this.targetPoint.x)
        {
            position.x = Math.Max(position.x - this.speed, this.targetPoint.x);
        }
        else if (position.x < this.targetPoint.x)
        {
            position.x = Math.Min(position.x + this.speed, this.targetPoint.x);
        }
        if (position.y > this.targetPoint.y)
        {
            position.y = Math.Max(position.y - this.speed, this.targetPoint.y);
        }
        else if (position.y < this.targetPoint.y)
        {
            position.y = Math.Min(position.y + this.speed, this.targetPoint.y);
        }
        // The equality check can succeed because the Max/Min clamp sets each coordinate exactly to
        // the target value.
        if (position.x == this.targetPoint.x && position.y == this.targetPoint.y)
        {
            this.moveIng = false;
        }
        else
        {
            transform.localPosition = position;
            Invoke("updatePosition", 0.1f);
        }
    }
}
