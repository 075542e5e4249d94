// Stand-in for UnityEngine.Assertions: the program only names the namespace (`using`), so it holds just
// the Assert class, empty.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
