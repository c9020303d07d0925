/*
 * Turns gravity off on a rigidbody while it rests against surfaces whose contact normal points up
 * within a set band. Gravity comes back on when it leaves them, or, when a player is attached,
 * whenever the player is not on flat ground. The collision callbacks keep the list of contacts;
 * player warps clear it, and each Update prunes destroyed colliders from it.
 */
using UnityEngine;
using System.Collections.Generic;
using Playful;
using Playful.Events;
using Playful.SuperLucky.Gameplay.Player;

public class DisableGravityWhileColliding : MonoBehaviour
{
    private PlayerController _player;
    private Rigidbody _rigidbody;
    private LinkedList<Collider> _colliders = new LinkedList<Collider>();
    [SerializeField]
    private float _minYNormal = 0.7f;
    [SerializeField]
    private float _maxYNormal = 1f;

    void Start()
    {
        _rigidbody = this.FindComponent<Rigidbody>();
        if (_rigidbody != null)
        {
            // When the rigidbody is on another object, this component's serialized settings are
            // copied to a new instance there and this one removes itself. That way the collision
            // callbacks are received on the rigidbody's object.
            if (_rigidbody.transform != transform)
            {
                var toSerialize = Serialization.SerializeObject(this);
                var newPod = _rigidbody.gameObject.AddComponent<DisableGravityWhileColliding>();
                Serialization.DeserializeObject(newPod, toSerialize);
                Destroy(this);
                return;
            }

            _player = GetComponentInChildren<PlayerController>();

            // A warp leaves stale contacts behind, so the list is emptied and gravity is
            // re-evaluated at once.
            this.RegisterEventHandler<PlayerWarpEvent>(e =>{
                _colliders.Clear();
                EvaluateGravity();
            }, true);
        }
    }
    void EvaluateGravity()
    {
        if (_rigidbody == null)
            return;

        if (_player == null ||
            _player.OnFlatGround == true)
        {
            // Gravity stays off only while at least one qualifying contact remains.
            _rigidbody.useGravity = _colliders.Count == 0;
        }
        else
        {
            _rigidbody.useGravity = true;
        }

    }

    void BringOutTheDead()
    {
        for (var cur = _colliders.First; cur != null;)
        {
            // The next node is read before removal because removing a node unlinks it. A null
            // value here also covers colliders that have been destroyed.
            var next = cur.Next;

            if (cur.Value == null)
            {
                _colliders.Remove(cur);
            }

            cur = next;
        }
    }

    void Update()
    {
        // Setup is retried each frame until a rigidbody is found.
        if(_rigidbody == null)
        {
            Start();
            return;
        }
        BringOutTheDead();
        EvaluateGravity();
    }

    void OnCollisionEnter(Collision collision)
    {
        // Only the first contact is tested. With the defaults 0.7 to 1, a normal of (0, 0.8, 0.6)
        // counts, while (0, 0.5, 0.87) does not.
        var contact = collision.contacts[0].normal;
        if (contact.y <= _maxYNormal &&
            contact.y >= _minYNormal)
        {
            if (!_colliders.Contains(collision.collider))
            {
                _colliders.AddLast(collision.collider);
            }
        }
        EvaluateGravity();
    }
    void OnCollisionExit(Collision collision)
    {
        _colliders.Remove(collision.collider);
        EvaluateGravity();
    }
}
