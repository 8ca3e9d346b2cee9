/*
 * Holds a key/value pair of strings with value equality and encodes it for IPC transfer. Encode
 * writes Key then Value through StringMarshaller, Decode reads them back in the same order, and
 * SizeOf adds the two encoded string sizes.
 */
using System.IO;
using System.Text;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Swup
{
	public class SettingItem
	{
		public string Key	{ get; set; } = "";
		public string Value { get; set; } = "";

		public SettingItem() {}
		public SettingItem( SettingItem orig )
		{
			Key	  = orig.Key;
			Value = orig.Value;
		}

		/// <summary>
		/// XOR of both string hashes, skipping nulls; since XOR is symmetric, swapping Key and
		/// Value gives the same hash, and Key equal to Value gives 0.
		/// </summary>
		public override int GetHashCode()
		{
			int hashCode = 0;
			if( Key != null )
			{
				hashCode ^= Key.GetHashCode();
			}
			if( Value != null )
			{
				hashCode ^= Value.GetHashCode();
			}
			return hashCode;
		}

		public override bool Equals( object obj )
		{
			return obj is SettingItem && this == ( SettingItem )obj;
		}

		/// <summary>
		/// The reference check first also covers both being null; after that a single null means
		/// unequal, otherwise both strings compare by value.
		/// </summary>
		public static bool operator ==( SettingItem lhs, SettingItem rhs )
		{
			if( ReferenceEquals( lhs, rhs ) )
			{
				return true;
			}
			if( lhs is null || rhs is null )
			{
				return false;
			}
			return lhs.Key == rhs.Key
				& lhs.Value == rhs.Value;
		}

		public static bool operator !=( SettingItem lhs, SettingItem rhs )
		{
			return !( lhs == rhs );
		}

		public override string ToString()
		{
			var str = new StringBuilder();
			str.Append( "SettingItem" );
			if( Key != null )
			{
				str.Append( "; key=" );
				str.Append( Key.ToString() );
			}
			else
			{
				str.Append( "; key='none'" );
			}
			if( Value != null )
			{
				str.Append( "; value=" );
				str.Append( Value.ToString() );
			}
			else
			{
				str.Append( "; value='none'" );
			}
			return str.ToString();
		}
	}

	public static class SettingItemMarshaller
	{
		public static int SizeOf( SettingItem value )
		{
			var size = 0;
			size += StringMarshaller.SizeOf( value.Key );
			size += StringMarshaller.SizeOf( value.Value );
			return size;
		}

		public static void Encode( BinaryWriter toSend, SettingItem item, ConnectionHandler ch )
		{
			StringMarshaller.Encode( toSend, item.Key, ch );
			StringMarshaller.Encode( toSend, item.Value, ch );
		}

		/// <summary>
		/// Initializers run in written order, so Key is read before Value, matching Encode.
		/// </summary>
		public static SettingItem Decode( BinaryReader data, ConnectionHandler ch )
		{
			return new SettingItem
			{
				Key		= StringMarshaller.Decode( data, ch ),
				Value	= StringMarshaller.Decode( data, ch ),
			};
		}
	}
}
