using System;


namespace Welralix.Cyleza.Model
{
    /// <summary>
    /// Аргументы события NavigationHistory.Navigate.
    /// Хранит в себе текущий шаг навигации на момент вызова события и действие, которое вызвало событие.
    /// </summary>
    public class NavigationEventArgs : EventArgs
    {
        public NavigationAction Action
        {
            get { return action; }
        }

        public Selection Step
        {
            get { return step; }
        }
        private Selection step;
        private NavigationAction action;
        public NavigationEventArgs(Selection step, NavigationAction action)
            : base()
        {
            this.step = step;
            this.action = action;
        }
    }
}
