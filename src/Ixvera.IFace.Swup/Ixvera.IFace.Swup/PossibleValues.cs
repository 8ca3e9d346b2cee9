/*
 * Pairs a list of sub-key strings with a list of value lists and gives the pair deep copying,
 * element-wise value equality, hashing and binary encoding. The marshaller nests vector
 * marshallers: SubKeys goes through SettingKeysMarshaller as a count plus strings. Values goes
 * through SettingValuesListMarshaller, which writes an outer count and then, for each inner list,
 * SettingValuesMarshaller's own count plus strings. Both lists must be non-null to encode, and
 * Decode returns fresh lists for both. The shown code compares and encodes each list on its own
 * and does not tie positions in SubKeys to those in Values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ixvera.Proglibs.Ipc2;
using Ixvera.Proglibs.Dus;

using M = Ixvera.IFace.Swup.PossibleValuesMarshaller;

namespace Ixvera.IFace.Swup
{

    // -----------------------------------------------------------------
    // Class PossibleValues
    // -----------------------------------------------------------------

    public class PossibleValues
    {
        public List<string> SubKeys { get; set; } = new List<string>();

        public List<List<string>> Values { get; set; } = new List<List<string>>();

        public PossibleValues() { }

        /// <summary>
        /// When a list in orig is null, the copy keeps the empty list from the property initializer
        /// instead of null; inner lists are rebuilt, so adding to copy.Values[0] does not change
        /// orig.
        /// </summary>
        public PossibleValues(PossibleValues orig)
        {
            // Deep copy
            if (orig.SubKeys != null)
            {
                SubKeys = new List<string>(orig.SubKeys.Count);
                foreach (var v in orig.SubKeys)
                {
                    SubKeys.Add(v);
                }
            }
            if (orig.Values != null)
            {
                Values = new List<List<string>>(orig.Values.Count);
                foreach (var v in orig.Values)
                {
                    List<string> tmp = new List<string>(v.Count);
                    foreach (var subV in v)
                    {
                        tmp.Add(subV);
                    }
                    Values.Add(tmp);
                }
            }
        }

        public override int GetHashCode()
        {
            // XOR of every string hash regardless of list or position, with null strings and null
            // inner lists adding nothing; duplicates cancel, so SubKeys ["a","a"] contributes 0
            // just like an empty list. Objects equal under == hold the same strings, so they still
            // hash alike.
            int hash = 0;
            if (SubKeys != null)
            {
                foreach (var v in SubKeys)
                {
                    hash ^= (v == null) ? 0 : v.GetHashCode();
                }
            }
            if (Values != null)
            {
                foreach (var v in Values)
                {
                    for (int subI = 0; v != null && subI < v.Count; subI++)
                    {
                        hash ^= (v[subI] == null) ? 0 : v[subI].GetHashCode();
                    }
                }
            }
            return hash;
        }

        public override bool Equals(Object obj)
        {
            return (obj is PossibleValues) && (this == (PossibleValues) obj);
        }

        public static bool operator==(PossibleValues lhs, PossibleValues rhs)
        {
            if (ReferenceEquals(lhs, rhs))
            {
                return true;
            }
            if (ReferenceEquals(lhs, null) || ReferenceEquals(rhs, null))
            {
                return false;
            }

            bool eq = true;

            // Both must be null or both non-null; a null list never equals an empty one.
            eq &= (lhs.SubKeys == null && rhs.SubKeys == null) || (lhs.SubKeys != null && rhs.SubKeys != null);
            if (eq && lhs.SubKeys != null)
            {
                eq &= (lhs.SubKeys.Count == rhs.SubKeys.Count);
                // The count check comes first so rhs always has index i, and the loop stops at the
                // first mismatch because its condition tests eq.
                for (int i = 0; eq && i < lhs.SubKeys.Count; i++)
                {
                    eq &= (lhs.SubKeys[i] == rhs.SubKeys[i]);
                }
            }

            eq &= (lhs.Values == null && rhs.Values == null) || (lhs.Values != null && rhs.Values != null);
            if (eq && lhs.Values != null)
            {
                eq &= (lhs.Values.Count == rhs.Values.Count);
                // Each inner list follows the outer rule: matching null-ness, then equal count,
                // then equal strings by position. Example: [["x"]] equals [["x"]] but not [["x"],
                // []] (count differs) or [null] (null-ness differs).
                for (int i = 0; eq && i < lhs.Values.Count; i++)
                {
                    eq &= (lhs.Values[i] == null && rhs.Values[i] == null) || (lhs.Values[i] != null && rhs.Values[i] != null);
                    if (eq && lhs.Values[i] != null)
                    {
                        eq &= (lhs.Values[i].Count == rhs.Values[i].Count);
                        for (int subI = 0; eq && subI < lhs.Values[i].Count; subI++)
                        {
                            eq &= (lhs.Values[i][subI] == rhs.Values[i][subI]);
                        }
                    }
                }
            }

            return eq;
        }

        public static bool operator!=(PossibleValues lhs, PossibleValues rhs)
        {
            return !(lhs == rhs);
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("PossibleValues");
            if (SubKeys != null)
            {
                builder.Append("; " + "sub_keys" + "=");
                // List<T> does not override ToString, so this appends the list's type name rather
                // than its elements.
                builder.Append(SubKeys.ToString());
            }
            else
            {
                builder.Append("; " + "sub_keys" + "='none'");
            }
            if (Values != null)
            {
                builder.Append("; " + "values" + "=");
                builder.Append(Values.ToString());
            }
            else
            {
                builder.Append("; " + "values" + "='none'");
            }
            return builder.ToString();
        }
    }

    public static class PossibleValuesMarshaller
    {
        public static int SizeOf(PossibleValues value)
        {
            // Example: SubKeys ["a"] and Values [["x","y"]] size as (4 + size("a")) + (4 + 4 +
            // size("x") + size("y")), with one count for the keys, the outer list and the inner
            // list.
            int size = 0;
            size += SettingKeysMarshaller.SizeOf    (value.SubKeys);
            size += SettingValuesListMarshaller.SizeOf(value.Values);
            return size;
        }

        public static void Encode(BinaryWriter toSend, PossibleValues item, ConnectionHandler ch)
        {
            List<string> sub_keys = item.SubKeys;
            // The asserts come before each list is passed on, because the vector marshallers copy
            // the list with new List<T>(...), which throws on null.
            Dus.Assert(sub_keys != null, "Marshalling error: Non-optional element 'item.SubKeys' in struct 'PossibleValues' is null!", "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\PossibleValuesMarshaller.cs", 33, "Encode");
            SettingKeysMarshaller.Encode(toSend, sub_keys, ch);
            List<List<string>> values = item.Values;
            Dus.Assert(values != null, "Marshalling error: Non-optional element 'item.Values' in struct 'PossibleValues' is null!", "C:\\agent03\\_work\\1\\b\\Release_x64\\interfaces\\InterMediates\\swup.ifcodegen\\generated\\cs2\\swup\\csharp2\\src\\PossibleValuesMarshaller.cs", 36, "Encode");
            SettingValuesListMarshaller.Encode(toSend, values, ch);
        }

        public static PossibleValues Decode(BinaryReader data, ConnectionHandler ch)
        {
            // SubKeys is read first, then Values, matching the order Encode writes them.
            return new PossibleValues
            {
                SubKeys = SettingKeysMarshaller.Decode(data, ch),
                Values = SettingValuesListMarshaller.Decode(data, ch)
            };
        }
    }


} // Namespace Ixvera.IFace.Swup
