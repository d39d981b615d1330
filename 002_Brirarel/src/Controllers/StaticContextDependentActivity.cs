/*
 * Activity base that runs InitializeStaticContextIfNeeded right after the base OnCreate, on every
 * creation of a derived activity.
 */
using Android.OS;
using Android.Support.V7.App;

namespace Brirarel.Controllers
{
    public class StaticContextDependentActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            InitializeStaticContextIfNeeded();
        }

        private void InitializeStaticContextIfNeeded()
        {
        }
    }
}
