using DryIoc;
using Ralmetra.Mobile.IoC.DryIoc;

namespace Ralmetra.Mobile.IoC.Extensions
{
    public static class ContainerExtensions
    {
        /// <summary>
        /// The DryIoc container behind a DryIocAdapter.
        /// </summary>
        public static Container GetTestContainer(this IContainer container) => ((DryIocAdapter)container).GetTestContainer();
    }
}
