namespace Lannetra.Core.Services.ImageResizer
{
    /// <summary>
    /// Width and height are given as doubles.
    /// </summary>
    public interface IImageResizerService
    {
        /// <summary>
        /// Permet de redimensionner une image
        /// </summary>
        /// <param name="source">Image d'origine</param>
        /// <param name="width">nouvelle largeur</param>
        /// <param name="height">nouvelle hauteur</param>
        /// <returns>Retourne l'image redimensionnée</returns>
        byte[] ResizeImage(byte[] source, double width, double height);
    }
}
