namespace Example
{
    public static class TextureScenes
    {
        public static void Run()
        {
        }
    }
}
