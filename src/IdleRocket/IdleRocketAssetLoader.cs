/*
 * Subclasses Melnovia.AssetBundleLoader without adding or changing any member.
 */
using UnityEngine;

namespace IdleRocket
{
	public class IdleRocketAssetLoader : Melnovia.AssetBundleLoader
    {
    }
}
