/*
 * Spawns prefabs under a parent while copying a template's local transform, and wraps two ways of
 * toggling active state as extension methods. Both spawners create the clone far from the world
 * origin, reparent it and then copy local scale, position and rotation from trans, or from the
 * prefab when trans is null. InstantiateFarAway also pushes local z out to 100000.
 * SetActiveDownwards goes through NGUITools.SetActive, and SetActiveSelf calls
 * GameObject.SetActive directly.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public static class NGUIUtils
{
    public static GameObject Instantiate(GameObject prefab, Transform parent, Transform trans = null)
    {
        // The clone first appears far from the origin in world space; InitInstance then moves it
        // into its real local place.
        GameObject child = Object.Instantiate(prefab, new Vector3(100000, 100000, 100000), Quaternion.identity) as GameObject;

        if (trans == null)
            trans = prefab.transform;

        return InitInstance(child, parent, trans);
    }

    public static GameObject InitInstance(GameObject go, Transform parent, Transform trans)
    {
        Transform childTrans = go.transform;
        // Assigning Transform.parent keeps the world transform, so the local values are copied
        // only after reparenting; reversing the order would leave them changed by the parent's
        // transform.
        childTrans.parent = parent;
        childTrans.localScale = trans.localScale;
        childTrans.localPosition = trans.localPosition;
        childTrans.localRotation = trans.localRotation;
        return go;
    }

    public static GameObject InstantiateFarAway(GameObject prefab, Transform parent, Transform trans = null)
    {
        GameObject child = Object.Instantiate(prefab, new Vector3(100000, 100000, 100000), Quaternion.identity) as GameObject;

        Transform childTrans = child.transform;
        if (trans == null)
            trans = prefab.transform;

        childTrans.parent = parent;
        childTrans.localScale = trans.localScale;
        Vector3 farTraslation = trans.localPosition;
        // Keeps the template's local x and y but places the child 100000 units along local z.
        farTraslation.z = 100000;
        childTrans.localPosition = farTraslation;
        childTrans.localRotation = trans.localRotation;

        return child;
    }

    public static void SetActiveDownwards(this Transform t, bool state)
    {
        NGUITools.SetActive(t.gameObject, state);
    }

    public static void SetActiveDownwards(this GameObject go, bool state)
    {
        NGUITools.SetActive(go, state);
    }

    public static void SetActiveSelf(this Component c, bool state)
    {
        c.gameObject.SetActive(state);
    }

    public static void SetActiveSelf(this GameObject go, bool state)
    {
        go.SetActive(state);
    }
}
