// Stand-in for the `lite` namespace that src imports but uses nothing from: a placeholder type
// so the namespace exists.
namespace lite
{
    public static class Placeholder { }
}
