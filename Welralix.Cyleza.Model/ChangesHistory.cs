/*
 * Keeps back and forward navigation history as a list of steps, each with a matching Change, and a
 * cursor on the latest step. AddBeginJump opens a step and AddCommitJump then sets where it ended,
 * so the begin call must come first. Back returns a step's starting selection and moves the cursor
 * back. Forward moves it ahead and returns that step's ending selection.
 */
using System;
using System.Collections.Generic;

namespace Welralix.Cyleza.Model
{
    public class ChangesHistory
    {
        /// <summary>
        /// Each step holds two selections: [0] where the jump started and [1] where it ended.
        /// </summary>
        private List<List<Selection>> steps;
        private List<Change> changes;
        /// <summary>
        /// -1 means the cursor is before the first step.
        /// </summary>
        private int currentIndex;


        public Change CurrentChange {
            get {
                if (currentIndex == -1 || currentIndex >= changes.Count)
                    return Change.Empty;
                else
                    return changes[currentIndex];
            }
        }


        public ChangesHistory()
        {
            steps = new List<List<Selection>>();
            changes = new List<Change>();
            currentIndex = -1;
        }

        public void AddBeginJump(Selection ids, Change change)
        {
            List<Selection> ss = new List<Selection>(2);
            ss.Add(ids);
            // Both slots start as the same selection until AddCommitJump replaces the second one.
            ss.Add(ids);

            steps.Insert(currentIndex = currentIndex + 1, ss);
            // Forward history after the new step is dropped. For example, with steps A, B, C and
            // the cursor at 0, the new step goes in at 1 and B and C are removed.
            steps.RemoveRange(currentIndex + 1, steps.Count - currentIndex - 1);

            changes.Insert(currentIndex, change);
            changes.RemoveRange(currentIndex + 1, changes.Count - currentIndex - 1);
        }

        public void AddCommitJump(Selection ids)
        {
            List<Selection> ss = steps[currentIndex];
            ss[1] = ids; // replace second element for current step by newly edited
        }

        public Selection Back()
        {
            if (currentIndex == -1)
                return new Selection();

            List<Selection> ss = steps[currentIndex];

            currentIndex--;

            return ss[0]; // select previous selection
        }

        public Selection Forward()
        {
            if (steps.Count == 0)
                return new Selection();

            // On the last step the cursor stays put, so that step's end selection is returned
            // again.
            if (currentIndex < steps.Count - 1)
                currentIndex++;

            List<Selection> ss = steps[currentIndex];

            return ss[1]; // select next selection
        }
    }
}
