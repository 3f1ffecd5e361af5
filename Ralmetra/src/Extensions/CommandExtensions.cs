using System.Windows.Input;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Platform;

namespace Ralmetra.Extensions
{
    public static class CommandExtensions
    {
        /// <summary>
        /// Runs the command with the parameter, as a long press does: the device confirms it with
        /// its haptic feedback first. A missing command, or one that cannot run now, does nothing.
        /// </summary>
        public static void ExecuteWithHapticFeedback(this ICommand command, object parameter)
        {
            if (command == null || !command.CanExecute(parameter))
            {
                return;
            }

            IoCContainer.Instance.Resolve<IHapticFeedbackService>().PerformLongPressFeedback();
            command.Execute(parameter);
        }
    }
}
