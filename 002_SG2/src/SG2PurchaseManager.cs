/*
 * Gives SG2.PurchaseManager a global class name with no added behavior.
 */
using UnityEngine;

public class SG2PurchaseManager : SG2.PurchaseManager {
}
