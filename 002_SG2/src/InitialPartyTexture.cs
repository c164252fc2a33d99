/*
 * Loads a character's initial party selection image from a path built from its id; for example, id
 * 12 gives characters/12/select2.png.
 */
using UnityEngine;

public class InitialPartyTexture : ResourceUITexture {
    public static string GetResourceId(uint characterId) {
        return string.Format("characters/{0}/select2.png", characterId);
    }

    public void Load(SG2.UserCharacterProxy character, bool colored, bool asyncRead, OnDidLoadHandler complete) {
        Load(GetResourceId(character.characterId), colored, asyncRead, complete);
    }
}
