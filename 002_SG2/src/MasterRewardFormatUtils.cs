/// <summary>
/// Turns a reward record into a sprite name and a localized text, both chosen by reward.type. A
/// null reward, type 0 or an unlisted type gives null from either method. GetSpriteName has no case
/// for type 3, so it returns null there.
/// </summary>
public class MasterRewardFormatUtils {
    protected const uint COINS_LARGE_THRESHOLD = 5000;
    protected const uint COINS_MEDIUM_THRESHOLD = 1000;

    public static string GetSpriteName( SG2.MasterRewardData reward ) {
        // early out
        if( reward == null || reward.type == 0 ) {
            return null;
        }

        // switch type
        switch( reward.type ) {
        case 1: // 福助
            return "cosmo";
        case 2: // 小判
            // Coins pick one of three sprite sizes; for example 5000 gives tyari_large, 4999
            // tyari_medium and 999 tyari_small.
            if( reward.coins >= COINS_LARGE_THRESHOLD ) {
                return "tyari_large";
            } else if( reward.coins >= COINS_MEDIUM_THRESHOLD ) {
                return "tyari_medium";
            } else {
                return "tyari_small";
            }
        case 4: // 友情ポイント
            return "friendp_silver";
        case 5: // チケット
            // The sprite name ends with the current language, so each language needs its own
            // ticket sprite.
            return "icon_ticket_ML_" + I18nInstance.GetLanguage();
        case 6: // バトル報酬：特殊
            return "icon_badge_on_L";
        }

        return null;
    }

    public static string GetRewardText( string prefix, SG2.MasterRewardData reward ) {
        // early out
        if( reward == null || reward.type == 0 ) {
            return null;
        }

        // The key is prefix, a dot, then a format name, so prefix "x" with type 2 gives
        // "x.coins_format".
        string textKey = prefix + ".";
        object parameter = null;

        // switch type
        switch( reward.type ) {
        case 1: // 福助
            textKey += "stones_format";
            parameter = reward.stones;
            break;
        case 2: // 小判
            textKey += "coins_format";
            parameter = reward.coins;
            break;
        case 3: // キャラクター
            if( reward.characterCount > 1 ) {
                textKey += "characters_format";
            } else {
                textKey += "character_format";
            }
            // Returns null when master data is missing or does not contain reward.characterId.
            if( SG2Instance.Master == null || SG2Instance.Master.Data == null || SG2Instance.Master.Data.characters == null || !SG2Instance.Master.Data.characters.ContainsKey( reward.characterId ) ) {
                return null;
            }
            parameter = SG2Instance.Master.Data.characters[reward.characterId].name.ToString();
            break;
        case 4: // 友情ポイント
            textKey += "friend_points_format";
            parameter = reward.friendPoints;
            break;
        case 5: // チケット
            textKey += "tickets_format";
            parameter = reward.tickets;
            break;
        case 6: // バトル報酬：特殊
            textKey += "hunt_trophies_format";
            parameter = reward.huntTrophies;
            break;
        default:
            return null;
        }

        // set parameter
        object[] parameters;
        // Only type 3 with a count above 1 adds the count, so two characters give the parameters
        // {name, 2}.
        if( reward.type == 3 && reward.characterCount > 1 ) {
            parameters = new object[]{ parameter, reward.characterCount };
        } else {
            parameters = new object[]{ parameter };
        }

        // return translated text
        return I18nInstance.Translate( textKey, parameters );
    }
}
