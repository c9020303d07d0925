/*
 * Swirls the particles of the ParticleSystem on the same object around a centre and pulls them
 * toward it, also in edit mode. Each LateUpdate it reads the live particles into a reused buffer.
 * For each one it takes the unit direction to the centre, and the unit cross product of the axis
 * with that direction, which gives a sideways swirl. It adds _force and _gravity along those two
 * directions, scaled by deltaTime, then writes the particles back.
 */
using System;

using UnityEngine;

namespace Playful.SuperLucky.Effects
{
   [ExecuteInEditMode]
   [AddComponentMenu("Particle Extras/Particle Vortex")]
   public class ParticleVortex : MonoBehaviour
   {
       /// <summary>
       /// When set, the axis is built from this transform's forward, up and right, taken from _axis
       /// x, y and z in that order. The centre becomes the origin of the particle coordinates, not
       /// the transform's world position.
       /// </summary>
       [SerializeField] public bool _localSpace;
       private Vector3 _particlePosition = Vector3.zero;
       private Vector3 _particleVelocity = Vector3.zero;
       private Vector3 _particleDir = Vector3.zero;
       private Vector3 _crossDir = Vector3.zero;
       private ParticleSystem _particleSystem;
       private ParticleSystem.Particle[] _particles;
       /// <summary>
       /// With the default zero axis the cross product is zero, so particles are only pulled inward
       /// and do not swirl.
       /// </summary>
       [SerializeField] public Vector3 _axis = Vector3.zero;
       [SerializeField] public float _force = 1f;
       [SerializeField] public float _gravity = 1f;

       private void InitializeIfNeeded()
       {
           if (_particleSystem == null)
           {
               _particleSystem = GetComponent<ParticleSystem>();
           }

           if (_particles == null || _particles.Length < _particleSystem.maxParticles)
           {
               _particles = new ParticleSystem.Particle[_particleSystem.maxParticles];
           }
       }

       void LateUpdate()
       {
           InitializeIfNeeded();

           // GetParticles is allocation free because we reuse the _particles buffer between updates
           int numberOfParticlesAlive = _particleSystem.GetParticles(_particles);
           // Change only the particles that are alive
           float forceDelta = _force * Time.deltaTime;
           float gravityDelta = _gravity * Time.deltaTime;
           var axis = _axis;
           var pos = transform.position;
           if (_localSpace)
           {
               axis = transform.forward * _axis.x + transform.up * _axis.y + transform.right * _axis.z;
               pos = Vector3.zero;
           }
           for (int i = 0; i < numberOfParticlesAlive; i++)
           {
               _particlePosition = _particles[i].position;
               _particleVelocity = _particles[i].velocity;
               // Vector3.Normalize returns zero for a particle sitting exactly on the centre, so
               // that particle gets no push that frame.
               _particleDir = Vector3.Normalize(pos - _particlePosition);
               _crossDir = Vector3.Cross(axis, _particleDir).normalized;
               _particles[i].velocity += _crossDir * forceDelta;
               // A negative _gravity pushes particles outward instead of pulling them in.
               _particles[i].velocity += _particleDir * gravityDelta;
           }
           // Apply the particle changes to the particle system
           _particleSystem.SetParticles(_particles, numberOfParticlesAlive);
       }
   }
}
