using System;
using System.Linq;

namespace Calvabex.GemRush {

    public partial class GameState {

        const int tutorialSeed = 7;
        // From the top of the stack: the start room, then the first room built.
        static readonly string[] tutorialTiles = { "Mine Shaft", "Workshop" };
        // From the top of the draw pile: Fire Ruby's hand, Obsidian's hand (five, with
        // Preservation), then the Workshop's draw for each.
        static readonly int[] tutorialCards = { 58, 0, 1, 16, 17, 18, 2, 59, 24, 3, 19 };

        /// <summary>
        /// The game Tutorial's steps are written for, the same every time: Fire Ruby
        /// (Caffeination) and Obsidian (Preservation) in Rush, the Mine Shaft to start with the
        /// Workshop next, and the hands stacked on a draw pile shuffled from a fixed seed.
        /// </summary>
        public void StartTutorialGame() {
            rand = new SysIRand(new Random(tutorialSeed));
            overrideRng = rand;
            // Set-up waits at its first draw until the piles are stacked.
            authoritative = false;
            DoOrder(Order.NewGame(GameMode.Rush, new[] { Gem.FireRuby, Gem.Obsidian }, (int)GameSetupFlags.SkillModeCustom));
            DoOrder(Order.SetPlayerSkill(0, Skill.Caffeination));
            DoOrder(Order.SetPlayerSkill(1, Skill.Preservation));
            gemDraw.Shuffle(rand);
            // Draws read both piles from the end, so the first listed goes last.
            foreach (int id in tutorialCards.Reverse()) {
                Card card = gemDraw.First(c => c.id == id);
                gemDraw.Remove(card);
                gemDraw.Add(card);
            }
            foreach (string name in tutorialTiles.Reverse()) {
                RoomTile tile = tileStack.First(t => t.name == name);
                tileStack.Remove(tile);
                tileStack.Add(tile);
            }
            authoritative = true;
            AutoAdvance();
        }
    }
}
