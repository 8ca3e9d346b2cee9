/*
 * Describes one installed patch, with an id, name, version, install date and a downgrade flag, and
 * gives it value equality, text output and binary encoding. The install date is this namespace's
 * own DateTime class: it is copied deeply, compared by value through its == operator and encoded
 * inline by DateTimeMarshaller between Version and DowngradePossible. InstalledPatchMarshaller
 * asserts that InstallDate is non-null when encoding, and Decode always builds a fresh DateTime
 * for it.
 */
using System;
using System.IO;
using System.Text;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

using M = Ixvera.IFace.Swup.InstalledPatchMarshaller;

namespace Ixvera.IFace.Swup
{
    // -----------------------------------------------------------------
    // Class InstalledPatch
    // -----------------------------------------------------------------

    public class InstalledPatch
    {
        public int Id { get; set; }

        public string Name { get; set; } = "";

        public string Version { get; set; } = "";

        /// <summary>
        /// Non-null by default; the copy constructor, hash, == and ToString tolerate null, but
        /// Encode asserts against it.
        /// </summary>
        public DateTime InstallDate { get; set; } = new DateTime();

        public bool DowngradePossible { get; set; }

        public InstalledPatch() { }

        public InstalledPatch(InstalledPatch orig)
        {
            // simple copy
            Id = orig.Id;
            Name = orig.Name;
            Version = orig.Version;
            
            // Make a copy of InstallDate, could be null.
            var v = orig.InstallDate;
            // A new DateTime keeps the copy's date independent, so changing copy.InstallDate.Day
            // leaves orig untouched; the strings above can be shared because they are immutable.
            InstallDate = (v == null) ? null : new DateTime(v);

            DowngradePossible = orig.DowngradePossible;
        }

        public override int GetHashCode()
        {
            int hash = 0;
            hash ^= Id.GetHashCode();
            if (Name != null)
            {
                hash ^= Name.GetHashCode();
            }
            if (Version != null)
            {
                hash ^= Version.GetHashCode();
            }
            if (InstallDate != null)
            {
                // Uses DateTime's value-based hash, so patches holding equal but separate date
                // objects still hash alike.
                hash ^= InstallDate.GetHashCode();
            }
            hash ^= DowngradePossible.GetHashCode();
            return hash;
        }

        public override bool Equals(Object obj)
        {
            return (obj is InstalledPatch) && (this == (InstalledPatch) obj);
        }

        public static bool operator==(InstalledPatch lhs, InstalledPatch rhs)
        {
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
            {
                return false;
            }

            // InstallDate goes through DateTime's overloaded ==, so distinct date objects with the
            // same six fields match, and two null dates match too.
            return true
                & ((lhs.Id == rhs.Id) ? true : false)
                & ((lhs.Name == rhs.Name) ? true : false)
                & ((lhs.Version == rhs.Version) ? true : false)
                & ((lhs.InstallDate == rhs.InstallDate) ? true : false)
                & ((lhs.DowngradePossible == rhs.DowngradePossible) ? true : false);
        }

        public static bool operator!=(InstalledPatch lhs, InstalledPatch rhs)
        {
            return !(lhs == rhs);
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("InstalledPatch");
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
            if (Version != null)
            {
                builder.Append("; " + "version" + "=");
                builder.Append(Version.ToString());
            }
            else
            {
                builder.Append("; " + "version" + "='none'");
            }
            // The nested date appends its own "DateTime; day=..." text after install_date=,
            // keeping the whole record on one line.
            if (InstallDate != null)
            {
                builder.Append("; " + "install_date" + "=");
                builder.Append(InstallDate.ToString());
            }
            else
            {
                builder.Append("; " + "install_date" + "='none'");
            }
            builder.Append("; " + "downgrade_possible" + "=");
            builder.Append(DowngradePossible.ToString());
            return builder.ToString();
        }
    }

    public static class InstalledPatchMarshaller
    {
        public static int SizeOf(InstalledPatch value)
        {
            // The DateTime term adds the six integer sizes; the order of the terms mirrors Encode.
            int size = 0;
            size += IntMarshaller.SizeOf     (value.Id);
            size += StringMarshaller.SizeOf  (value.Name);
            size += StringMarshaller.SizeOf  (value.Version);
            size += DateTimeMarshaller.SizeOf(value.InstallDate);
            size += BoolMarshaller.SizeOf    (value.DowngradePossible);
            return size;
        }

        public static void Encode(BinaryWriter toSend, InstalledPatch item, ConnectionHandler ch)
        {
            IntMarshaller.Encode (toSend, item.Id, ch);
            StringMarshaller.Encode (toSend, item.Name, ch);
            StringMarshaller.Encode (toSend, item.Version, ch);
            DateTime install_date = item.InstallDate;
            // Checked after Id, Name and Version are already written; Name and Version get no such
            // check here and go straight to StringMarshaller.
            Dus.Assert(install_date != null, "Marshalling error: Non-optional element 'item.InstallDate' in struct 'InstalledPatch' is null!", "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\InstalledPatchMarshaller.cs", 39, "Encode");
            DateTimeMarshaller.Encode(toSend, install_date, ch);
            BoolMarshaller.Encode (toSend, item.DowngradePossible, ch);
        }

        public static InstalledPatch Decode(BinaryReader data, ConnectionHandler ch)
        {
            // Reads in Encode's order; InstallDate comes from DateTimeMarshaller.Decode, which
            // builds a new object, so a decoded patch never has a null date.
            return new InstalledPatch
            {
                Id = IntMarshaller.Decode (data, ch),
                Name = StringMarshaller.Decode (data, ch),
                Version = StringMarshaller.Decode (data, ch),
                InstallDate = DateTimeMarshaller.Decode (data, ch),
                DowngradePossible = BoolMarshaller.Decode (data, ch)
            };
        }
    }


} // Namespace Ixvera.IFace.Swup
