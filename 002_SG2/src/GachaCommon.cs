/*
 * Reads the player's gacha history and step-up progress from global user and master data. The
 * step-up helpers all build on GetStepUpCount, which counts completed steps; the remaining count
 * and the next price follow from it and the length of the step list.
 */
using UnityEngine;
using SG2;

public class GachaCommon
{
	public static IUserGachaHistoryData GetGachaHistoryData(uint gachaId)
	{
		var userData = SG2Instance.User.Data;
		// Returns null with a warning when user data, the history map or the entry for gachaId is
		// missing.
		if( userData == null || userData.gachaHistory == null || !userData.gachaHistory.ContainsKey(gachaId))
		{
			Dbg.Warning("gachaHistoryData is null.");
			return null;
		}
		return userData.gachaHistory[gachaId];
	}

	#region StepUp
	static bool IsValidStepUpGachaData(IMasterGachaData masterGachaData) 
	{
		var trueValue = true;
		return masterGachaData != null && masterGachaData.IsStepUpGacha == trueValue;
	}

	public static uint GetNextStepUpPrice(IMasterGachaData masterGachaData, uint gachaId)
	{
		if(IsValidStepUpGachaData(masterGachaData) == false)
		{
			Dbg.Warning("this data is not stepUpGacha.");
			return 0;
		}

		var stepUpCount = GetStepUpCount(gachaId);
		// Once every step is used, the count reaches the list length and the price falls back to
		// 0.
		if(stepUpCount < masterGachaData.stepupInfo.details.Length)
		{
			return masterGachaData.stepupInfo.details[stepUpCount].value.price;
		}
		
		return 0;
	}
	public static uint GetStepUpRemainCount(IMasterGachaData masterGachaData, uint gachaId)
	{
		if(IsValidStepUpGachaData(masterGachaData) == false)
		{
			Dbg.Warning("this data is not stepUpGacha.");
			return 0;
		}

		var stepupInfo = masterGachaData.stepupInfo;
		var maxStepupCount = (uint)stepupInfo.details.Length;
		var stepUpCount = GetStepUpCount(gachaId);

		// Five steps with two done leaves 3.
		return maxStepupCount - stepUpCount;
	}
	
	public static uint GetStepUpCount(uint gachaId)
	{
        var userData = SG2Instance.User.Data;
        if(userData == null || userData.participationGacha == null)
        {
			return 0;
		}

		uint stepUpCount = 0;
		var stepUpInfo = SG2Instance.Master.Data.gachas[gachaId].stepupInfo;
		foreach(var userParticipationGacha in userData.participationGacha)
		{
			if(userParticipationGacha.gachaId == gachaId)
			{
				// nextStep counts from one, so nextStep 3 means two steps done.
				if(0 < userParticipationGacha.nextStep)
				{
					stepUpCount = userParticipationGacha.nextStep - 1;
				} 
				else
				{
					// With nextStep 0 the first matching entry decides: applied counts as all
					// steps done, otherwise none.
					foreach(var data in userData.participationGacha) 
					{
						if(data.gachaId == gachaId) 
						{
							if(data.applied) 
							{
								return (uint)stepUpInfo.details.Length;
							} 
							else 
							{
								return 0;
							}
						}
					}
				}
				return stepUpCount;
			}
		}
		// A gacha with no participation entry counts as fully used.
		return (uint) stepUpInfo.details.Length;
	}

	public static bool CanSpinStepUpGacha(IMasterGachaData masterGachaData, uint gachaId)
	{
		return GetStepUpRemainCount(masterGachaData, gachaId) != 0;
	}
	#endregion
}
