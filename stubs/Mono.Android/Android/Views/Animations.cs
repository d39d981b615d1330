// Stands in for the animations of Mono.Android (Android.Views.Animations, Android.Animation and
// ViewPropertyAnimator). Nothing is drawn, so an animation shows no frames between: once its
// duration has passed it is applied at its end, on the main thread, and its listener hears of
// start and end as on Android.
using System;
using Android.OS;
using Android.Views.Animations;

namespace Android.Views.Animations
{
    public class Transformation : Java.Lang.Object
    {
    }

    public abstract class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }

        protected virtual void ApplyTransformation(float interpolatedTime, Transformation t)
        {
        }

        public virtual bool WillChangeBounds() => true;

        internal void RunFor(View view) =>
            new Handler(Looper.MainLooper).PostDelayed(() => ApplyTransformation(1f, new Transformation()), Duration);
    }
}

namespace Android.Animation
{
    public abstract class Animator : Java.Lang.Object
    {
        public interface IAnimatorListener : Android.Runtime.IJavaObject
        {
            void OnAnimationCancel(Animator animation);
            void OnAnimationEnd(Animator animation);
            void OnAnimationRepeat(Animator animation);
            void OnAnimationStart(Animator animation);
        }
    }

    internal sealed class PropertyAnimator : Animator
    {
    }
}

namespace Android.Views
{
    /// <summary>Starts by itself once a property is set (or at Start); the view takes the end values.</summary>
    public class ViewPropertyAnimator : Java.Lang.Object
    {
        private readonly View _view;
        private float? _alpha;
        private float? _translationY;
        private long _duration = 300;
        private Android.Animation.Animator.IAnimatorListener _listener;
        private bool _scheduled;
        private bool _started;

        internal ViewPropertyAnimator(View view)
        {
            _view = view;
        }

        public ViewPropertyAnimator Alpha(float value)
        {
            _alpha = value;
            return Schedule();
        }

        public ViewPropertyAnimator TranslationY(float value)
        {
            _translationY = value;
            return Schedule();
        }

        public ViewPropertyAnimator SetDuration(long duration)
        {
            _duration = duration;
            return this;
        }

        public ViewPropertyAnimator SetListener(Android.Animation.Animator.IAnimatorListener listener)
        {
            _listener = listener;
            return this;
        }

        public void Start()
        {
            if (_started) return;
            _started = true;
            var animation = new Android.Animation.PropertyAnimator();
            _listener?.OnAnimationStart(animation);
            new Handler(Looper.MainLooper).PostDelayed(() =>
            {
                if (_alpha.HasValue) _view.Alpha = _alpha.Value;
                if (_translationY.HasValue) _view.TranslationY = _translationY.Value;
                _listener?.OnAnimationEnd(animation);
            }, _duration);
        }

        private ViewPropertyAnimator Schedule()
        {
            if (!_scheduled)
            {
                _scheduled = true;
                Looper.MainLooper.Enqueue(Start);
            }
            return this;
        }
    }
}
