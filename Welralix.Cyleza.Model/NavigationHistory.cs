/*
 * Keeps a back/forward list of selections with a cursor over it. AddJump puts a new selection
 * right after the cursor and drops everything ahead of it, while Back and Forward only move the
 * cursor within bounds. Back, Forward and every successful AddJump raise Navigate with a copy of
 * the selection then current. currentIndex is -1 only while the list is empty.
 */
using System;
using System.Collections.Generic;

namespace Welralix.Cyleza.Model
{
    public class NavigationHistory
    {
        private List<Selection> steps;
        private int currentIndex;

        public NavigationHistory()
        {
            steps = new List<Selection>();
            currentIndex = -1;
        }

        public bool AddJump(Selection ids)
        {
            if (ids.Equals(GetCurrent()))
                return false;
            // Example: steps [A, B, C] with the cursor on A. Adding D inserts it at 1, giving [A,
            // D, B, C]; then B and C are removed, leaving [A, D] with the cursor on D.
            steps.Insert(currentIndex += 1, ids);
            // Обнуляем все шаги после того, как перейдем в новое состояние
            steps.RemoveRange(currentIndex + 1, steps.Count - currentIndex - 1);
            OnNavigate(NavigationAction.AddJump);
            return true;
        }

        public Selection GetCurrent()
        {
            if (currentIndex < 0)
                return null;
            return steps[currentIndex].Clone();
        }
        public void Back()
        {
            // The event fires even when the cursor is already at the first step and nothing moved.
            if (currentIndex > 0)
                currentIndex--;
            OnNavigate(NavigationAction.Back);
        }

        public void Forward()
        {
            if (currentIndex < steps.Count - 1)
                currentIndex++;
            OnNavigate(NavigationAction.Forward);
        }

        public bool CanMoveBack()
        {
            return currentIndex > 0;
        }

        public bool CanMoveForward()
        {
            return currentIndex < steps.Count - 1;
        }

        protected void OnNavigate(NavigationAction action)
        {
            if (Navigate != null)
                Navigate(this, new NavigationEventArgs(GetCurrent(), action));
        }

        public event NavigationEventHandler Navigate;

        public override string ToString()
        {
            var str = "{";
            foreach(var step in steps)
                str += step + ", ";
            return str.TrimEnd(' ', ',') + "}";
        }

    }
}
