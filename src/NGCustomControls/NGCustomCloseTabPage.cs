/*
 * Builds a tab header in code from a thin gray bar, a caption and a small close button, and turns
 * a click on that button into the bubbling CloseTabRequested routed event. The caption shows a
 * fixed prefix before the text given to UpdateHeaderText, while DisplayValue keeps that text
 * alone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace NGCustomControls
{
    /// <summary>
    /// A tab page whose header holds a separator, its caption (with an optional prefix) and a
    /// close button. The close button raises CloseTabRequestedEvent with the tab's GUID text as
    /// its source.
    /// </summary>
    public class NGCustomCloseTabPage : TabItem
    {
        /// <summary>
        /// Bubbles up from the tab so a containing control can handle the close. The handler
        /// identifies the tab by the GUID string set as the event's source.
        /// </summary>
        public static readonly RoutedEvent CloseTabRequestedEvent = EventManager.RegisterRoutedEvent(
            "CloseTabRequested", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NGCustomCloseTabPage));

        private readonly TextBlock _Caption = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 4, 0) };
        private readonly Button _CloseButton = new Button { Content = "r", FontFamily = new FontFamily("Marlett"), FontSize = 9, Padding = new Thickness(1), VerticalAlignment = VerticalAlignment.Center, ToolTip = "Close" };
        private readonly string _Prefix;

        public Guid TabGUID { get; set; }

        /// <summary>The caption without its prefix.</summary>
        public string DisplayValue { get; private set; }

        public NGCustomCloseTabPage(string caption)
            : this(caption, "")
        {
        }

        public NGCustomCloseTabPage(string caption, string prefix)
        {
            // A null prefix is stored as empty.
            _Prefix = prefix ?? "";
            StackPanel header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(new Rectangle { Width = 1, Height = 14, Fill = Brushes.Gray, VerticalAlignment = VerticalAlignment.Center });
            header.Children.Add(_Caption);
            header.Children.Add(_CloseButton);
            Header = header;
            // TabGUID is read at click time, not at construction, so a GUID set after the
            // constructor is the one that is sent.
            _CloseButton.Click += (s, e) => RaiseEvent(new RoutedEventArgs(CloseTabRequestedEvent, TabGUID.ToString()));
            UpdateHeaderText(caption);
        }

        public void UpdateHeaderText(string caption)
        {
            DisplayValue = caption;
            _Caption.Text = _Prefix + caption;
        }

        public void HideCloseButton()
        {
            // Collapsed removes the button's space from the header as well as hiding it.
            _CloseButton.Visibility = Visibility.Collapsed;
        }
    }
}
