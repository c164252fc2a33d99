/*
 * Controls every ParticleSystem under its GameObject as one effect: it can stop, clear and restart
 * them all. Each LateUpdate it watches for all of them to finish, then raises OnDidDie and, with
 * autoKill, destroys the GameObject. A restart requested while the object is inactive is kept in
 * _pendingRestart and carried out by OnEnable.
 */
using System;
using UnityEngine;

public class ParticleController : MonoConstructable
{
	public delegate void OnDidDieHandler(ParticleController pc);

	/// <summary>
	/// While true, LateUpdate checks for the end of the effect; it becomes false once that end is
	/// seen.
	/// </summary>
	protected bool _started = true;

	protected bool _pendingRestart;

	public bool autoKill = true;

	protected ParticleSystem[] _ps;

	public event ParticleController.OnDidDieHandler OnDidDie;

	public bool IsLoop
	{
		set
		{
			ParticleSystem[] ps = this._ps;
			for (int i = 0; i < ps.Length; i++)
			{
				ParticleSystem particleSystem = ps[i];
				particleSystem.loop = value;
			}
		}
	}

	public float PlayDurationAvg
	{
		get
		{
			float num = 0f;
			ParticleSystem[] ps = this._ps;
			for (int i = 0; i < ps.Length; i++)
			{
				ParticleSystem particleSystem = ps[i];
				// Example: a 2 s system with no delay and a 1 s system with a 1 s delay average (2
				// + 2) / 2 = 2 s.
				num += particleSystem.duration + particleSystem.startDelay;
			}
			return num / (float)this._ps.Length;
		}
	}

	protected override bool OnConstruct()
	{
		this._ps = base.gameObject.GetComponentsInChildren<ParticleSystem>();
		return true;
	}

	public void Stop(bool clear = false)
	{
		this.Construct();
		if (this._started)
		{
			ParticleSystem[] ps = this._ps;
			for (int i = 0; i < ps.Length; i++)
			{
				ParticleSystem particleSystem = ps[i];
				if (particleSystem != null)
				{
					// withChildren is false because _ps already lists every system in the
					// hierarchy individually.
					particleSystem.Stop(false);
					if (clear)
					{
						particleSystem.Clear(false);
					}
				}
			}
		}
		if (this._pendingRestart)
		{
			// A pending restart is dropped, but the controller counts as started, so the death
			// check in LateUpdate runs again.
			this._started = true;
			this._pendingRestart = false;
		}
	}

	public void Restart()
	{
		this.Construct();
		bool activeSelf = base.gameObject.activeSelf;
		// Systems are replayed only after the effect has died; while it is still started, only the
		// flags change.
		if (!this._started)
		{
			ParticleSystem[] ps = this._ps;
			for (int i = 0; i < ps.Length; i++)
			{
				ParticleSystem particleSystem = ps[i];
				if (particleSystem != null)
				{
					if (particleSystem.IsAlive(false))
					{
						particleSystem.Stop(false);
						particleSystem.Clear(false);
					}
					if (activeSelf)
					{
						particleSystem.Play(false);
					}
				}
			}
		}
		if (activeSelf)
		{
			this._pendingRestart = false;
			this._started = true;
		}
		else
		{
			this._pendingRestart = true;
		}
	}

	public void ForceRestart()
	{
		ParticleSystem[] ps = this._ps;
		for (int i = 0; i < ps.Length; i++)
		{
			ParticleSystem particleSystem = ps[i];
			if (particleSystem != null)
			{
				particleSystem.Stop(false);
				particleSystem.Clear(false);
				particleSystem.Play();
			}
		}
	}

	protected void OnEnable()
	{
		if (this._pendingRestart)
		{
			this._pendingRestart = false;
			this.Restart();
		}
	}

	protected void LateUpdate()
	{
		if (!this._started)
		{
			return;
		}
		ParticleSystem[] ps = this._ps;
		for (int i = 0; i < ps.Length; i++)
		{
			ParticleSystem particleSystem = ps[i];
			if (particleSystem != null)
			{
				if (particleSystem.IsAlive(false))
				{
					return;
				}
			}
		}

		this._started = false;
		if (this.OnDidDie != null)
		{
			this.OnDidDie(this);
		}
		if (this.autoKill)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
