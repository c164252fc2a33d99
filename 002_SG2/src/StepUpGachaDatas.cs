/*
 * Holds step-up gacha master data per gacha ID and maps each banner resource ID to a step. A
 * banner then resolves to the pickup characters of that step by matching the step against the keys
 * of pickupCharacters.
 */
using System.Collections.Generic;
using UnityEngine;
using SG2;


public class StepUpGachaDatas{

		private Dictionary< uint , MasterGachaData> gachaDatas = new Dictionary< uint , MasterGachaData>(); 
		private Dictionary< uint , Dictionary< string , uint > > bannerResouceIDs = new Dictionary< uint , Dictionary< string , uint > >(); 

		public StepUpGachaDatas(){}

		public void AddStepUpGachaData( uint gachaID , MasterGachaData gachaData){

				// The first data added for an ID is kept, and later additions for it are ignored.
				if( !gachaDatas.ContainsKey(gachaID) )
						gachaDatas.Add( gachaID , gachaData);
		}

		public void AddBannerResouceID( uint gachaID , string resouceID , uint step ){

				if( !bannerResouceIDs.ContainsKey(gachaID) ){
	
						Dictionary< string , uint > idSets = new Dictionary<string, uint>();
						idSets.Add( resouceID , step);
						bannerResouceIDs.Add( gachaID , idSets);
				
				}else{

						// Dictionary.Add throws if the same resource ID is added twice for one
						// gacha.
						bannerResouceIDs[ gachaID ].Add( resouceID , step);
				}
		}

		public MasterPickupGachaCharacterData[] GetBannerPickupCharacters( uint gachaID , string resouceId ){

				// Both indexers throw KeyNotFoundException when the gacha or resource ID was never
				// added. When no pickup key matches, null is returned.
				uint step = bannerResouceIDs[ gachaID ][ resouceId ];
				foreach( MasterPickupGachaCharacterDataMap pickup in gachaDatas[ gachaID ].pickupCharacters ){
						if( pickup.key == step )
								return pickup.value;
				}
				return null;
		}

		public int GetBannerPickupCharactersIndex( uint gachaId , string resouceId ){

				uint step = bannerResouceIDs[ gachaId ][ resouceId ];
				int index = 0;
				foreach( MasterPickupGachaCharacterDataMap pickup in gachaDatas[ gachaId ].pickupCharacters ){
						if( pickup.key == step )
								return index;
						index++;
				}
				// With no matching key the index falls back to 0.
				return 0;
		}

}
