/*
 * Click handler signature following the standard sender and EventArgs event pattern.
 */
using System;

namespace Ralmetra.Controls
{
    public delegate void ButtonOnClick(object sender, EventArgs e);
}
