namespace System.Reactive.Disposables
{
    public static class DisposableExtensions
    {
        /// <summary>Adds the subscription to the composite, so it ends when the composite is disposed.</summary>
        public static T DisposeWith<T>(this T disposable, CompositeDisposable composite) where T : IDisposable
        {
            if (composite == null)
            {
                throw new ArgumentNullException(nameof(composite));
            }

            composite.Add(disposable);
            return disposable;
        }
    }
}
