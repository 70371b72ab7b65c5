/*
 * Subclasses Melnovia's MoneyStringFormatter; its Awake only calls the base Awake.
 */
using Melnovia;

namespace IdleRocket
{
	public class RocketMoneyStringFormatter : MoneyStringFormatter
    {
        protected override void Awake()
        {
            base.Awake();
        }
    }
}
