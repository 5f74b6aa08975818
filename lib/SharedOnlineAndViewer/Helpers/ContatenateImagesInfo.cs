namespace SharedOnlineAndViewer.Helpers
{
    /// <summary>
    /// An image file and the place, in pixels, where it goes on a joined image.
    /// </summary>
    public class ContatenateImagesInfo
    {
        public string Name { get; set; }

        public int Left { get; set; }

        public int Top { get; set; }
    }
}
