/*
 * Moves the transform from a start to an end position after a delay, easing in. A velocity term
 * grows by Acceleration per second, the speed is Velocity scaled by that term (Lerp caps it at
 * Velocity), and progress advances by that speed. The four-argument Play also turns the object to
 * look at a point moving between two targets, while the two-argument Play only moves it. When
 * progress reaches 1, the motion stops and OnMotionComplete is invoked.
 */
using System;
using UnityEngine;

public class CRAutoMotion : MonoBehaviour
{
  public int DelayTime = 2000;
  public float Velocity = 0.5f;
  public float Acceleration = 1f;
  public bool AccelerateRotation;
  public bool AtLocal;
  public Action OnMotionComplete;
  private bool isPlaying;
  private float velocityInterpolationTerm;
  private float currentVelocity;
  private float motionInterpolationTerm;
  private Vector3 startPosition;
  private Vector3 startLookAtPoint;
  private Vector3 endPosition;
  private Vector3 endLookAtPoint;
  private bool processLookAt;
  private float startFieldOfView;
  private float endFieldOfView;
  private bool interpolateCrCameraFieldOfView;
  private long currentTime;

  public bool IsPlaying
  {
    get
    {
      return this.isPlaying;
    }
  }

  public float MotionInterpolationTerm
  {
    get
    {
      return this.motionInterpolationTerm;
    }
  }

  public float VelocityInterpolationTerm
  {
    get
    {
      return this.velocityInterpolationTerm;
    }
  }

  private void Update()
  {
    if (!this.isPlaying)
      return;
    // The delay is measured in wall-clock DateTime ticks and scaled by Time.timeScale. A time
    // scale of 0 removes the delay entirely, and 2000 ms at a scale of 0.5 waits 1000 ms.
    if (DateTime.Now.Ticks - this.currentTime < TimeSpan.FromMilliseconds(this.DelayTime * Time.timeScale).Ticks)
      return;
    this.velocityInterpolationTerm += this.Acceleration * Time.deltaTime;
    // Example: with Acceleration 1 and Velocity 0.5, the speed reaches 0.5 after one second, and
    // from then on progress climbs 0.5 per second.
    this.currentVelocity = Mathf.Lerp(0.0f, this.Velocity, this.velocityInterpolationTerm);
    this.motionInterpolationTerm += this.currentVelocity * Time.deltaTime;
    if (this.AtLocal)
    {
      this.transform.localPosition = Vector3.Lerp(this.startPosition, this.endPosition, this.motionInterpolationTerm);
    }
    else
    {
      this.transform.position = Vector3.Lerp(this.startPosition, this.endPosition, this.motionInterpolationTerm);
    }
    if (this.processLookAt)
    {
      // With AccelerateRotation, the look-at target follows the velocity term instead of progress;
      // that term reaches 1 once the speed saturates, so the rotation can finish ahead of the
      // position.
      if (this.AccelerateRotation)
        this.transform.LookAt(Vector3.Lerp(this.startLookAtPoint, this.endLookAtPoint, this.velocityInterpolationTerm), Vector3.up);
      else
        this.transform.LookAt(Vector3.Lerp(this.startLookAtPoint, this.endLookAtPoint, this.motionInterpolationTerm), Vector3.up);
    }
    if (this.motionInterpolationTerm < 1f)
      return;
    // Stop runs before the callback, so the callback can start a new Play without being rejected
    // by the isPlaying guard.
    this.Stop();
    if (this.OnMotionComplete == null)
      return;
    this.OnMotionComplete();
  }

  public void Play(Vector3 startPosition, Vector3 startLookAtPoint, Vector3 endPosition, Vector3 endLookAtPoint, float endFieldOfView = 0.0f)
  {
    if (this.isPlaying)
      return;
    this.isPlaying = true;
    this.currentTime = DateTime.Now.Ticks;
    this.currentVelocity = 0.0f;
    this.velocityInterpolationTerm = 0.0f;
    this.motionInterpolationTerm = 0.0f;
    this.processLookAt = true;
    this.startPosition = startPosition;
    this.startLookAtPoint = startLookAtPoint;
    this.endPosition = endPosition;
    this.endLookAtPoint = endLookAtPoint;
    this.endFieldOfView = endFieldOfView;
    this.transform.LookAt(startLookAtPoint, Vector3.up);
  }

  public void Play(Vector3 startPosition, Vector3 endPosition)
  {
    if (this.isPlaying)
      return;
    this.isPlaying = true;
    this.currentTime = DateTime.Now.Ticks;
    this.currentVelocity = 0.0f;
    this.velocityInterpolationTerm = 0.0f;
    this.motionInterpolationTerm = 0.0f;
    this.processLookAt = false;
    this.startPosition = startPosition;
    this.endPosition = endPosition;
  }

  public void Stop()
  {
    this.isPlaying = false;
  }
}
