/*
 * Test harness for a sprite animator. It binds the UISpriteAnimator at Base/Body of a scene object
 * named character or enemy, and keeps it looping idle whenever nothing is playing. OnGUI buttons
 * rewrite an animation's frame durations and then play that animation looped.
 */
using UnityEngine;

public class CharacterTest : MonoBehaviour
{
    private const uint BUTTON_SIZE = 80;

    public GameObject enemy;

    private UISpriteAnimator characterAnimator;

    void Start()
    {
        this.SetAnimator();
    }

    /// <summary>
    /// Falls back to looping idle whenever an animator is bound and has stopped.
    /// </summary>
    void Update()
    {
        // 仕様には乗っ取れていない
        if (true == this.IsValidAnimator() && false == this.characterAnimator.IsPlaying)
        {
            this.characterAnimator.Play("idle", true);
        }
    }

    void OnGUI()
    {
        // Buttons form one 80-pixel column from y = 100: attack at 100, run at 180, damaged at
        // 260, and so on up to enemy bind at 580.
        uint buttonIndex = 100;

        if (GUI.Button(new Rect(0, buttonIndex, BUTTON_SIZE, BUTTON_SIZE), "attack"))
        {
            this.Play("attack1");
        }
        buttonIndex += BUTTON_SIZE;
        if (GUI.Button(new Rect(0, buttonIndex, BUTTON_SIZE, BUTTON_SIZE), "run"))
        {
            this.Play("run");
        }
        buttonIndex += BUTTON_SIZE;
        if (GUI.Button(new Rect(0, buttonIndex, BUTTON_SIZE, BUTTON_SIZE), "damaged"))
        {
            // Only damaged is played with the fixed damage frame timing.
            this.Play("damaged", true);
        }
        buttonIndex += BUTTON_SIZE;
        if (GUI.Button(new Rect(0, buttonIndex, BUTTON_SIZE, BUTTON_SIZE), "idle"))
        {
            this.Play("idle");
        }
        buttonIndex += BUTTON_SIZE;
        if (GUI.Button(new Rect(0, buttonIndex, BUTTON_SIZE, BUTTON_SIZE), "attack pose"))
        {
            this.Play("attack_pose");
        }
        buttonIndex += BUTTON_SIZE;
        if (GUI.Button(new Rect(0, buttonIndex, BUTTON_SIZE, BUTTON_SIZE), "ally bind"))
        {
            this.SetAnimator();
        }
        buttonIndex += BUTTON_SIZE;
        if (GUI.Button(new Rect(0, buttonIndex, BUTTON_SIZE, BUTTON_SIZE), "enemy bind"))
        {
            this.SetEnemyAnimator();
        }
    }

    private void SetAnimator()
    {
        // If no object named character exists, enemy becomes null and the animator bound earlier
        // stays in use.
        this.enemy = GameObject.Find("character");
        if (enemy != null)
        {
            this.characterAnimator = enemy.gameObject.transform.Find("Base").transform.Find("Body").GetComponent<UISpriteAnimator>();
        }
    }

    private void SetEnemyAnimator()
    {
        this.enemy = GameObject.Find("enemy");
        if (enemy != null)
        {
            this.characterAnimator = enemy.gameObject.transform.Find("Base").transform.Find("Body").GetComponent<UISpriteAnimator>();
        }
    }

    /// <summary>
    /// Duration を有効にする
    /// </summary>
    private void SetDuration(string animationName, bool isDamageAnimation = false)
    {
        // Only the first animation with the given name is changed, and every frame of it gets a
        // new _duration: the converted value or the fixed damage value.
        foreach (UISpriteAnimator.Animation animation in this.characterAnimator.animations)
        {
            if (animation.name == animationName)
            {
                foreach (UISpriteAnimator.AnimationFrame frame in animation.frames)
                {
                    if (false == isDamageAnimation)
                    {
                        // NOTE: durationはミリ秒なので秒に変換
                        frame._duration = frame.duration / 1000;
                    }
                    else
                    {
                        // NOTE: 被ダメは一律 0.07固定だと言われたのでハードコーディング
                        frame._duration = 0.07f;
                    }
                }
                break;
            }
        }
    }

    /// <summary>
    /// Durations are rewritten on every play, then the animation loops.
    /// </summary>
    private void Play(string animationName, bool isDamageAnimation = false)
    {
        this.SetDuration(animationName, isDamageAnimation);
        this.characterAnimator.Play(animationName, true);
    }

    private bool IsValidAnimator()
    {
        bool result = true;
        if(null == this.characterAnimator)
        {
            result = false;
        }

        return result;
    }
}
