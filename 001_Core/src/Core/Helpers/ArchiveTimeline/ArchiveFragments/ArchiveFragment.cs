/*
 * Serializable archive fragment records: FragmentsList holds a request time and the fragments read
 * from XML, and ArchiveFragment is a time span with an Id. Fragments sort by FromTime, and two
 * fragments with equal Ids compare as equal. Equals looks only at the two bounds, so fragments
 * with different Ids but the same span are equal.
 */
using System;
using System.Xml.Serialization;

namespace Core.Helpers.ArchiveTimeline.ArchiveFragments
{
    [XmlType("ArchiveFragmentsList")]
    public class FragmentsList
    {
        public DateTime FragmentsRequestTime { get; set; }

        [XmlArray]
        public System.Collections.Generic.List<ArchiveFragment> Fragments = new System.Collections.Generic.List<ArchiveFragment>();
    }

    [XmlType("ArchiveFragment")]
    public class ArchiveFragment : IComparable<ArchiveFragment>
    {
        public Guid Id;
        public DateTime FromTime;
        public DateTime ToTime;

        public int CompareTo(ArchiveFragment other)
        {
            if (other == null)
                return 1;

            if (Id == other.Id)
                return 0;

            // Different Ids with the same FromTime compare as 0, so List.Sort may leave such
            // fragments in either order.
            return FromTime.CompareTo(other.FromTime);
        }

        public bool TimeBoundsEquals(ArchiveFragment other)
        {
            return FromTime == other.FromTime
                   && ToTime == other.ToTime;
        }


        public override bool Equals(object obj)
        {
            var fragment = obj as ArchiveFragment;
            if (fragment == null)
                return false;

            return FromTime == fragment.FromTime
                   && ToTime == fragment.ToTime;
        }
    }
}
