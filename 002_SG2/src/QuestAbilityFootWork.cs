/*
 * Footwork ability: plays the base boot effect, makes the ally dodge, then calls the optional
 * callback at once.
 */
using UnityEngine;
using SG2;

public class QuestAbilityFootWork : QuestAbility
{
	public QuestAbilityFootWork()
	{
	}

    public override void Active(QuestAbilityParam param, QuestAbility.ActiveCallBack call_back)
    {
        base.Active(param, null);

        _ally.DodgeAnimation();

        if (call_back != null)
        {
            call_back();
        }
    }

}
