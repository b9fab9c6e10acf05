// Stand-in for the start-up of the protection runtime that InitializeRuntime calls. It does
// nothing, so that the program's own code can run.
namespace f
{
    internal static class Bootstrap
    {
        internal static void SLV0fFIsptsZtjvFft17()
        {
        }
    }
}
