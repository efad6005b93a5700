using System;
using UnityEngine;

/// <summary>
/// Flies one collect particle (a resource or coin icon) to its target: it leaves the start point
/// along its direction, slows to a stop over the reduction time, then is drawn to the end point
/// ever faster and reports when it arrives. Positions are local to the particle's parent.
/// </summary>
public class Shooter : MonoBehaviour
{
    public class ShooterPara
    {
        /// <summary>
        /// The particle that flies.
        /// </summary>
        public GameObject go;

        public Vector3 begin;

        public Vector3 end;

        /// <summary>
        /// Direction of the launch (normalized).
        /// </summary>
        public Vector3 initspeed;

        /// <summary>
        /// Launch speed in units per second per unit of direction.
        /// </summary>
        public float speedFactor = 20f;

        /// <summary>
        /// Seconds the launch takes to slow to a stop.
        /// </summary>
        public float reductionTime = 1f;

        /// <summary>
        /// Speed towards the end when the pull starts, and its gain per second.
        /// </summary>
        public float absorbBaseSpeed = 100f;

        public float absorbAcceleration = 2000f;

        public Action onFinished;
    }

    private const float ARRIVE_DISTANCE = 1f;
    private const float MAX_FLIGHT_SECONDS = 10f;

    private ShooterPara _para;
    private float _delay;
    private float _time;
    private Vector3 _position;
    private bool _flying;

    public void Shoot(ShooterPara para, float delay = 0f)
    {
        _para = para;
        _delay = delay;
        _time = 0f;
        _position = para.begin;
        _flying = para != null && para.go != null;
        if (_flying)
        {
            para.go.transform.localPosition = _position;
        }
    }

    private void Update()
    {
        if (!_flying)
        {
            return;
        }
        if (_para.go == null)
        {
            Finish();
            return;
        }
        float dt = Time.deltaTime;
        if (_delay > 0f)
        {
            _delay -= dt;
            return;
        }
        _time += dt;
        float reduction = Mathf.Max(_para.reductionTime, 0.0001f);
        if (_time < reduction)
        {
            float speed = _para.speedFactor * (1f - _time / reduction);
            _position += _para.initspeed * speed * dt * 60f;
        }
        else
        {
            float pull = _para.absorbBaseSpeed + _para.absorbAcceleration * (_time - reduction);
            Vector3 toEnd = _para.end - _position;
            float step = pull * dt;
            if (toEnd.magnitude <= Mathf.Max(step, ARRIVE_DISTANCE))
            {
                _position = _para.end;
                _para.go.transform.localPosition = _position;
                Finish();
                return;
            }
            _position += toEnd.normalized * step;
        }
        _para.go.transform.localPosition = _position;
        if (_time > MAX_FLIGHT_SECONDS)
        {
            Finish();
        }
    }

    private void Finish()
    {
        _flying = false;
        Action finished = _para != null ? _para.onFinished : null;
        if (finished != null)
        {
            finished();
        }
    }
}
