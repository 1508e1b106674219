/*
 * A component whose productIDs string, editable in the Inspector, defaults to a single product id.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SelvaLin
{
    public class HyperPurchasing : MonoBehaviour
    {
        public string productIDs = "midnightsnack";
    }
}
