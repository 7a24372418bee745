using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Calvabex.GemRush {

    /// <summary>
    /// Leads the player through GameState.StartTutorialGame one order at a time; GameView lets
    /// through only the order of the current step. AdvanceTutorial steps are read and continued.
    /// </summary>
    public class Tutorial : MonoBehaviour {

        /// <summary>
        /// One step a line: the order expected (its OrderType and args), '|', the instruction.
        /// </summary>
        public TextAsset steps;
        public Hideable window;
        public TMP_Text instruction;
        // Shown on AdvanceTutorial steps.
        public GameObject continueButton;

        public List<Order> requiredOrders = new List<Order>();
        public int currentStep;
        readonly List<string> instructions = new List<string>();

        public void Begin() {
            requiredOrders.Clear();
            instructions.Clear();
            foreach (string line in steps.text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)) {
                string[] parts = line.Split(new[] { '|' }, 2);
                string[] words = parts[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var type = (OrderType)Enum.Parse(typeof(OrderType), words[0]);
                requiredOrders.Add(new Order(type, words.Skip(1).Select(int.Parse).ToArray()));
                instructions.Add(Gems.SubSprites(parts[1].Trim()));
            }
            currentStep = 0;
            window.Show();
            ShowStep();
        }

        public void Suspend() {
            window.Hide();
        }

        public bool TutorialIsOver() {
            return currentStep >= requiredOrders.Count;
        }

        /// <summary>
        /// Once the tutorial is over the game goes on freely.
        /// </summary>
        public bool OrderAllowed(Order order) {
            return TutorialIsOver() || order == requiredOrders[currentStep];
        }

        public void AdvanceWithOrder(Order order) {
            if (TutorialIsOver()) return;
            currentStep++;
            if (TutorialIsOver()) {
                window.Hide();
            } else {
                ShowStep();
            }
        }

        public OrderType ExpectedOrderType() {
            return requiredOrders[currentStep].type;
        }

        /// <summary>
        /// The Continue button of a reading step.
        /// </summary>
        public void Continue() {
            GameView.one.TryOrder(new Order(OrderType.AdvanceTutorial));
        }

        void ShowStep() {
            instruction.text = instructions[currentStep];
            continueButton.SetActive(ExpectedOrderType() == OrderType.AdvanceTutorial);
        }
    }
}
