namespace IdleRocket
{
    using Melnovia;

    /// <summary>
    /// The game's main component: the framework's boot state machine with the game model and the main
    /// screen's root context.
    /// </summary>
    public class IdleRocketMain : MelnoviaMain<IdleRocketSave>
    {
        public override void OnInitGameModel()
        {
            this.Game = new IdleRocketGame();
        }

        public override void OnInitGameContext()
        {
            this.GameContext = new IdleRocketGameContext((IdleRocketGame)this.Game);
        }

        public override void ShowInfoPopup(InfoTypes type, string a = null, string b = null)
        {
            ((IdleRocketGameContext)this.GameContext).InfoPopup.Show(type, a, b);
        }
    }
}
