/*
 * Exercises InfoPanel's constructor overloads and behaviour. Priority and kind are kept as given,
 * and a null canShow delegate is rejected. CanShow runs the supplied delegate and returns its
 * result. Executing Command pushes the configured PanelAction onto CommandRequest, and setting
 * InProgress raises a change seen through ObservePropertyWithValue. Stream assertions subscribe
 * before the triggering call and use the provider's Immediate scheduler.
 */
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dashboard.Panels;
using Ralmetra.Events.Dashboard;
using Moq;
using NUnit.Framework;
using System;
using System.Reactive.Linq;

namespace Ralmetra.Tests.Dashboard.Panels
{
    [TestFixture]
    public class InfoPanelTests
    {
        /// <summary>
        /// Shared provider whose Immediate scheduler is passed to ObserveOn and SubscribeOn in the
        /// stream tests.
        /// </summary>
        private readonly IScheduleProvider _schedule = ImmediateScheduleProvider.Instance;

        [Test]
        public void InfoPanel_Initializes_Priority_And_Kind()
        {
            // Outside a Moq setup, It.IsAny<PanelAction>() just returns default(PanelAction), so
            // here it only fills the action argument.
            var panel = new InfoPanel(PanelPriority.Low, PanelKind.Informational, It.IsAny<PanelAction>());
            Assert.AreEqual(PanelPriority.Low, panel.Priority);
            Assert.AreEqual(PanelKind.Informational, panel.Kind);

            panel = new InfoPanel(PanelPriority.Low, PanelKind.Informational, () => true);
            Assert.AreEqual(PanelPriority.Low, panel.Priority);
            Assert.AreEqual(PanelKind.Informational, panel.Kind);
            
            panel = new InfoPanel(PanelPriority.Low, PanelKind.Informational, () => true, It.IsAny<PanelAction>());
            Assert.AreEqual(PanelPriority.Low, panel.Priority);
            Assert.AreEqual(PanelKind.Informational, panel.Kind);
        }
        
        [Test]
        public void InfoPanel_Throws_When_CanShow_Is_Null()
        {
            // The Func<bool> cast picks the three-argument overload whose third parameter is the
            // canShow delegate.
            Assert.Throws<ArgumentNullException>(() => new InfoPanel(PanelPriority.Low, PanelKind.Informational, (Func<bool>)null!));
            // The four-argument overload must reject a null canShow the same way, even with an
            // action supplied.
            Assert.Throws<ArgumentNullException>(() => new InfoPanel(PanelPriority.Low, PanelKind.Informational, null!, It.IsAny<PanelAction>()));
        }
        
        [Test]
        public void InfoPanel_CanShow_Invoke_Passed_Func_Argument()
        {
            var wasInvoked = false;
            var panel = new InfoPanel(PanelPriority.Low, PanelKind.Informational, () =>
            {
                wasInvoked = true;
                return true;
            });

            // wasInvoked shows that CanShow actually called the supplied delegate.
            Assert.IsTrue(panel.CanShow());
            Assert.IsTrue(wasInvoked);
        }
        
        [Test]
        public void InfoPanel_CanShow_Returns_Passed_Func_Argument_Result()
        {
            Assert.IsTrue(new InfoPanel(PanelPriority.Low, PanelKind.Informational, () => true).CanShow());
            Assert.IsFalse(new InfoPanel(PanelPriority.Low, PanelKind.Informational, () => false).CanShow());
        }
        
        [Test]
        public void InfoPanel_Command_Publish_On_CommandRequest_Stream_PanelAction()
        {
            var panel = new InfoPanel(PanelPriority.Low, PanelKind.Informational, PanelAction.None);

            // Subscribed before Command executes so the published action is received; Take(1)
            // completes the subscription after the first value.
            panel.CommandRequest.Take(1).ObserveOn(_schedule.Immediate).SubscribeOn(_schedule.Immediate).Subscribe(
                panelAction => Assert.AreEqual(PanelAction.None, panelAction));

            panel.Command.Execute(null);
        }
        
        [Test]
        public void InfoPanel_PropertyChanged_Is_Raised_When_InProgress_Changes()
        {
            var panel = new InfoPanel(PanelPriority.Low, PanelKind.Informational, PanelAction.None);

            // Subscribed before InProgress changes; Take(1) keeps only the first value delivered,
            // and that value must be true.
            panel.ObservePropertyWithValue(x => x.InProgress, false).Take(1).ObserveOn(_schedule.Immediate).SubscribeOn(_schedule.Immediate)
                .Subscribe(Assert.IsTrue);

            panel.InProgress = true;
        }
    }
}
