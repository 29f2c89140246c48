/*
 * Holds optional transition settings, where each member is nullable so it can be left unset.
 * TransitionMap maps a key to a Transition, and NavigationMap maps a key to a whole TransitionMap.
 */
using System;

namespace ASX_Programming_Utility.Controls
{
    public struct Transition
    {
        public TransitionAnimation? Animation { get; set; }
        public TransitionDirection? Direction { get; set; }
        public TransitionEase? Easing { get; set; }
        public TimeSpan? Duration {  get; set; }
        public bool? Linked { get; set; }
    }

    public class TransitionMap : System.Collections.Generic.Dictionary<object, Transition> { }

    public class NavigationMap : System.Collections.Generic.Dictionary<object, TransitionMap> { }
}
