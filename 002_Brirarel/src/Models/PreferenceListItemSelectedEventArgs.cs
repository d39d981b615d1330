/*
 * Carries the integer id of the preference list item that was selected.
 */
using System;

namespace Brirarel.Models
{
    public class PreferenceListItemSelectedEventArgs : EventArgs
    {
        public PreferenceListItemSelectedEventArgs(int id)
        {
            Id = id;
        }

        public int Id { get; set; }
    }
}
