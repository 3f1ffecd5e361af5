/*
 * Attaches a DroidLongPressedEffect to the native control, or to the container if there is no
 * control. Its long press runs the element's LongPressed long-press command and its tap runs the
 * short-press command. The instance is kept so OnDetached can detach it.
 */
using System;
using Xamarin.Forms.Platform.Android;
using Ralmetra.Controls.Effects;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Renderers.Effects;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Droid.Renderers.Effects
{
    public class LongPressedPlatformEffect : PlatformEffect
    {
        private Option<DroidLongPressedEffect> _nativeEffect;

        protected override void OnAttached()
        {
            // The chosen view is paired with the element. If both Control and Container are null,
            // _nativeEffect stays None and nothing is attached or later detached.
            _nativeEffect = Control
                .SomeNotNull()
                .ValueOr(Container)
                .SomeNotNull()
                .Merge(Element.Some())
                .Map(tuple =>
                {
                    var (view, element) = tuple;

                    var newEffect = new DroidLongPressedEffect(
                        view,
                        Option.Some<Action>(() => LongPressed.ExecuteLongPressCommand(element)),
                        () => LongPressed.ExecuteShortPressCommand(element));

                    newEffect.Attach();

                    return newEffect;
                });
        }

        protected override void OnDetached()
        {
            _nativeEffect.MatchSome(effect => { effect.Detach(); });
        }
    }
}
