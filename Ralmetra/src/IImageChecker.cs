namespace Ralmetra
{
    /// <summary>
    /// Tells whether an image file on disk can be decoded (a broken cover cannot).
    /// </summary>
    public interface IImageChecker
    {
        bool CheckImageIsValid(string path);
    }
}
