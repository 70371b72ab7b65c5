/*
 * A MonoBehaviour type with no members of its own.
 */
using UnityEngine;

namespace Melnovia
{
    public class AssetBundleLoader : MonoBehaviour
    {
    }
}
