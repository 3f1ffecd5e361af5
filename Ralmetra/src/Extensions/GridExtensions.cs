/*
 * Attaches an orientation-based padding behavior to a grid. The grid gets a uniform 20 under
 * PhoneValue, with wider sides in landscape than in portrait.
 */
using System;
using Ralmetra.Controls.Behavior.BasedOnOrientation;
using Microsoft.Maui;

namespace Ralmetra.Extensions
{
    public static class GridExtensions
    {
        public static void AddAdaptivePaddingBehaviorForKindleConfiguration(this Grid grid)
        {
            if (grid == null)
                throw new ArgumentNullException(nameof(grid));

            // Thickness(34, 40) gives 34 left and right and 40 top and bottom; landscape widens
            // only the sides, to 52.
            grid.Behaviors.Add(new AdaptivePaddingBehavior
            {
                PhoneValue = new Thickness(20.0),
                OnPortraitValue = new Thickness(34.0, 40.0),
                OnLandscapeValue = new Thickness(52.0, 40.0)
            });
        }
    }
}
