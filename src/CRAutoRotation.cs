/*
 * Rotates the transform by interpolating Euler angles from a start to an end after the same kind
 * of time-scaled wall-clock delay. The term advances by AngularVelocity per second, so the default
 * of 2 finishes in half a second. At a term of 1, the rotation stops and OnRotationComplete is
 * invoked.
 */
using System;
using UnityEngine;

public class CRAutoRotation : MonoBehaviour
{
  public int DelayTime;
  public bool AtLocal;
  public Action OnRotationComplete;
  private bool isPlaying;
  public float AngularVelocity = 2f;
  private float rotationInterpolationTerm;
  private Vector3 currentRotation;
  private Vector3 startRotation;
  private Vector3 endRotation;
  private long currentTime;

  public bool IsPlaying
  {
    get
    {
      return this.isPlaying;
    }
  }

  private void Update()
  {
    if (!this.isPlaying)
      return;
    if (DateTime.Now.Ticks - this.currentTime < TimeSpan.FromMilliseconds(this.DelayTime * Time.timeScale).Ticks)
      return;
    this.rotationInterpolationTerm += this.AngularVelocity * Time.deltaTime;
    // Each Euler component is interpolated on its own, so a turn from 350 to 10 degrees goes the
    // long way through 180.
    this.currentRotation = Vector3.Lerp(this.startRotation, this.endRotation, this.rotationInterpolationTerm);
    if (this.AtLocal)
      this.transform.localEulerAngles = this.currentRotation;
    else
      this.transform.eulerAngles = this.currentRotation;
    if (this.rotationInterpolationTerm < 1f)
      return;
    this.Stop();
    if (this.OnRotationComplete == null)
      return;
    this.OnRotationComplete();
  }

  public void Play(Vector3 startRotation, Vector3 endRotation)
  {
    if (this.isPlaying)
      return;
    this.isPlaying = true;
    this.currentTime = DateTime.Now.Ticks;
    this.rotationInterpolationTerm = 0.0f;
    this.startRotation = startRotation;
    this.endRotation = endRotation;
  }

  public void Stop()
  {
    this.isPlaying = false;
  }
}
