using Ralmetra.Core.Utils.Client;
using Ralmetra.Events.SignIn;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;

namespace Ralmetra.Handlers
{
    /// <summary>
    /// A successful sign-in commits the form to the system's autofill, so it offers to keep the
    /// login and password the user typed.
    /// </summary>
    public class AutofillHandler : EventsHubHandler<AppLoginEvents.AppLoginSuccessful>
    {
        public AutofillHandler() : base(SchedulerKind.UiScheduler)
        {
        }

        protected override void Handle(AppLoginEvents.AppLoginSuccessful @event)
        {
            IoCContainer.Instance.Resolve<IAutofillManager>().Commit();
        }
    }
}
