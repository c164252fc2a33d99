/*
 * Base component for a UI screen. It exposes lifecycle events (instantiate, show, push and pop
 * context, replace, close, destroy) that subclasses raise from overridable hooks, and it has
 * helpers for close animations and collider state. The static Instantiate creates the prefab under
 * a parent, records the prefab and runs the instantiate hook. PushContext disables the component
 * and PopContext enables it again. Close raises the will-close event and disables the component,
 * while the did-close event comes later from OnClosed, normally once AnimateClose has finished the
 * out animation. RememberColliders takes a snapshot of collider states, SetCollidersEnabled
 * switches input on or off, and RestoreColliders puts the snapshot back.
 */
using UnityEngine;
using System.Collections;

//------------------------------------------------------------------------------
public class SimpleScreen : MonoBehaviourBase
{
  //----------------------------------------------------------------------------
  public delegate void OnWillInstantiateHandler(SimpleScreen screen);
  
  //----------------------------------------------------------------------------
  public event OnWillInstantiateHandler OnWillInstantiate;

  //----------------------------------------------------------------------------
  public delegate void OnWillShowHandler(SimpleScreen screen);

  //----------------------------------------------------------------------------
  public event OnWillShowHandler OnWillShow;

  //----------------------------------------------------------------------------
  public delegate void OnDidShowHandler(SimpleScreen screen);

  //----------------------------------------------------------------------------
  public event OnDidShowHandler OnDidShow;

  //----------------------------------------------------------------------------
  public delegate void OnDidPushContextHandler(SimpleScreen screen);

  //----------------------------------------------------------------------------
  public event OnDidPushContextHandler OnDidPushContext;

  //----------------------------------------------------------------------------
  public delegate void OnWillReplaceHandler(SimpleScreen screen);

  //----------------------------------------------------------------------------
  public event OnWillReplaceHandler OnWillReplace;

  //----------------------------------------------------------------------------
  public delegate void OnDidPopContextHandler(SimpleScreen screen);
  
  //----------------------------------------------------------------------------
  public event OnDidPopContextHandler OnDidPopContext;

  //----------------------------------------------------------------------------
  public delegate void OnWillCloseHandler(SimpleScreen screen);
  
  //----------------------------------------------------------------------------
  public event OnWillCloseHandler OnWillClose;

  //----------------------------------------------------------------------------
  public delegate void OnDidCloseHandler(SimpleScreen screen);
  
  //----------------------------------------------------------------------------
  public event OnDidCloseHandler OnDidClose;

  //----------------------------------------------------------------------------
  public delegate void OnWillDestroyHandler(SimpleScreen screen);
  
  //----------------------------------------------------------------------------
  public event OnWillDestroyHandler OnWillDestroy;

  //----------------------------------------------------------------------------
  public bool showHeader = true;

  //----------------------------------------------------------------------------
  public bool showFooter = true;

  //----------------------------------------------------------------------------
  protected Collider[] _colliders;

  //----------------------------------------------------------------------------
  protected bool[] _colliderEnabled;

  //----------------------------------------------------------------------------
  protected GameObject _prefab;

  //----------------------------------------------------------------------------
  public GameObject Prefab
  {
    get { return _prefab; }
  }

  //----------------------------------------------------------------------------
  public static SimpleScreen Instantiate(GameObject prefab, Transform parent)
  {
    // The prefab's root must carry a SimpleScreen or a subclass of it; otherwise GetComponent
    // returns null and the next line throws.
    GameObject go = NGUIUtils.Instantiate(prefab, parent);
    SimpleScreen screen = go.GetComponent<SimpleScreen>();
    // _prefab is set before Instantiate() runs, so overrides and OnWillInstantiate handlers can
    // already read Prefab.
    screen._prefab = prefab;
    screen.Instantiate();
    return screen;
  }

  //----------------------------------------------------------------------------
  public virtual void Instantiate()
  {
    // Subclasses override this and call the base to raise OnWillInstantiate; the null check skips
    // the call when nothing is subscribed.
    if(OnWillInstantiate != null) { OnWillInstantiate(this); }
  }

  //----------------------------------------------------------------------------
  public virtual void Show()
  {
    // Only raises OnWillShow; the matching OnDidShow comes from OnShown, which a subclass calls
    // when its own show step completes.
    if(OnWillShow != null) { OnWillShow(this); }
  }

  //----------------------------------------------------------------------------
  protected virtual void OnShown()
  {
    if(OnDidShow != null) { OnDidShow(this); }
  }

  //----------------------------------------------------------------------------
  public virtual void PushContext()
  {
    // Disabling the component stops its per-frame messages such as Update while another context is
    // on top; the GameObject itself stays active.
    enabled = false;
    if(OnDidPushContext != null) { OnDidPushContext(this); }
  }

  //----------------------------------------------------------------------------
  public virtual void PopContext()
  {
    // The component is re-enabled before OnDidPopContext is raised, so handlers see the screen
    // active again.
    enabled = true;
    _PopContext();
  }

  //----------------------------------------------------------------------------
  /// Unlike PopContext, doesn't enable this object.
  protected void _PopContext()
  {
    // Subclasses call this to raise OnDidPopContext and leave enabled as it is.
    if(OnDidPopContext != null) { OnDidPopContext(this); }
  }

  //----------------------------------------------------------------------------
  public virtual void Replace()
  {
    if(OnWillReplace != null) { OnWillReplace(this); }
    // Unity defers Destroy to the end of the frame and then calls OnDestroy, which raises
    // OnWillDestroy, so replace handlers run before destroy handlers.
    Destroy(gameObject);
  }

