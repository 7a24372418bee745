/*
 * Specializes ShortBot for Plan without adding any behaviour.
 */
namespace Calvabex.GemRush.AI
{
    public class EasyBot : ShortBot<Plan>
    {
        /// <summary>
        /// drawTrials defaults to 20.
        /// </summary>
        public EasyBot(IRand rand, int drawTrials = 20) :
            base(rand, drawTrials)
        {
        }
    }
}
