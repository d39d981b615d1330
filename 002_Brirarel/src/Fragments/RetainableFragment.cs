/*
 * Marks each subclass instance retained in OnCreate, so Android keeps it across configuration
 * changes like rotation.
 */
using Android.OS;

namespace Brirarel.Fragments
{
    public abstract class RetainableFragment : Android.Support.V4.App.Fragment
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RetainInstance = true;
        }
    }
}
