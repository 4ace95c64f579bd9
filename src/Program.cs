namespace Inject
{
#if WINDOWS || XBOX
    static class Program
    {
        private static void Main(string[] args)
        {
            using (Core game = new Core())
            {
                game.Run();
            }
        }
    }
#endif
}
