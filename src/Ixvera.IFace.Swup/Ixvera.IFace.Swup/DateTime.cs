/*
 * A calendar-and-clock record of six integer fields with value equality, text form and binary
 * encoding. Inside this namespace the name DateTime resolves to this class before System.DateTime,
 * so the other types here that say DateTime use it. DateTimeMarshaller writes Day, Month, Year,
 * Hour, Minute and Second as integers in that fixed order, and Decode reads them back in the same
 * order.
 */
using System;
using System.IO;
using System.Text;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

using M = Ixvera.IFace.Swup.DateTimeMarshaller;

namespace Ixvera.IFace.Swup
{
    // -----------------------------------------------------------------
    // Class DateTime
    // -----------------------------------------------------------------

    public class DateTime
    {
        /// <summary>
        /// No range checks are made on any field; any int, such as 0 or 13 for a month, is stored,
        /// compared and encoded as given.
        /// </summary>
        public int Day { get; set; }

        public int Month { get; set; }

        public int Year { get; set; }

        public int Hour { get; set; }

        public int Minute { get; set; }

        public int Second { get; set; }

        public DateTime() { }

        /// <summary>
        /// All fields are ints, so a field-by-field copy is fully independent of orig.
        /// </summary>
        public DateTime(DateTime orig)
        {
            // simple copy
            Day = orig.Day;
            Month = orig.Month;
            Year = orig.Year;
            Hour = orig.Hour;
            Minute = orig.Minute;
            Second = orig.Second;
        }

        public override int GetHashCode()
        {
            // XOR of the six Int32 hashes, which are the values themselves; position is lost, so
            // Day 1, Month 2 and Day 2, Month 1 (rest equal) both give 1 ^ 2 = 3 from those
            // fields.
            int hash = 0;
            hash ^= Day.GetHashCode();
            hash ^= Month.GetHashCode();
            hash ^= Year.GetHashCode();
            hash ^= Hour.GetHashCode();
            hash ^= Minute.GetHashCode();
            hash ^= Second.GetHashCode();
            return hash;
        }

        public override bool Equals(Object obj)
        {
            return (obj is DateTime) && (this == (DateTime) obj);
        }

        public static bool operator==(DateTime lhs, DateTime rhs)
        {
            // ReferenceEquals settles identity and null without re-entering this operator; after
            // that, all six fields must match.
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
            {
                return false;
            }

            return true
                & ((lhs.Day == rhs.Day) ? true : false)
                & ((lhs.Month == rhs.Month) ? true : false)
                & ((lhs.Year == rhs.Year) ? true : false)
                & ((lhs.Hour == rhs.Hour) ? true : false)
                & ((lhs.Minute == rhs.Minute) ? true : false)
                & ((lhs.Second == rhs.Second) ? true : false);
        }

        public static bool operator!=(DateTime lhs, DateTime rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Example: Day 5, Month 3, Year 10, Hour 14, Minute 0, Second 9 gives "DateTime; day=5;
        /// month=3; year=10; hour=14; minute=0; second=9", with no zero padding.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("DateTime");
            builder.Append("; " + "day" + "=");
            builder.Append(Day.ToString());
            builder.Append("; " + "month" + "=");
            builder.Append(Month.ToString());
            builder.Append("; " + "year" + "=");
            builder.Append(Year.ToString());
            builder.Append("; " + "hour" + "=");
            builder.Append(Hour.ToString());
            builder.Append("; " + "minute" + "=");
            builder.Append(Minute.ToString());
            builder.Append("; " + "second" + "=");
            builder.Append(Second.ToString());
            return builder.ToString();
        }
    }

    public static class DateTimeMarshaller
    {
        public static int SizeOf(DateTime value)
        {
            // Sum of the six sizes IntMarshaller reports, in the same field order Encode uses.
            int size = 0;
            size += IntMarshaller.SizeOf(value.Day);
            size += IntMarshaller.SizeOf(value.Month);
            size += IntMarshaller.SizeOf(value.Year);
            size += IntMarshaller.SizeOf(value.Hour);
            size += IntMarshaller.SizeOf(value.Minute);
            size += IntMarshaller.SizeOf(value.Second);
            return size;
        }

        public static void Encode(BinaryWriter toSend, DateTime item, ConnectionHandler ch)
        {
            IntMarshaller.Encode(toSend, item.Day, ch);
            IntMarshaller.Encode(toSend, item.Month, ch);
            IntMarshaller.Encode(toSend, item.Year, ch);
            IntMarshaller.Encode(toSend, item.Hour, ch);
            IntMarshaller.Encode(toSend, item.Minute, ch);
            IntMarshaller.Encode(toSend, item.Second, ch);
        }

        public static DateTime Decode(BinaryReader data, ConnectionHandler ch)
        {
            // Read order must match Encode field for field; swapping two lines on either side
            // would silently exchange values, e.g. Day read as Month.
            return new DateTime
            {
                Day = IntMarshaller.Decode(data, ch),
                Month = IntMarshaller.Decode(data, ch),
                Year = IntMarshaller.Decode(data, ch),
                Hour = IntMarshaller.Decode(data, ch),
                Minute = IntMarshaller.Decode(data, ch),
                Second = IntMarshaller.Decode(data, ch)
            };
        }
    }


} // Namespace Ixvera.IFace.Swup
