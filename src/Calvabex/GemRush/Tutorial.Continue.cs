namespace Calvabex.GemRush {

    public partial class Tutorial {

        /// <summary>
        /// The Continue button of a reading step.
        /// </summary>
        public void Continue() {
            GameView.one.TryOrder(new Order(OrderType.AdvanceTutorial));
        }
    }
}
