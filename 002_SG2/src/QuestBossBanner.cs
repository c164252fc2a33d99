/*
 * A boss banner that keeps every QuestStartBanner behaviour unchanged.
 */
using UnityEngine;

public class QuestBossBanner : QuestStartBanner
{

}
