/*
 * Loads an emotion balloon icon texture by id and pops it in with a bounce scale, then hides the
 * object about three seconds after the last Play.
 */
using System.Collections;
using UnityEngine;

public class EmoBalloonIcon : MonoBehaviour
{
    protected ResourceUITexture iconTexture;

    public GameObject iconRoot;

    private uint _iconId;

    void Awake()
    {
        iconTexture = iconRoot.transform.FindChild("icon").GetComponent<ResourceUITexture>();
    }

    public void LoadIcon(uint iconId)
    {
        _iconId = iconId;

        string path = GetBalloonIconResourceId(_iconId);

        iconTexture.Load(path, true, true, null);
    }

    public static string GetBalloonIconResourceId(uint iconId)
    {
        return string.Format("emo/balloon/{0}.png", iconId);
    }

    public UITexture Texture
    {
        get { return iconTexture.GetComponent<UITexture>(); }
    }

    public void Play()
    {
        var tweenScale = iconRoot.AddComponent<TweenScale>();
        tweenScale.from = new Vector3(0.1f, 0.1f, 1f);
        tweenScale.to = new Vector3(1f, 1f, 1f);
        tweenScale.method = UITweener.Method.BounceIn;
        tweenScale.style = UITweener.Style.Once;
        tweenScale.duration = 0.25f;
        tweenScale.Play(true);

        // Applies the starting scale of 0.1 right away rather than waiting for the tween's first
        // update.
        iconRoot.transform.localScale = tweenScale.from;

        // Calling Play again while the coroutine runs only resets the timer, so the three-second
        // countdown restarts and no second coroutine starts.
        _playTime = 0;

        if (!_isPlay)
            StartCoroutine(_play());
    }

    private bool _isPlay;
    private float _playTime;

    private IEnumerator _play()
    {
        _isPlay = true;

        while (_playTime < 3f)
        {
            _playTime += Time.deltaTime;
            yield return null;
        }

        _isPlay = false;

        // Deactivates this whole object, not just iconRoot.
        gameObject.SetActive(false);
    }
}
