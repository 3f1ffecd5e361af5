namespace Ralmetra.Mobile.IoC
{
    /// <summary>
    /// The container the whole app resolves through; null until ConfigureContainer sets one.
    /// </summary>
    public static class IoCContainer
    {
        public static IContainer Instance { get; private set; }

        public static void ConfigureContainer(this IContainer container)
        {
            Instance = container;
        }
    }
}
