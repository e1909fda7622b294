/*
 * An event record whose equality is by value over title, contents, location, start time and end
 * time. ID takes no part, so two events with different ids but the same details compare equal and
 * hash alike.
 */
using System;

namespace ViewModels.Notificacao
{
    public class GenericEvent : IEquatable<GenericEvent>
    {
        public string ID { get; set; }
        public string Title { get; set; }
        public string Contents { get; set; }
        public string Location { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        public bool Equals(GenericEvent other)
        {
            if (this.Title == other.Title && this.Contents == other.Contents && this.Location == other.Location && this.StartTime == other.StartTime && this.EndTime == other.EndTime)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same fields Equals reads with the 17/31 multiply-and-add pattern,
                // counting null strings as 0. The unchecked block lets the multiplication wrap
                // instead of throwing.
                int hash = 17;
                hash = hash * 31 + (Title != null ? Title.GetHashCode() : 0);
                hash = hash * 31 + (Contents != null ? Contents.GetHashCode() : 0);
                hash = hash * 31 + (Location != null ? Location.GetHashCode() : 0);
                hash = hash * 31 + StartTime.GetHashCode();
                hash = hash * 31 + EndTime.GetHashCode();
                return hash;
            }
        }
    }
}
