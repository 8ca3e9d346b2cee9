/*
 * Holds one modification record (an id, a name, a description and an enabled flag), gives it value
 * semantics and moves it to and from a binary stream. Equality and hashing both use all four
 * fields, so two records decoded separately with the same content are equal and hash alike.
 * BstModificationMarshaller writes the fields in a fixed order: Id, Name, Description, Enabled. It
 * uses the shared Int, String and Bool marshallers, and Decode reads the fields back in that same
 * order, so SizeOf, Encode and Decode must change together.
 */
using System;
using System.IO;
using System.Text;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

using M = Ixvera.IFace.Swup.BstModificationMarshaller;

namespace Ixvera.IFace.Swup
{
    // -----------------------------------------------------------------
    // Class BstModification
    // -----------------------------------------------------------------

    public class BstModification
    {
        public int Id { get; set; }

        /// <summary>
        /// Starts as an empty string rather than null, but the setter accepts null; GetHashCode and
        /// ToString both handle a null value.
        /// </summary>
        public string Name { get; set; } = "";

        public string Description { get; set; } = "";

        public bool Enabled { get; set; }

        public BstModification() { }

        /// <summary>
        /// Copies field by field; sharing the string references is enough because strings cannot be
        /// changed in place.
        /// </summary>
        public BstModification(BstModification orig)
        {
            // simple copy
            Id = orig.Id;
            Name = orig.Name;
            Description = orig.Description;
            Enabled = orig.Enabled;
        }

        public override int GetHashCode()
        {
            // XOR of the field hashes, where a null string adds nothing; objects equal under ==
            // get the same hash because == compares the same four fields with string value
            // equality.
            int hash = 0;
            hash ^= Id.GetHashCode();
            if (Name != null)
            {
                hash ^= Name.GetHashCode();
            }
            if (Description != null)
            {
                hash ^= Description.GetHashCode();
            }
            hash ^= Enabled.GetHashCode();
            return hash;
        }

        public override bool Equals(Object obj)
        {
            // The 'is' test rules out null and other types before the cast, so the cast cannot
            // throw.
            return (obj is BstModification) && (this == (BstModification) obj);
        }

        public static bool operator==(BstModification lhs, BstModification rhs)
        {
            // Identity and null are settled with ReferenceEquals because writing lhs == null here
            // would call this operator again and recurse without end.
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
            {
                return false;
            }

            // The non-short-circuit & evaluates every comparison; the result is true only when Id,
            // Name and Description (by string value) and Enabled all match.
            return true
                & ((lhs.Id == rhs.Id) ? true : false)
                & ((lhs.Name == rhs.Name) ? true : false)
                & ((lhs.Description == rhs.Description) ? true : false)
                & ((lhs.Enabled == rhs.Enabled) ? true : false);
        }

        public static bool operator!=(BstModification lhs, BstModification rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Example: Id 7, Name "pkg", Description null and Enabled true give "BstModification;
        /// id=7; name=pkg; description='none'; enabled=True".
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("BstModification");
            builder.Append("; " + "id" + "=");
            builder.Append(Id.ToString());
            if (Name != null)
            {
                builder.Append("; " + "name" + "=");
                builder.Append(Name.ToString());
            }
            else
            {
                builder.Append("; " + "name" + "='none'");
            }
            if (Description != null)
            {
                builder.Append("; " + "description" + "=");
                builder.Append(Description.ToString());
            }
            else
            {
                builder.Append("; " + "description" + "='none'");
            }
            builder.Append("; " + "enabled" + "=");
            builder.Append(Enabled.ToString());
            return builder.ToString();
        }
    }

    public static class BstModificationMarshaller
    {
        public static int SizeOf(BstModification value)
        {
            // Sum of the four sizes the shared marshallers report; it must list the same fields
            // Encode writes.
            int size = 0;
            size += IntMarshaller.SizeOf   (value.Id);
            size += StringMarshaller.SizeOf(value.Name);
            size += StringMarshaller.SizeOf(value.Description);
            size += BoolMarshaller.SizeOf  (value.Enabled);
            return size;
        }

        public static void Encode(BinaryWriter toSend, BstModification item, ConnectionHandler ch)
        {
            IntMarshaller.Encode (toSend, item.Id, ch);
            StringMarshaller.Encode (toSend, item.Name, ch);
            StringMarshaller.Encode (toSend, item.Description, ch);
            BoolMarshaller.Encode (toSend, item.Enabled, ch);
        }

        public static BstModification Decode(BinaryReader data, ConnectionHandler ch)
        {
            // Object initializer expressions run in written order, so the fields are read in the
            // same sequence Encode wrote them.
            return new BstModification
            {
                Id = IntMarshaller.Decode (data, ch),
                Name = StringMarshaller.Decode (data, ch),
                Description = StringMarshaller.Decode (data, ch),
                Enabled = BoolMarshaller.Decode (data, ch)
            };
        }
    }


} // Namespace Ixvera.IFace.Swup
