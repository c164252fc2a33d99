/*
 * Sets up the reward icon shown in a service mail reward popup. Initialize hides every sprite when
 * there is no reward, shows the character texture for CHARACTER rewards and the item icon for any
 * other type. Each of those last two branches also moves both backgrounds to a fixed vertical
 * offset. PlayMotionGetItem plays the get animation after the given delay.
 */
using UnityEngine;

public class ServiceMailRewardIcon : MonoBehaviour
{


    /// <summary>
    /// Backgrounds whose pixelOffset.y is set per layout: 130 and 130 for item icons, 160 and 150
    /// for character icons.
    /// </summary>
    public UIStretchEx contentsBackground = null;
    public UIStretchEx iconBackground = null;
    public GameObject iconSprite = null;
    public GameObject iconBgSprite = null;
    public GameObject iconLabelSprite = null;
    public GameObject unitIconSprite = null;
    public GameObject unitIconBgSprite = null;
    public HOTMotionSeq motionGet = null;
    
	
	
    public void Initialize(SG2.UserRewardData reward)
    {
        // A null reward hides all five sprite objects and leaves the background offsets unchanged.
        if (reward == null)
        {
            InitializeNothing();
            return;
        }
        
        if ((SG2.UserReward.UserRewardType)reward.type != SG2.UserReward.UserRewardType.CHARACTER)
        {
            InitializeIcon(reward);
        }
        else
        {
            InitializeUnitIcon(reward);
        }
    }
    public void PlayMotionGetItem(float delay)
    {
        motionGet.Play(delay);
    }

    //
    // Privates.
    //
    private void InitializeNothing()
    {
        iconSprite.SetActive(false);
        iconBgSprite.SetActive(false);
        iconLabelSprite.SetActive(false);
        unitIconSprite.SetActive(false);
        unitIconBgSprite.SetActive(false);
    }
    private void InitializeIcon(SG2.UserRewardData reward)
    {
        contentsBackground.pixelOffset.y = 130;
        iconBackground.pixelOffset.y = 130;
        iconSprite.SetActive(true);
        iconBgSprite.SetActive(true);
        iconLabelSprite.SetActive(true);
        unitIconSprite.SetActive(false);
        unitIconBgSprite.SetActive(false);
        // The sprite name comes from UserRewardFormatUtils, and MakePixelPerfect then resizes the
        // sprite to its native size.
        UISprite icon = iconSprite.GetComponent<UISprite>();
        if (icon != null)
        {
            icon.spriteName = UserRewardFormatUtils.GetIconSpriteName(reward);
            icon.MakePixelPerfect();
        }
    }
    private void InitializeUnitIcon(SG2.UserRewardData reward)
    {
        contentsBackground.pixelOffset.y = 160;
        iconBackground.pixelOffset.y = 150;
        iconSprite.SetActive(false);
        iconBgSprite.SetActive(false);
        iconLabelSprite.SetActive(false);
        unitIconSprite.SetActive(true);
        unitIconBgSprite.SetActive(true);
        
        CharacterSDTexture unitIcon = unitIconSprite.GetComponent<CharacterSDTexture>();
        if (unitIcon != null)
        {
            // Loading is asynchronous. On success, the texture's x and y scale are rounded to
            // whole numbers (1.4 becomes 1, 2.6 becomes 3) and z is left as is; on failure nothing
            // changes.
            unitIcon.Load(reward.characterId, false, false,
                (ResourceUITexture t, bool success) => {

                        if (success == false) // Load character sd texture failed.
                        {
                            return;
                        }

                        if (t != null)
                        {
                            // Scale-round.
                            float x = Mathf.Round(t.transform.localScale.x);
                            float y = Mathf.Round(t.transform.localScale.y);
                            float z = t.transform.localScale.z;
                            t.transform.localScale = new Vector3(x, y, z);
                        }
                    });
        }
    }
}
