/*
 * A checkbox with a third, indeterminate state. State reports null while indeterminate and
 * otherwise the checked value, and setting or toggling it clears the flag and raises events. The
 * flag feeds the drawable through a custom state attribute merged in OnCreateDrawableState. It
 * survives configuration changes in IndeterminateSavedState, which parcels the base state followed
 * by one int. Initialize picks the button drawable by Android version and can start the box
 * indeterminate from a layout attribute.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Java.Interop;
using static Android.Views.View;
using Math = System.Math;
using Brirarel.Util;

namespace Brirarel.Views.ThreeStateCheckbox
{
    /// <summary>
    /// The int written after the base state must be read back in the same position, which the
    /// Parcel constructor does after base(source).
    /// </summary>
    public class IndeterminateSavedState : BaseSavedState
    {
        public bool IsIndeterminate { get; set; }

        public IndeterminateSavedState(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference,
            transfer)
        {
        }

        public IndeterminateSavedState(Parcel source) : base(source)
        {
            IsIndeterminate = source.ReadInt() != 0;
        }

        public IndeterminateSavedState(IParcelable superState) : base(superState)
        {
        }

        public override void WriteToParcel(Parcel dest, ParcelableWriteFlags flags)
        {
            base.WriteToParcel(dest, flags);
            dest.WriteInt(IsIndeterminate ? 1 : 0);
        }

        /// <summary>
        /// Android looks up a static CREATOR field to rebuild Parcelable objects, and the export
        /// makes this nested creator that field.
        /// </summary>
        [ExportField("CREATOR")]
        static IParcelableCreator InitializeCreator()
        {
            return new SavedStateCreator();
        }

        class SavedStateCreator : Java.Lang.Object, IParcelableCreator
        {
            public Java.Lang.Object CreateFromParcel(Parcel source)
            {
                return new IndeterminateSavedState(source);
            }

            public Java.Lang.Object[] NewArray(int size)
            {
                return new IndeterminateSavedState[size];
            }
        }

        public IndeterminateSavedState CreateFromParcel(Parcel source)
        {
            return new IndeterminateSavedState(source);
        }

        public IndeterminateSavedState[] NewArray(int size)
        {
            return new IndeterminateSavedState[size];
        }
    }

    public sealed class ThreeStateCheckBox : AppCompatCheckBox
    {
        /// <summary>
        /// Kept apart from Checked: while this is true the box keeps its last checked value, but
        /// State reports null.
        /// </summary>
        bool _isIndeterminate;

        /// <summary>
        /// Merged into the drawable state so the button drawable can show the indeterminate look.
        /// </summary>
        readonly int[] _indeterminateStateSet = new[] {Resource.Attribute.state_indeterminate};

        /// <summary>
        /// This constructor does not run Initialize, so on this path no button drawable is set and
        /// no attributes are read.
        /// </summary>
        public ThreeStateCheckBox(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference,
            transfer)
        {
        }

        public ThreeStateCheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs,
            defStyleAttr)
        {
            Initialize(context, attrs);
        }

        public ThreeStateCheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context, attrs);
        }

        public ThreeStateCheckBox(Context context) : base(context)
        {
            Initialize(context);
        }

        public event EventHandler<bool?> OnStateChanged;
        public event EventHandler<bool> CheckedStateChanged;

        public bool IsIndeterminate
        {
            get => _isIndeterminate;
            set
            {
                if (_isIndeterminate == value)
                {
                    return;
                }

                _isIndeterminate = value;
                RefreshDrawableState();
            }
        }

        /// <summary>
        /// Setting null only raises the flag; Checked keeps its old value and OnStateChanged is not
        /// raised.
        /// </summary>
        public bool? State
        {
            get => IsIndeterminate ? null : (bool?) Checked;          
            set
            {
                if (value.HasValue)
                {
                    SetChecked(value.Value);
                }
                else
                {
                    IsIndeterminate = true;
                }
            }
        }

        /// <summary>
        /// From indeterminate, a tap always becomes checked rather than flipping. SetChecked
        /// already raises OnStateChanged in that case, so it fires again below, followed by
        /// CheckedStateChanged with the new Checked value.
        /// </summary>
        public override void Toggle()
        {
            if (IsIndeterminate)
            {
                SetChecked(true);
            }
            else
            {
                base.Toggle();
            }

            RaiseStateChanged();
            CheckedStateChanged?.Invoke(this, Checked);
        }

        public override IParcelable OnSaveInstanceState()
        {
            return new IndeterminateSavedState(base.OnSaveInstanceState()) {IsIndeterminate = IsIndeterminate};
        }

        /// <summary>
        /// The field is set directly, which skips the setter's drawable refresh; listeners hear of
        /// a restored state only when it is indeterminate or checked.
        /// </summary>
        public override void OnRestoreInstanceState(IParcelable state)
        {
            var savedState = (IndeterminateSavedState) state;
            base.OnRestoreInstanceState(savedState.SuperState);
            _isIndeterminate = savedState.IsIndeterminate;

            if (_isIndeterminate || Checked)
            {
                RaiseStateChanged();
            }
        }

        /// <summary>
        /// wasChecked is true when the checked value actually changes. Example: with the box
        /// indeterminate and Checked true, SetChecked(true) gives wasChecked false but
        /// wasIndeterminate true, so listeners still get State true.
        /// </summary>
        public void SetChecked(bool isChecked)
        {
            bool wasChecked = Checked != isChecked;
            Checked = isChecked;

            bool wasIndeterminate = IsIndeterminate;
            IsIndeterminate = false;

            if (wasIndeterminate || wasChecked)
            {
                RefreshDrawableState();
                RaiseStateChanged();
            }
        }

        /// <summary>
        /// One extra slot is requested because MergeDrawableStates needs room in the array for the
        /// indeterminate attribute.
        /// </summary>
        protected override int[] OnCreateDrawableState(int extraSpace)
        {
            var drawableState = base.OnCreateDrawableState(extraSpace + 1);

            if (!State.HasValue)
            {
                MergeDrawableStates(drawableState, _indeterminateStateSet);
            }

            return drawableState;
        }
        
        void Initialize(Context context, IAttributeSet attrs = null)
        {
            // From Android M on, the animated check drawable is used as is; older versions get a
            // tinted copy from AndroidColorUtils.
            if ((int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.M)
            {
                SetButtonDrawable(Resource.Drawable.abc_btn_check_material_anim);
            }
            else
            {
                SetButtonDrawable(AndroidColorUtils.TintDrawable(this, Resource.Drawable.abc_btn_check_material_anim));
            }

            if (attrs == null)
            {
                return;
            }
            
            var array = context.ObtainStyledAttributes(attrs, Resource.Styleable.IndeterminateCheckable);

            try
            {
                // Index 0 is the first attribute of the IndeterminateCheckable styleable; when it
                // is true the box starts indeterminate.
                if (array.GetBoolean(0, false))
                {
                    IsIndeterminate = true;
                }
            }
            finally
            {
                // The TypedArray must be recycled, so this happens in finally even if reading
                // fails.
                array.Recycle();
            }
        }

        void RaiseStateChanged()
        {
            OnStateChanged?.Invoke(this, State);
        }
    }
}
