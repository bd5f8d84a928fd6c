using System.Windows;

namespace NGSolutionGlobals
{
    /// <summary>
    /// Carries a global action (and its data) up the element tree to the tab controller.
    /// </summary>
    public class NGGlobalActionsRoutedEventArgs : RoutedEventArgs
    {
        public GlobalEnumerations.GlobalActions ConfigMenuAction { get; set; }
        public object DataObject { get; set; }
    }

    public static class NGGlobalActionsRoutedEvents
    {
        public static readonly RoutedEvent NGActionRoutedEvent = EventManager.RegisterRoutedEvent(
            "NGActionRouted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NGGlobalActionsRoutedEvents));
    }
}
