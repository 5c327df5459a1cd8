// Stand-in for the licence, which is no part of this project: nobody here is Pro, and nothing
// may set it.
namespace DraveNix.Core;

public static class Licensing
{
    public static bool IsPro => false;
}
