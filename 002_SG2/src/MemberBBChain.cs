/*
 * Animates a chain-count display. Play resets the state and drops the object 30 units below its
 * place. Update then counts the number label up while sliding the object back over half a second.
 * When the count finishes, it shows the chain label, spawns the effect prefab as a child, bounces
 * numberRoot's scale and waits one second in SPARK before it stops. Destroy removes the whole
 * object.
 */
using System;
using UnityEngine;

public class MemberBBChain : MonoBehaviour
{
	private enum State
	{
		READY,
		COUNT_UP,
		SPARK
	}

	public UILabel lblNumber;
	public UILabel lblChain;
	public GameObject effect;
	public GameObject numberRoot;

	private int _nowChain;
	private int _targetChain;
	private float _nowTime;
	private float _targetTime;
	private Vector3 _startPos;
	private Vector3 _targetPos;
	private bool isPlay;

	private MemberBBChain.State _state;

	public void Play(int targetChain)
	{
		this._targetChain = targetChain;
		this._nowTime = 0f;
		this._targetTime = 0.5f;
		this._nowChain = 0;
		// The current local position is the resting spot, and starting 30 units lower gives the
		// slide its distance.
		this._targetPos = base.transform.localPosition;
		this._startPos = this._targetPos;
		this._startPos.y = this._startPos.y - 30f;
		base.transform.localPosition = this._startPos;
		this.lblChain.gameObject.SetActive(false);
		this._state = MemberBBChain.State.COUNT_UP;
		this.isPlay = true;
	}

	public void Destroy()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void Update()
	{
		if (!this.isPlay)
		{
			return;
		}
		switch (this._state)
		{
		case State.READY:
			break;
		case State.COUNT_UP:
		{
			this._nowTime += Time.deltaTime;
			if (this._nowTime >= this._targetTime)
			{
				this.lblNumber.text = this._targetChain.ToString();
				base.transform.localPosition = this._targetPos;
				this.lblChain.gameObject.SetActive(true);
				// The timer restarts so that SPARK measures its one second from this frame.
				this._nowTime = 0f;
				GameObject go = UnityEngine.Object.Instantiate(this.effect) as GameObject;
				go.transform.parent = base.transform;
				go.transform.localScale = Vector3.one;
				go.transform.localPosition = Vector3.zero;
				TweenScale ts = this.numberRoot.AddComponent<TweenScale>();
				ts.from = new Vector3(3f, 3f, 1f);
				ts.to = new Vector3(0.5f, 0.5f, 1f);
				ts.style = UITweener.Style.Once;
				ts.method = UITweener.Method.BounceIn;
				ts.duration = 0.2f;
				ts.Play(true);
				this._state = MemberBBChain.State.SPARK;
			}
			else
			{
				// Both the number and y are linear in elapsed time and cut to int. For a target of
				// 10 at 0.25 s, the label shows 5 and y sits 15 units above the start.
				this._nowChain = (int)Mathf.Lerp(0f, this._targetChain, this._nowTime / this._targetTime);
				this.lblNumber.text = this._nowChain.ToString();
				float y = (int)Mathf.Lerp(this._startPos.y, this._targetPos.y, this._nowTime / this._targetTime);
				Vector3 curPos = base.transform.localPosition;
				curPos.y = y;
				base.transform.localPosition = curPos;
			}
			break;
		}
		case State.SPARK:
			this._nowTime += Time.deltaTime;
			if (this._nowTime >= 1f)
			{
				this.isPlay = false;
			}
			break;
		default:
			return;
		}
	}
}
