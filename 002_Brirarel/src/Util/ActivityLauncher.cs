/*
 * Starts Android activities by type, optionally passing one string extra through an explicit
 * Intent.
 */
using System;
using Android.Content;

namespace Brirarel.Util
{
    public static class ActivityLauncher
    {
        public static void StartActivity(Context context, Type activity)
        {
            context.StartActivity(activity);
        }

        public static void StartActivityWithExtra(Context context, Type activity, string intentExtraKey, string extra)
        {
            Intent intent = GetIntentWithExtra(context, activity, intentExtraKey, extra);
            context.StartActivity(intent);
        }

        /// <summary>
        /// Builds the intent without starting it. StartActivityWithExtra also goes through here, so
        /// both paths carry the same single extra.
        /// </summary>
        public static Intent GetIntentWithExtra(Context context, Type activity, string intentExtraKey, string extra)
        {
            Intent intent = new Intent(context, activity);
            intent.PutExtra(intentExtraKey, extra);
            return intent;
        }
    }
}