  //----------------------------------------------------------------------------
  public virtual void Close()
  {
    if(OnWillClose != null) { OnWillClose(this); }
    // Close does not raise OnDidClose; that is left to OnClosed, normally reached through
    // AnimateClose.
    enabled = false;
  }

  /// <summary>
  /// Hands this screen to the ScreenController singleton, which does the push and replace; when
  /// there is no controller the call does nothing.
  /// </summary>
  public virtual void PushAndReplaceWithSelf()
  {
      ScreenController controller = ScreenController.Instance;
      if (controller != null)
      {
          controller.PushAndReplaceScreenWithSelf(this);
      }
  }

  //----------------------------------------------------------------------------
  protected virtual void OnClosed()
  {
    if(OnDidClose != null) { OnDidClose(this); }
  }

  //----------------------------------------------------------------------------
  /// For System.
  protected virtual void OnDestroy()
  {
    // Unity calls this on every destruction path, whether Replace, AnimateClose with destroy set,
    // or a scene unload, so OnWillDestroy fires on each of them.
    if(OnWillDestroy != null) { OnWillDestroy(this); }
  }

  //----------------------------------------------------------------------------
  protected virtual void AnimateClose(bool destroy = false, float factor = 0.2f)
  {
    // Coroutines cannot run on an inactive GameObject, so an inactive screen skips the animation
    // and finishes the close at once: OnClosed, then the optional Destroy.
    if(gameObject.activeInHierarchy)
    {
      StartCoroutine(_AnimateClose(destroy, factor));
    }
    else
    {
      OnClosed();
      if(destroy)
      {
        Destroy(gameObject);
      }
    }
  }

  //----------------------------------------------------------------------------
  protected IEnumerator _AnimateClose(bool destroy, float factor)
  {
    // The out animation is awaited first, then OnDidClose is raised, and Destroy comes last so
    // handlers still get a live object.
    yield return StartCoroutine(AnimateInOut(false, factor));
    OnClosed();
    if(destroy)
    {
      Destroy(gameObject);
    }
  }

  //----------------------------------------------------------------------------
  protected IEnumerator AnimateInOut(bool isIn, float factor = 0.2f)
  {
    // NGUI animation system.
    float maxDuration = 0f;
    // Every UIAnchorExAnimator on this object and its children is started together, and the wait
    // is based on the longest duration plus any positive delay.
    UIAnchorExAnimator[] animators = GetComponentsInChildren<UIAnchorExAnimator>();
    foreach(UIAnchorExAnimator animator in animators)
    {
      float duration = animator.duration;
      // A negative delay is ignored and does not shorten the duration.
      if(animator.delay > 0f) { duration += animator.delay; }
      if(maxDuration < duration) { maxDuration = duration; }
      animator.Play(isIn);
    }
    if(maxDuration > 0f)
    {
      // Only a fraction of the longest animation is waited for: with animators of 0.5 s and of 0.3
      // s plus a 0.4 s delay, maxDuration is 0.7, and the default factor of 0.2 gives 0.14 s. The
      // animations keep playing after the coroutine ends.
      yield return WaitForRealTimeSeconds(maxDuration * factor);
    }
    // Callers always resume after the end of a frame, even when no animator had a duration.
    yield return new WaitForEndOfFrame();
  }

  //----------------------------------------------------------------------------
  protected void AnimationReset(bool isIn)
  {
    UIAnchorExAnimator[] animators = GetComponentsInChildren<UIAnchorExAnimator>();
    foreach(UIAnchorExAnimator animator in animators)
    {
      // Puts each animator into its in or out state without playing it.
      animator.Reset(isIn);
    }
  }

  //----------------------------------------------------------------------------
  protected virtual void RememberColliders()
  {
    // The true argument includes colliders on inactive children, so their states are captured as
    // well.
    _colliders = GetComponentsInChildren<Collider>(true);
    // _colliderEnabled[i] holds the saved state of _colliders[i], so both arrays keep the same
    // length and order.
    _colliderEnabled = new bool[_colliders.Length];
    for(int i = 0; i < _colliders.Length; i++)
    {
      _colliderEnabled[i] = _colliders[i].enabled;
    }
  }

  //----------------------------------------------------------------------------
  protected virtual void ForgetColliders()
  {
    // With both arrays cleared, SetCollidersEnabled and RestoreColliders do nothing until the next
    // RememberColliders.
    _colliders = null;
    _colliderEnabled = null;
  }

  //----------------------------------------------------------------------------
  protected virtual void SetCollidersEnabled(bool flag)
  {
    // This only acts after RememberColliders. It sets every remembered collider to flag but keeps
    // the saved states, so a later RestoreColliders returns to the snapshot.
    if(_colliders != null && _colliderEnabled != null)
    {
      foreach(Collider collider in _colliders)
      {
        collider.enabled = flag;
      }
    }
  }

  //----------------------------------------------------------------------------
  protected virtual void RestoreColliders(bool forget = true)
  {
    if(_colliders != null && _colliderEnabled != null)
    {
      for(int i = 0; i < _colliders.Length; i++)
      {
        // A collider destroyed since the snapshot compares equal to null in Unity and is skipped.
        if(_colliders[i] != null)
        {
          _colliders[i].enabled = _colliderEnabled[i];
        }
      }
    }
    // With forget true, the default, the snapshot is cleared and a second restore does nothing;
    // pass false to restore and keep the snapshot.
    if(forget) { ForgetColliders(); }
  }
}
