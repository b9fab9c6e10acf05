// Stand-in for the program's table of hidden strings. It decodes nothing: each number gives a
// stable placeholder name, such as "s26914", that is also valid as an XML name.
namespace App.Native
{
    internal static class ProcessMemory
    {
        internal static string DecryptString(int id)
        {
            return "s" + id;
        }
    }
}
