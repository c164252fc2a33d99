/*
 * A weapon that launches missile particles along cubic Bézier paths toward targets. Each shot
 * takes a SeqElement from a reusable list that holds its tween sequence, 10-point path buffer,
 * particle and optional warhead sprite. FireAt takes a free element, builds its path from two
 * control points anchored by ReferencePointType plus random offsets, and tweens localPosition. On
 * arrival it frees the element, calls damage, calls complete for the last shot and plays the hit
 * sound; for earlier shots complete fires after nextLaunchInterval so that the next launch
 * overlaps. UnloadAll kills every sequence and recycles the particles.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;

public class MissileController : WeaponController
{
    /// <summary>
    /// OneQuarter is the point a quarter of the way from the start, and ThreeQuarter the point a
    /// quarter of the way from the target.
    /// </summary>
    public enum ReferencePointType
    {
        Start,              // 開始位置を基準とする
        OneQuarter,         // 每線の1/4位置を基準とする
        TwoQuarter,         // 每線の2/4位置を基準とする
        ThreeQuarter,       // 每線の3/4位置を基準とする
        Target              // ターゲットを基準とする
    }
    
    protected class SeqElement
    {
        /// <summary>
        /// isAlive is set by StartSeq and cleared by EndSeq, and GetVacantSeqElement reuses only
        /// elements where it is false.
        /// </summary>
        public bool isAlive;
        public Sequence seq;
        public Vector3[] path;
        public ParticleController particle;
        public Transform tParticle;
        public Transform tWarHead;
        public UISprite spriteWarHead;
    }

    protected List<SeqElement> _seqList;
    /// <summary>
    /// SetBezierPath writes these shared fields and CreatePoint reads them, so CreatePoint depends
    /// on the current shot's SetBezierPath having run first.
    /// </summary>
    protected Vector2 _startPos;
    protected Vector2 _targetPos;
    
    public bool isSynchroAngle = false;
    public UIAtlas warHeadAtlas;
    public string warHeadName;
    
    // 経由位置１決定 目印
    public ReferencePointType referencePos1;
    public Vector2 minPoint1;                               // 決められた範囲内でランダム 決定
    public Vector2 maxPoint1;                               // 決められた範囲内でランダム 決定
    
    // 経由位置２決定 目印
    public ReferencePointType referencePos2;
    public Vector2 minPoint2;                               // 決められた範囲内でランダム 決定
    public Vector2 maxPoint2;                               // 決められた範囲内でランダム 決定

    public float nextLaunchInterval = 0.1f;  // 次の発射間隔

    public SimpleSE hitSE;
    private AudioSound _playedHitSE;
    
    protected bool HasWarHead { get { return warHeadAtlas != null && !string.IsNullOrEmpty(warHeadName); } }

    public override void UnloadAll()
    {
        base.UnloadAll();

        if (_seqList != null)
        {
            // Each element's tween is killed and its particle recycled to the pool (kill true)
            // before the list is cleared.
            foreach (SeqElement elem in _seqList)
            {
                HOTweenUtils.Kill(ref elem.seq);
                EndSeq(elem, true);
            }
            _seqList.Clear();
        }
    }
    
    protected Vector2 CreatePoint(MissileController.ReferencePointType referencePos, Vector2 point)
    {
        // 基準点
        Vector2 quarter1 = _targetPos + (_startPos - _targetPos) / 2;               // 中間点
        // For start (8,0) and target (0,0): quarter1 is (4,0), quarter2 is (6,0) and quarter3 is
        // (2,0).
        Vector2 quarter2 = quarter1 + (_startPos - _targetPos) / 4;                 // １／４位置
        Vector2 quarter3 = quarter1 - (_startPos - _targetPos) / 4;                 // ３／４位置

        // Starts from the Start anchor, which is kept if the enum holds an unlisted value.
        Vector2 refeponse = _startPos + point;

        switch (referencePos)
        {
        case ReferencePointType.Start :
            refeponse = _startPos + point;
            break;
        case ReferencePointType.OneQuarter :
            refeponse = quarter2 + point;
            break;
        case ReferencePointType.TwoQuarter :
            refeponse = quarter1 + point;
            break;
        case ReferencePointType.ThreeQuarter :
            refeponse = quarter3 + point;
            break;
        case ReferencePointType.Target :
            refeponse = _targetPos + point;
            break;
        }

        return refeponse;
    }

    protected void SetBezierPath(SeqElement elem, Vector2 targetPos)
    {
        // The start is the particle's local position, so the whole path lies in the parent's local
        // space, matching the tween on localPosition.
        _startPos = elem.tParticle.localPosition;
        _targetPos = targetPos;
        Vector2 randPoint1 = new Vector2(UnityEngine.Random.Range(minPoint1.x, maxPoint1.x), UnityEngine.Random.Range(minPoint1.y, maxPoint1.y));
        Vector2 randPoint2 = new Vector2(UnityEngine.Random.Range(minPoint2.x, maxPoint2.x), UnityEngine.Random.Range(minPoint2.y, maxPoint2.y));

        Vector2 fixPos1 = CreatePoint(referencePos1, randPoint1);
        Vector2 fixPos2 = CreatePoint(referencePos2, randPoint2);

        new CubicBezierInterpolate2(_startPos, _targetPos, fixPos1, fixPos2).InterpolatePositions(ref elem.path);
    }

    public override void FireAt(EnemyController target, Vector2 targetPosition, int nextCount, int loopCount, TweenDelegate.TweenCallback damage, TweenDelegate.TweenCallback complete)
    {
        // A negative effect index means no missile is shown: both callbacks run at once and no hit
        // sound plays.
        if (fireEffectIndex < 0)
        {
            if (damage != null)
                damage();
            if (complete != null)
                complete();
            return;
        }

        SeqElement elem = GetVacantSeqElement();

        // The particle is placed at the weapon's world position, then its local z is zeroed.
        elem.tParticle.position = _transform.position;
        Vector3 pos = elem.tParticle.localPosition;
        pos.z = 0.0f;
        elem.tParticle.localPosition = pos;

        NGUIUtils.SetActiveDownwards(elem.tParticle, true);

        SequenceParms p = new SequenceParms();
        p.OnComplete(() =>
        {
            EndSeq(elem, false);
            if (damage != null)
                damage();
            // Here complete runs only for the final shot, where nextCount equals loopCount.
            if (nextCount == loopCount && complete != null)
                complete();
            PlayHitSE();
        });
        Sequence seq = new Sequence(p);

        TweenParms tp = new TweenParms();

        Vector3 pos2 = new Vector3(targetPosition.x,targetPosition.y,0.0f);
        SetBezierPath(elem, pos2);
        
        tp.Prop("localPosition", new PlugVector3Path(elem.path, fireMoveEase, false, PathType.Curved));
        tp.Ease(fireMoveEase);
        if (elem.tWarHead != null && isSynchroAngle)
        {
            // oldPos carries over between updates, so each angle follows the movement since the
            // previous update. The sprite is enabled on the first update.
            Vector2 oldPos = elem.tParticle.localPosition;
            tp.OnUpdate(() =>
            {
                if (!elem.spriteWarHead.enabled)
                {
                    elem.spriteWarHead.enabled = true;
                }
                oldPos = SetWarHeadAngle(elem, oldPos);
            });
        }

        seq.Append(HOTween.To(elem.tParticle, fireMoveDuration, tp));
        if (nextCount != loopCount && complete != null)
        {
            // For earlier shots, complete fires nextLaunchInterval seconds (0.1 by default) into
            // this sequence, letting the caller launch the next missile while this one flies.
            seq.InsertCallback( nextLaunchInterval, complete );
        }
        StartSeq(elem, seq);
    }

    protected SeqElement GetVacantSeqElement()
    {
        if (_seqList == null)
        {
            _seqList = new List<SeqElement>(8);
        }

        // A reused element still gets a fresh particle from CreateParticle; the list grows only
        // when every element is in flight.
        foreach (MissileController.SeqElement elem in _seqList)
        {
            if (!elem.isAlive)
            {
                CreateParticle(elem);
                return elem;
            }
        }

        SeqElement newElem = new SeqElement();
        newElem.isAlive = false;
        newElem.path = new Vector3[10];
        newElem.particle = null;
        newElem.tParticle = null;

        _seqList.Add(newElem);

        CreateParticle(newElem);

        return newElem;
    }

    protected void CreateParticle(SeqElement elem)
    {
        // Any particle still held is recycled before a new one is created.
        StopFireParticle(elem, true);

        elem.particle = BattleUIController.InstantiateParticle(FirePrefabName, FirePrefab, false);
        elem.tParticle = elem.particle.transform;

        if (HasWarHead)
        {
            CreateWarHead(elem);
        }
        else
        {
            elem.tWarHead = null;
            elem.spriteWarHead = null;
        }
    }

    protected void StopFireParticle(SeqElement elem, bool kill)
    {
        if (elem != null && elem.particle != null)
        {
            // With kill, the particle returns to the pool; without it, the particle is only
            // stopped. Both clear the element's references.
            if (kill)
            {
                ObjectPool.SafeRecycle(elem.particle.gameObject);
            }
            else
            {
                elem.particle.Stop();
            }
            
            elem.particle = null;
            elem.tParticle = null;
        }
    }

    protected void StartSeq(SeqElement elem, Sequence seq)
    {
        // The old sequence is killed before the new one is stored and played.
        HOTweenUtils.Kill(ref elem.seq);

        elem.isAlive = true;
        elem.seq = seq;
        elem.seq.Play();
    }

    protected void EndSeq(SeqElement elem, bool kill)
    {
        if (elem != null)
        {
            elem.isAlive = false;
            StopFireParticle(elem, kill);
            HideWarHead(elem);
        }
    }

    protected void CreateWarHead(SeqElement elem)
    {
        // A pooled particle may already have a "warHead" child, which is reused and hidden.
        // Otherwise a sprite is built, kept hidden until the first tween update.
        elem.tWarHead = elem.tParticle.Find("warHead");

        if (elem.tWarHead != null)
        {
            elem.spriteWarHead = elem.tWarHead.GetComponent<UISprite>();
            if (elem.spriteWarHead.enabled)
            {
                elem.spriteWarHead.enabled = false;
            }
        }
        else
        {
            GameObject go = new GameObject("warHead");
            elem.tWarHead = go.transform;
            go.layer = gameObject.layer;
            elem.tWarHead.parent = elem.tParticle;
            UISprite s = go.AddComponent<UISprite>();
            elem.spriteWarHead = s;
            
            s.atlas = warHeadAtlas;
            s.spriteName = warHeadName;
            s.MakePixelPerfect();
            // Dividing by the parent's x scale cancels it; for example, a parent scale of 2 gives
            // the sprite a local scale of half its pixel-perfect size.
            s.transform.localScale *= 1.0f / elem.tParticle.localScale.x;
            s.transform.localPosition = Vector3.zero;

            s.enabled = false;
        }
    }

    protected void HideWarHead( SeqElement elem )
    {
        if (elem != null && elem.spriteWarHead != null)
        {
            if (elem.spriteWarHead.enabled)
            {
                elem.spriteWarHead.enabled = false;
            }
        }
    }

    // 矢じりを角度を自分の方向へ向かせる。
    protected Vector3 SetWarHeadAngle(SeqElement elem, Vector2 oldPos)
    {
        if (elem != null && elem.tWarHead != null && elem.tParticle != null)
        {
            // 矢じりの向きの調整
            Vector3 particlePos = elem.tParticle.localPosition;
            float angle = Mathf.Atan2(particlePos.y - oldPos.y, particlePos.x - oldPos.x);
            // The sprite points opposite to the direction of movement; for example, moving right
            // gives 0 radians, which becomes 180 degrees.
            float deg = angle * Mathf.Rad2Deg + 180;
            elem.tWarHead.localEulerAngles = new Vector3(0.0f, 0.0f, deg);

            return elem.tParticle.localPosition;
        }

        // When any part is missing, the zero vector is returned and becomes the next oldPos.
        return Vector3.zero;
    }

    protected void PlayHitSE()
    {
        // One sound handle is created on the first hit and rewound on every hit, so hits restart
        // that same sound.
        if (_playedHitSE == null)
        {
            _playedHitSE = SimpleSE.Play(hitSE);
        }
        if (_playedHitSE != null)
        {
            _playedHitSE.Rewind();
        }
    }
}
