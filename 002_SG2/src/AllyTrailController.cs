/*
 * Keeps a fixed number of trail-line particles parented under an anchor transform. Initialize must
 * run first to size the slots; until then Show and Hide return at once. Show fills every empty
 * slot with a new particle and its AllyTrailLineController. Hide either recycles the lines at once
 * or lets them fade out. A slot is freed by a clearing Hide or by its particle's finish callback,
 * and only free slots get a new particle on the next Show.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using TweenCallback = Holoville.HOTween.Core.TweenDelegate.TweenCallback;


public class AllyTrailController : MonoBehaviourBase
{
    protected Transform     _anchor;
    protected Config        _config;

    public AllyTrailController()
    {
    }

    #region Config

    [Serializable]
    public class Config
    {
        public int          lines;
        public float        floatSpeed;
        public float        floatRangeMin;
        public float        floatRangeMax;
        public GameObject   prefab;
    }

    #endregion

    public void Initialize (Transform anchor, Config config)
    {
        // Trail lines sit one unit back on Z from the anchor.
        _backPos = new Vector3(0,0,1);
        
        _anchor = anchor;
        _config = config;
        
        // One empty slot per configured line.
        _lines = new Line[ _config.lines ];
        for (int i = 0; i < _config.lines; i ++) _lines[i] = new Line();
    }

    protected void OnDestroy()
    {
        Hide(true);
    }

    public void Show ()
    {
        if (_lines == null || _lines.Length == 0) return;

		for (int i = 0; i < _config.lines; i ++)
        {
            Line l = _lines[i];
            
            // A line that already has a controller is left as it is, even if it is fading out; its
            // particle's finish callback resets it.
            if (l.controller != null) continue;
            
            {
			    // The particle's finish callback frees this slot so a later Show can fill it
			    // again.
			    TweenCallback callback = () => l.Reset();
                ParticleController ctr1
                    = BattleUIController.InstantiateParticle // static: 親の設定はなし
                        ("trail" + _config.prefab.name, _config.prefab, false, callback);
                ctr1.autoKill = false;
                
                GameObject obj = ctr1.gameObject; 
                Transform trans = obj.transform;
                trans.parent = _anchor;
                trans.localPosition = _backPos;
                
                l.controller = obj.GetComponent<AllyTrailLineController>();
                l.isHiding = false;
                l.controller.Show (_config.floatRangeMin, _config.floatRangeMax, _config.floatSpeed);
            }
            
            NGUIUtils.SetActiveDownwards (l.controller.gameObject, true);
        }
    }

    public void Hide (bool clear)
    {
        if (_lines == null || _lines.Length == 0) return;

        foreach (Line l in _lines)
        {
            if (l.controller == null) continue;
            
            l.controller.Hide (clear);

            // A clearing Hide recycles lines at once unless they are already fading; those are
            // left to their finish callback. A non-clearing Hide only marks the lines as fading,
            // which keeps their slots taken.
            if (clear)
            {
                if (! l.isHiding)
                {
                    ObjectPool.SafeRecycle (l.controller.gameObject);
                    l.Reset();
                }
            }
            else {
                l.isHiding = true;
            }
        }
    }

    /// <summary>
    /// One trail slot: the live line controller, or null when the slot is free, and whether that
    /// line is fading out.
    /// </summary>
    protected class Line
    {
        public AllyTrailLineController 
                        controller;
        public bool     isHiding;

        public Line ()
        {
            Reset ();
        }

        public void Reset ()
        {
            controller = null;
            isHiding = false;
        }
    }

    protected Line[]            _lines;
    
    protected Vector3           _backPos;
    
}
