/*
 * Prepares the EditText inside a Material TextInputLayout for Android autofill, according to the
 * AutofillEffect attached to the same element. On attach it finds that effect and resolves
 * IAutofillManager. It does nothing more unless autofill is both supported and enabled. Otherwise
 * it sets hints and autofill importance by content type, then asks the manager to request autofill
 * for the layout. On detach, when autofill is supported, it resets the field to Auto importance
 * and clears its hints.
 */
using System;
using Android.Widget;
using Google.Android.Material.TextField;
using Ralmetra.Controls.Effects;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Optional;
using Optional.Collections;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers.Effects
{
    public class AutofillPlatformEffect : PlatformEffect
    {
        /// <summary>
        /// Set only in OnAttached, when an AutofillEffect exists and the control is a
        /// TextInputLayout; OnDetached uses the instance resolved there.
        /// </summary>
        private IAutofillManager _autofillManager;

        protected override void OnAttached()
        {
            // Only the first AutofillEffect in the element's effects is used; with none, attaching
            // changes nothing.
            var autofillEffect = Element.Effects
                .FirstOrNone(e => e is AutofillEffect)
                .Map(e => (AutofillEffect)e);

            autofillEffect.MatchSome(effect =>
            {
                (Control as TextInputLayout)
                    .SomeNotNull()
                    .MatchSome(textInputLayout =>
                    {
                        _autofillManager = IoCContainer.Instance.Resolve<IAutofillManager>();

                        // If either check fails, the field is left untouched and no autofill
                        // request is made.
                        if (!_autofillManager.IsAutofillSupported() || !_autofillManager.IsAutofillEnabled())
                        {
                            return;
                        }

                        var editText = textInputLayout.EditText;

                        switch (effect.Type)
                        {
                            case AutofillContentType.Username:
                                editText.SetAutofillHints(new[] { "username" });
                                editText.ImportantForAutofill = global::Android.Views.ImportantForAutofill.Yes;
                                break;

                            case AutofillContentType.Password:
                                editText.SetAutofillHints(new[] { "password" });
                                editText.ImportantForAutofill = global::Android.Views.ImportantForAutofill.Yes;
                                break;

                            // Other clears any hints and opts the field out, so the system does
                            // not offer autofill for it.
                            case AutofillContentType.Other:
                                editText.SetAutofillHints(null);
                                editText.ImportantForAutofill = global::Android.Views.ImportantForAutofill.No;
                                break;

                            // None asks for no autofill: the field keeps its hints and nothing is
                            // requested.
                            case AutofillContentType.None:
                                return;

                            default:
                                // A content type not listed above throws rather than being
                                // silently ignored.
                                throw new InvalidOperationException($"Unknown autofill content type: {effect.Type}");
                        }

                        // Reached only for Username, Password and Other, because None returns
                        // before the switch ends.
                        _autofillManager.TryRequestAutofill(textInputLayout);
                    });
            });
        }

        protected override void OnDetached()
        {
            (Control as TextInputLayout)
                .SomeNotNull()
                .MatchSome(textInputLayout =>
                {
                    if (!_autofillManager.IsAutofillSupported())
                    {
                        return;
                    }

                    var editText = textInputLayout.EditText;

                    // Auto hands the decision back to the system. Unlike attach, this reset runs
                    // whenever autofill is supported, even if it is disabled.
                    editText.ImportantForAutofill = global::Android.Views.ImportantForAutofill.Auto;
                    editText.SetAutofillHints(null);
                });
        }
    }
}
