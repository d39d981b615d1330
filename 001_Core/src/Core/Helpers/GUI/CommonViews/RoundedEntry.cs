using System;
using Xamarin.Forms;

namespace Core.Helpers.GUI.CommonViews
{
    /// <summary>
    /// Entry with a rounded grey background (drawn by the platform renderer) that tells whether
    /// the keyboard is open for it: IsKeyboardVisible is true from Focused until Unfocused, so a
    /// page can hide what the keyboard would cover.
    /// </summary>
    public class RoundedEntry : Entry
    {
        public static readonly BindableProperty IsKeyboardVisibleProperty = BindableProperty.Create(nameof(IsKeyboardVisible), typeof(bool), typeof(RoundedEntry), false);

        public RoundedEntry()
        {
            Focused += OnFocusChanged;
            Unfocused += OnFocusChanged;
        }

        public bool IsKeyboardVisible
        {
            get => (bool)GetValue(IsKeyboardVisibleProperty);
            private set => SetValue(IsKeyboardVisibleProperty, value);
        }

        private void OnFocusChanged(object sender, FocusEventArgs e)
        {
            IsKeyboardVisible = e.IsFocused;
        }
    }
}
