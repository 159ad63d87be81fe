/*
 * A row of five star toggle buttons that sets a rating from 1 to 5. A click fills every star up to
 * the clicked one, stores its position as Rating, and raises RatingChanged with the click's event
 * arguments.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EvriNia.Activities
{
    /// <summary>
    /// Five stars to give a rating from 1 to 5; RatingChanged is raised on each choice.
    /// </summary>
    public class RatingPanel : StackPanel
    {
        public event RoutedEventHandler RatingChanged;

        public RatingPanel()
        {
            Orientation = Orientation.Horizontal;
            for (int i = 1; i <= 5; i++)
            {
                // Tag holds the star's position, 1 to 5, which Star_Click reads back as the
                // rating.
                var star = new ToggleButton { Content = "\u2605", Tag = i };
                star.Click += Star_Click;
                Children.Add(star);
            }
        }

        /// <summary>
        /// Stays 0 until the first click, and no click can bring it back to 0.
        /// </summary>
        public int Rating { get; private set; }

        private void Star_Click(object sender, RoutedEventArgs e)
        {
            Rating = (int)((ToggleButton)sender).Tag;
            // Overrides the button's own toggle. Clicking star 3 checks stars 1–3 and unchecks
            // 4–5, even when star 3 was already checked.
            foreach (ToggleButton star in Children)
                star.IsChecked = (int)star.Tag <= Rating;
            if (RatingChanged != null)
                RatingChanged(this, e);
        }
    }
}
