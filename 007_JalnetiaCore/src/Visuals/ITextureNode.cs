namespace Jalnetia.Core.Visuals
{
    /// <summary>
    /// An image texture: the image type it loads and how loading went.
    /// </summary>
    public interface ITextureNode
    {
        TypeReference Image { get; set; }

        bool IsLoaded();

        bool IsError { get; }
    }
}
