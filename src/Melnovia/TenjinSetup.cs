using UnityEngine;

namespace Melnovia
{
    /// <summary>
    /// Install attribution. No attribution service is present, so it does nothing.
    /// </summary>
    public class TenjinSetup : MonoBehaviour
    {
    }
}
