/*
 * Lets callers read or replace an item source held as a non-generic IEnumerable.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls;

public interface ICollectionView
{
    IEnumerable ItemsSource { get; set; }
}
