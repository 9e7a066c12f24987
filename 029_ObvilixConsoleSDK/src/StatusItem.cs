/*
 * Holds one status reading as an identifier, a StatusItemType and a boxed value. The value is
 * either given already typed or parsed from text against the given type. Equality and hashing look
 * at the identifier and the value but not the type, and they treat null and DBNull as the same
 * empty value. ToString and the parser both switch on the stored type, so for ToString to succeed
 * the boxed value must match that type exactly.
 */
using System;
using System.Management;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
	[ Serializable ]
	public class StatusItem
	{
		private StatusItemId m_statusItemId;
		private StatusItemType m_statusItemType;
		private object m_statusItemValue;


		public StatusItemId StatusItemId
		{
			get
			{
				return m_statusItemId;
			}
		}
		
		/// <summary>
		/// Maps the stored type to a .NET type; _Char is not listed here and, like any other
		/// unlisted type, yields null.
		/// </summary>
		[ Obsolete( "Please use ItemType instead" ) ]
		public Type Type
		{
			get
			{
                Type result;
				switch ( m_statusItemType )
				{
					case StatusItemType._Bool:
						result = typeof( System.Boolean );
						break;
					case StatusItemType._Int16:
						result = typeof( System.Int16 );
						break;
					case StatusItemType._Int32:
						result = typeof( System.Int32 );
						break;
					case StatusItemType._Int64:
						result = typeof( System.Int64 );
						break;
					case StatusItemType._Float:
						result = typeof( System.Single );
						break;
					case StatusItemType._Double:
						result = typeof( System.Double );
						break;
					case StatusItemType._String:
					case StatusItemType._LongString:
						result = typeof( System.String );
						break;
					case StatusItemType._DateTime:
						result = typeof( System.DateTime );
						break;
					case StatusItemType._Guid:
						result = typeof( System.Guid );
						break;
                    default:
                        result = null;
                        break;
				}
			    return result;
			}
		}


		public StatusItemType ItemType
		{
			get
			{
				return m_statusItemType;
			}
		}

		public object Value
		{
			get
			{
				return m_statusItemValue;
			}
		}

		/**
		 * Checks whether the current StatusItem's Value is null
		*/
		public bool IsNull()
		{
			// DBNull counts as empty too, so under Equals an item holding DBNull equals one
			// holding null with the same identifier.
			bool result = ( ( Value == null ) || ( Value == System.DBNull.Value ) );	
			return result;
		}
		
		public StatusItem( StatusItemId statusItemId, System.Type ItemDotNetType, object statusItemValue )
		{	
			this.m_statusItemId = statusItemId;
			// A .NET type that GetStatusItemTypeFromDotNetType does not map, such as decimal,
			// becomes StatusItemType.invalid, and ToString then throws.
			this.m_statusItemType = StatusItemInfo.GetStatusItemTypeFromDotNetType( ItemDotNetType );
			this.m_statusItemValue = statusItemValue;
		}
		public StatusItem( StatusItemId statusItemId, StatusItemType statusItemType, object statusItemValue )
		{	
			this.m_statusItemId = statusItemId;
			this.m_statusItemType = statusItemType;
			this.m_statusItemValue = statusItemValue;
		}
		public StatusItem(ProductId productId,
		                  string statusItemIdString,
		                  StatusItemType statusItemType,
		                  string statusItemValueString )
		{
			// The StatusItemId constructor checks the identifier string and throws on null or on a
			// string that fails its pattern.
			this.m_statusItemId = new StatusItemId( productId, statusItemIdString );
			this.m_statusItemType = statusItemType;
			// A null text value is kept as null without parsing, so the item reports IsNull.
			if ( statusItemValueString == null )
			{
				this.m_statusItemValue = null;
			}
			else
			{
				this.m_statusItemValue = parseValueStringGivenType( statusItemType, statusItemValueString );
			}
		}
		
		// For testing
		public void TestSetValue( object newValue )
		{
			m_statusItemValue = newValue;
		}
		
		public override bool Equals( object obj )
		{
            if(Object.ReferenceEquals(this,obj)) return true;

		    StatusItem statusItemObj = obj as StatusItem;
			if ( statusItemObj == null )
			{
				return false;
			}
			
			if (!this.StatusItemId.Equals( statusItemObj.StatusItemId ) )
			{
				return false;
			}
			
			// After this test both values are empty, which makes the items equal, or both are
			// present and are compared below.
			if ( IsNull() != statusItemObj.IsNull() )
			{
				return false;
			}
						
			// The item type is never compared, and boxed values of different types differ: an
			// Int32 5 and an Int64 5 are not equal.
			return IsNull() || Value.Equals( statusItemObj.Value );
		}
		public override int GetHashCode()
		{
			// Empty items hash by identifier alone, matching Equals, which treats every empty
			// value of one identifier as equal.
			if ( IsNull() )
			{
				return this.StatusItemId.GetHashCode();
			}
			else
			{
				return this.StatusItemId.GetHashCode() ^ this.Value.GetHashCode();
			}
		}
		
		public override string ToString()
		{
			// Each case unboxes to the exact type, so a null non-string value or a value of
			// another type (an Int32 stored under _Int64) throws instead of formatting.
			switch ( this.m_statusItemType )
			{
				case StatusItemType._Bool:
					return ( (System.Boolean)m_statusItemValue ).ToString();
				case StatusItemType._Int16:
					return ( (System.Int16)m_statusItemValue ).ToString();
				case StatusItemType._Int32:
					return ( (System.Int32)m_statusItemValue ).ToString();
				case StatusItemType._Int64:
					return ( (System.Int64)m_statusItemValue ).ToString();
				case StatusItemType._Float:
					return ( (System.Single)m_statusItemValue ).ToString();
				case StatusItemType._Double:
					return ( (System.Double)m_statusItemValue ).ToString();
				case StatusItemType._String:
				case StatusItemType._LongString:
					return (System.String)m_statusItemValue;
				case StatusItemType._DateTime:
                    // DateTime and numeric values format with the current thread culture.
                    return ((System.DateTime)m_statusItemValue).ToString();
				case StatusItemType._Guid:
					// Format "D" gives 32 hex digits in hyphen-separated groups.
					return ( (System.Guid)m_statusItemValue ).ToString( "D" );
				case StatusItemType._Char:
					return ( (System.Char)m_statusItemValue ).ToString();
				default:
					throw new ConsoleException( "bad status item type in ToString" );
			}
		}
		
		private object parseValueStringGivenType( StatusItemType statusItemType,
		                                          string statusItemValueString )
		{
		    object result = null;
			switch ( statusItemType )
			{
				case StatusItemType._Bool:
				    // "0" and "1" are accepted as false and true; anything else goes to
				    // Boolean.Parse, which accepts "True" or "false" in any letter case and
				    // otherwise throws FormatException.
				    if (statusItemValueString.Equals("0") ||
				        statusItemValueString.Equals("1"))
				    {
                        result = statusItemValueString.Equals("0") ? false : true;
				    }
				    else
				    {
                        result = System.Boolean.Parse(statusItemValueString);
				    }
					break;
				case StatusItemType._Int16:
					// Numeric parsing uses the current culture and throws FormatException or
					// OverflowException; for example, "40000" overflows Int16.
					result = System.Int16.Parse( statusItemValueString );
					break;
				case StatusItemType._Int32:
					result = System.Int32.Parse( statusItemValueString );
					break;
				case StatusItemType._Int64:
					result = System.Int64.Parse( statusItemValueString );
					break;
				case StatusItemType._Float:
					result = System.Single.Parse( statusItemValueString );
					break;
				case StatusItemType._Double:
					result = System.Double.Parse( statusItemValueString );
					break;
				case StatusItemType._String:
				case StatusItemType._LongString:
					result = statusItemValueString;
					break;
				case StatusItemType._DateTime:
					// The text must be in the DMTF datetime format used by WMI.
					result = ManagementDateTimeConverter.ToDateTime( statusItemValueString );
					break;
				case StatusItemType._Guid:
					result = new Guid( statusItemValueString );
					break;
                case StatusItemType._Char:
			        // Char.Parse requires exactly one character.
			        result = System.Char.Parse(statusItemValueString);
			        break;
			    default:
                    throw new ConsoleException("bad status item type in parseValueStringGivenType");
			}
		    return result;
		}
	}

}
