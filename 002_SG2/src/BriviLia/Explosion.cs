/*
 * On spawn, plays one random clip if any are set. It then pushes every rigidbody attached to a
 * collider within Radius away from this position, with an upward modifier of 3. A body with
 * several colliders in range is pushed once per collider.
 */
using System;
using BriviLia;
using UnityEngine;


namespace BriviLia
{
    public class Explosion : MonoBehaviour
    {
        public int Force;
        public int Radius;
        public AudioClip[] Sounds;

        void Start()
        {
            var position = transform.position;

            var cols = Physics.OverlapSphere(position, this.Radius);

            if (this.Sounds.Length > 0)
            {
                AudioSource.PlayClipAtPoint(this.Sounds[UnityEngine.Random.Range(0, this.Sounds.Length)], transform.position);
            }

            foreach (var col in cols)
            {
                if (col.rigidbody)
                {
                    col.rigidbody.AddExplosionForce(this.Force, position, this.Radius, 3.0f);
                }
            }
        }
    }
}
