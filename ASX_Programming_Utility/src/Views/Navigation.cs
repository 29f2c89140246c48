using System;
using ASX_Programming_Utility.Controls;

namespace ASX_Programming_Utility.Views
{
    /// <summary>
    /// The main window's TransitionControl map. MainViewModel moves between most pairs of pages
    /// (a connect, a disconnect or a reload leads from any page), so every pair has an entry: a
    /// slide to the left when moving on in page order, to the right when going back.
    /// </summary>
    public static class Navigation
    {
        public static NavigationMap Map { get; } = Build();

        private static NavigationMap Build()
        {
            var map = new NavigationMap();
            foreach (Page from in Enum.GetValues(typeof(Page)))
            {
                var transitions = new TransitionMap();
                foreach (Page to in Enum.GetValues(typeof(Page)))
                {
                    transitions[to] = new Transition
                    {
                        Animation = TransitionAnimation.Slide,
                        Direction = to < from ? TransitionDirection.Right : TransitionDirection.Left
                    };
                }
                map[from] = transitions;
            }
            return map;
        }
    }
}
