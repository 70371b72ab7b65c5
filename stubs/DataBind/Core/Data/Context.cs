// Stands in for Data Bind for Unity (1.0.x API): Slash.Unity.DataBind.Core.Data.Context.
namespace Slash.Unity.DataBind.Core.Data
{
    using Slash.Unity.DataBind.Core.Utils;

    /// <summary>
    ///   Base of the data contexts. Its values are found by path, as a binding finds them.
    /// </summary>
    public class Context
    {
        /// <summary>
        ///   Value at a dotted path ("RocketHUD.UpgradeableComponents.0.Level"), unwrapped from its Property.
        /// </summary>
        public object GetValue(string path)
        {
            return ReflectionUtils.GetValue(this, path);
        }

        /// <summary>
        ///   Calls the method at a dotted path ("RocketHUD.UpgradeableComponents.0.OnUpgrade") with the
        ///   arguments converted to its parameter types, as a command would.
        /// </summary>
        public object InvokeMethod(string path, params string[] args)
        {
            return ReflectionUtils.InvokeMethod(this, path, args);
        }
    }
}
