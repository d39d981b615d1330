/*
 * Base for fragments whose toolbar image buttons are kept by button type in ToolbarButtons, which
 * subclasses fill. The setters show or hide a button, using Gone so a hidden one takes no layout
 * space, or enable or disable it. Types not in the dictionary are skipped silently.
 */
using System.Collections.Generic;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Brirarel.Models;

namespace Brirarel.Fragments
{
    public abstract class ToolbarFragment : RetainableFragment
    {
        protected readonly Dictionary<ToolbarButtonType, AppCompatImageButton> ToolbarButtons = new Dictionary<ToolbarButtonType, AppCompatImageButton>();

        public void SetToolbarButtonVisibility(ToolbarButtonType button, bool isVisible)
        {
            if (!ToolbarButtons.ContainsKey(button))
            {
                return;
            }

            ToolbarButtons[button].Visibility = isVisible ? ViewStates.Visible : ViewStates.Gone;
        }

        public void SetToolbarButtonsVisibility(Dictionary<ToolbarButtonType, bool> buttonsAvailabilityDict)
        {
            // Each entry is applied in turn; unregistered types are skipped by
            // SetToolbarButtonVisibility.
            foreach (var (button, isVisible) in buttonsAvailabilityDict)
            {
                SetToolbarButtonVisibility(button, isVisible);
            }
        }

        public void SetToolbarButtonAvailability(ToolbarButtonType button, bool isEnabled)
        {
            if (!ToolbarButtons.ContainsKey(button))
            {
                return;
            }

            // Disabling keeps the button visible but stops it from taking clicks.
            ToolbarButtons[button].Enabled = isEnabled;
        }
    }
}
