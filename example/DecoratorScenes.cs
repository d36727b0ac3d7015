namespace Example
{
    public static class DecoratorScenes
    {
        public static void Run()
        {
        }
    }
}
