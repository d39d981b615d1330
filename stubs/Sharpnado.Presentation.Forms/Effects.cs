// Stands in for the namespace Sharpnado.Presentation.Forms.Effects, which Core.Helpers' App.xaml.cs
// imports without using any of its members; this placeholder only makes the namespace exist.
namespace Sharpnado.Presentation.Forms.Effects
{
    internal static class NamespacePlaceholder
    {
    }
}
