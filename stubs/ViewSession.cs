// Stand-in for the outside views library (Awesome.Iiko.ViewSession), which is not served: its two
// calls open and close the view session.
namespace Awesome.Iiko.ViewSession
{
    public static class ViewSession
    {
        public static bool IsOpen { get; private set; }

        public static void Initialize() => IsOpen = true;

        public static void Shutdown() => IsOpen = false;
    }
}
