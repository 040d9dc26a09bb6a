/*
 * Stop ends the VLC preview. The drag handlers set Flag while the user holds the slider, so
 * positions the player reports leave the thumb alone.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace QuaviZo.sources
{
    /// <summary>
    /// The property page of a video item, with its preview.
    /// </summary>
    public partial class PropertiesSEILVideo1 : PropertiesSEILVideo
    {
        public PropertiesSEILVideo1()
        {
            InitializeComponent();
        }

        private void clickStop(object sender, RoutedEventArgs e)
        {
            closeVLC();
        }

        private void dragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            curPosition.Flag = 1;
        }

        private void dragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            curPosition.Flag = 0;
            // When the drag ends, the slider value becomes the current position in milliseconds.
            // For example, 12500.7 truncates to 12500.
            curPosition.TC = (int)positionSlider.Value;
        }
    }
}
