using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    /// <summary>
    /// The type of the root's list popup, which nothing fills.
    /// </summary>
    public class ListViewContext : Context
    {
    }
}
