namespace Renriro.Renderers.Droid
{
    /// <summary>
    /// Nothing in the app draws SVG: Init only makes sure the renderer assembly is loaded.
    /// </summary>
    public static class SvgImageRenderer
    {
        public static void Init()
        {
        }
    }
}
