/*
 * Two child-animation contracts: one exposes prepare and animate streams that carry no data
 * (Unit), and the other offers matching prepare and animate calls.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;

namespace Ralmetra.Controls;

public interface IChildrenAnimator
{ 
    IObservable<Unit> AnimateRequestStream { get; }
    IObservable<Unit> PrepareForAnimationStream { get; }
}

public interface IChildrenAnimatorController
{
    void PrepareChildrenForAnimation();
    void AnimateChildren();
}
