namespace Example
{
    public static class WaterScenes
    {
        public static void Run()
        {
        }
    }
}
