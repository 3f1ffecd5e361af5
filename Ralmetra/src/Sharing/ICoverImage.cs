namespace Ralmetra.Sharing
{
    /// <summary>
    /// A decoded cover picture a story image is drawn from (the platform's own image type inside).
    /// </summary>
    public interface ICoverImage
    {
    }

    public interface ICoverImage<out T> : ICoverImage
    {
        T Image { get; }
    }
}
