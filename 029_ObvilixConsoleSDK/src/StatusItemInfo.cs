/*
 * Describes a status item's metadata: its identifier, value type, options, localized texts and
 * size limits. It also supplies the static lookups that turn a .NET Type or a type name into a
 * StatusItemType, which StatusItem uses as well. StatusItemId pairs a ProductId with a string
 * identifier and checks the string's format on construction unless told to skip the check. It
 * defines value equality, so identifiers work as dictionary keys and compare with == and !=.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
	public	sealed class StatusItemInfo
	{
		private StatusItemId m_statusItemId;
		private StatusItemType m_statusItemType;
		private StatusItemOptions m_statusItemOptions;
		private string m_localizedDisplayName;
		private string m_localizedDescription;
		private string m_localizedNoValueDisplayString;
		/// <summary>
		/// Every constructor sets this to -1; unlike the other fields, it can be changed afterwards
		/// through the public setter.
		/// </summary>
		private Int32 m_DefaultMmcColumnWidth;

		// Only used for string-type values
		private Int32 m_maxStringLength;

		// Only used for decimal-type values
		private byte m_decimalTypePrecision;
		private byte m_decimalTypeScale;

		/// <summary>
		/// Built on the first call to GetStatusItemTypeFromString and then reused by every later
		/// call.
		/// </summary>
		private static Dictionary<String, StatusItemType>	m_statusTypesDict;


		public StatusItemId StatusItemId
		{
			get
			{
				return m_statusItemId;
			}
		}
		
		/// <summary>
		/// Unlike StatusItem.Type, this mapping includes _Char; _LongString maps to String, and any
		/// unlisted type returns null.
		/// </summary>
		[ Obsolete( "Please use ItemType instead" ) ]
		public Type Type
		{
			get
			{
				switch ( m_statusItemType )
				{
					case StatusItemType._Bool:
						return typeof( System.Boolean );
					case StatusItemType._Int16:
						return typeof( System.Int16 );
					case StatusItemType._Int32:
						return typeof( System.Int32 );
					case StatusItemType._Int64:
						return typeof( System.Int64 );
					case StatusItemType._Float:
						return typeof( System.Single );
					case StatusItemType._Double:
						return typeof( System.Double );
					case StatusItemType._String:
					case StatusItemType._LongString:
						return typeof( System.String );
					case StatusItemType._DateTime:
						return typeof( System.DateTime );
					case StatusItemType._Guid:
						return typeof( System.Guid );
					case StatusItemType._Char:
						return typeof( System.Char );
				}

				return null;
			}
		}

		public StatusItemType ItemType
		{
			get
			{
				return m_statusItemType;
			}
		}

		public StatusItemOptions Options
		{
			get
			{
				return m_statusItemOptions;
			}
		}

		public string DisplayName
		{
			get
			{
				return m_localizedDisplayName;
			}
		}

		public Int32 DefaultMmcColumnWidth
		{
			get
			{
				return m_DefaultMmcColumnWidth;
			}
			set
			{
				m_DefaultMmcColumnWidth = value;
			}
		}

		public string Description
		{
			get
			{
				return m_localizedDescription;
			}
		}

		public string NoValueDisplayString
		{
			get
			{
				return m_localizedNoValueDisplayString;
			}
		}
		
		// Only used for string-type values
		public Int32 MaxStringLength
		{
			get
			{
				return m_maxStringLength;
			}
		}
		
		// Only used for decimal-type values
		public byte DecimalTypePrecision
		{
			get
			{
				return m_decimalTypePrecision;
			}
		}
		public byte DecimalTypeScale
		{
			get
			{
				return m_decimalTypeScale;
			}
		}

		public	StatusItemInfo( StatusItemId id,
		                        StatusItemOptions options,
		                        string localizedName,
		                        string localizedDesc,
		                        string localizedNoValueDisplay,
		                        StatusItemType type,
		                        int precision )
		{
			m_statusItemId = id;
			m_statusItemOptions = options;
			m_localizedDisplayName = localizedName;
			m_localizedDescription = localizedDesc;
			m_localizedNoValueDisplayString = localizedNoValueDisplay;
			m_statusItemType = type;
			// Precision becomes MaxStringLength only for string, long string and char types and is
			// dropped otherwise, while decimal precision and scale stay 0. For example, _String
			// with 255 gives MaxStringLength 255, but _Double with 15 keeps MaxStringLength 0.
			switch ( type )
			{
				case StatusItemType._String:
				case StatusItemType._LongString:
				case StatusItemType._Char:
					m_maxStringLength = precision;
					break;
				case StatusItemType._Float:
				case StatusItemType._Double:
					break;
			}
			m_DefaultMmcColumnWidth = -1;
		}

		public StatusItemInfo( StatusItemId id,
		                       StatusItemType type,
		                       StatusItemOptions options,
		                       string localizedName,
		                       string localizedDesc,
                               string localizeNoValueDisplay,
                               Int32 maxStringLen,
                               byte decimalTypePrecision,
                               byte decimalTypeScale )
		{
			m_statusItemId = id;
			m_statusItemType = type;
			m_statusItemOptions = options;
			m_localizedDisplayName = localizedName;
			m_localizedDescription = localizedDesc;
			m_localizedNoValueDisplayString = localizeNoValueDisplay;
			m_DefaultMmcColumnWidth = -1;

		    // Every size field is stored as given, whatever the type.
		    m_maxStringLength = maxStringLen;
		    m_decimalTypePrecision = decimalTypePrecision;
		    m_decimalTypeScale = decimalTypeScale;
		}

		public StatusItemInfo( StatusItemId id,
                       Type type,
		               StatusItemOptions options,
		               string localizedName,
		               string localizedDesc,
					   string localizeNoValueDisplay,
					   Int32 maxStringLen,
					   byte decimalTypePrecision,
					   byte decimalTypeScale )
		{
			m_statusItemId = id;
			// Unmapped .NET types such as decimal become StatusItemType.invalid here without an
			// exception.
			m_statusItemType = GetStatusItemTypeFromDotNetType( type );
			m_statusItemOptions = options;
			m_localizedDisplayName = localizedName;
			m_localizedDescription = localizedDesc;
			m_localizedNoValueDisplayString = localizeNoValueDisplay;
			m_DefaultMmcColumnWidth = -1;

		    m_maxStringLength = maxStringLen;
		    m_decimalTypePrecision = decimalTypePrecision;
		    m_decimalTypeScale = decimalTypeScale;
		}
		
		
		/// <summary>
		/// Types are compared for exact equality, so a derived or nullable type (int? for Int32) is
		/// not matched; string always maps to _String, never _LongString, and a null type returns
		/// invalid.
		/// </summary>
		internal	static	StatusItemType	GetStatusItemTypeFromDotNetType( Type t )
		{
		    if (t == typeof(System.Boolean))
		    {
		        return StatusItemType._Bool;
		    }
		    if (t == typeof(System.Int16))
		    {
		        return StatusItemType._Int16;
		    }
		    if (t == typeof(System.Int32))
		    {
		        return StatusItemType._Int32;
		    }
		    if (t == typeof(System.Int64))
		    {
		        return StatusItemType._Int64;
		    }
		    if (t == typeof(System.Single))
		    {
		        return StatusItemType._Float;
		    }
		    if (t == typeof(System.Double))
		    {
		        return StatusItemType._Double;
		    }
		    if (t == typeof(System.String))
		    {
		        return StatusItemType._String;
		    }
		    if (t == typeof(System.DateTime))
		    {
		        return StatusItemType._DateTime;
		    }
		    if (t == typeof(System.Guid))
		    {
		        return StatusItemType._Guid;
		    }
		    if (t == typeof(System.Char))
		    {
		        return StatusItemType._Char;
		    }
            return StatusItemType.invalid;
		}
		
		public	static	StatusItemType	GetStatusItemTypeFromString( string typeName )
		{
            StatusItemType result = StatusItemType.invalid;

			// Keys are compared case-sensitively, so "int32" and "System.Int32" resolve but
			// "Int32" throws. The short names cover neither Guid nor Char, and no key yields
			// _LongString.
			if (m_statusTypesDict == null)
			{
			    m_statusTypesDict = new Dictionary<string, StatusItemType>();
                m_statusTypesDict["bool"] = StatusItemType._Bool;
			    m_statusTypesDict["int16"] = StatusItemType._Int16;
			    m_statusTypesDict["int32"] = StatusItemType._Int32;
			    m_statusTypesDict["int64"] = StatusItemType._Int64; 
				m_statusTypesDict["float"] = StatusItemType._Float;
			    m_statusTypesDict["double"] = StatusItemType._Double; 
				m_statusTypesDict["string"] = StatusItemType._String;
			    m_statusTypesDict["datetime"] = StatusItemType._DateTime; 

			    m_statusTypesDict["System.Boolean"] = StatusItemType._Bool;
				m_statusTypesDict["System.Int16"] = StatusItemType._Int16;
				m_statusTypesDict["System.Int32"] = StatusItemType._Int32;
				m_statusTypesDict["System.Int64"] = StatusItemType._Int64;
				m_statusTypesDict["System.Single"] = StatusItemType._Float;
				m_statusTypesDict["System.Double"] = StatusItemType._Double; 
				m_statusTypesDict["System.String"] = StatusItemType._String; 
				m_statusTypesDict["System.DateTime"] = StatusItemType._DateTime;
			    m_statusTypesDict["System.Guid"] = StatusItemType._Guid;
			    m_statusTypesDict["System.Char"] = StatusItemType._Char;
                
                // Use the same enum value for int32 and int
                m_statusTypesDict["int"] = StatusItemType._Int32;

			}//if
			
			// Unknown names throw ConsoleException instead of returning invalid, unlike
			// GetStatusItemTypeFromDotNetType.
			if ( m_statusTypesDict.ContainsKey( typeName ) )
			{
				result = m_statusTypesDict[typeName];
			}
			else
			{
				throw new ConsoleException( "invalid status item type: " + typeName );
			}
		    return result;
		}
	}
	

	/**
	  Class used to store the identifier of StatusItems and IdentityStrings
	*/
	[ Serializable ]
	public	sealed class StatusItemId
	{
		private ProductId	    m_productId;
		private String	        m_statusItemId;


		public ProductId ProductId
		{
			get
			{
				return m_productId;
			}
		}
		public String	Id
		{
			get
			{
				return m_statusItemId;
			}
		}
		
		public StatusItemId( ProductId productId, String idString )
            : this( productId, idString, false )
		{
		}
		
		public StatusItemId( ProductId productId, String idString, bool skipIDCheck )
		{
			m_productId = productId;
			m_statusItemId = idString;
			
		    // If "skipIDCheck" is true, don't check format for id string
			if ( skipIDCheck == false )
			{
				// A null string is reported as NullReferenceException, and a pattern mismatch as
				// ApplicationException.
				if ( idString == null )
				{
					throw new NullReferenceException( "The string used as identifier cannot be null" );
				}

				// The pattern needs an ASCII letter first, then any number of word characters
				// (letters including Unicode ones, digits, underscore), hyphens or '|' characters,
				// since '|' inside brackets is literal. "cpu_load-1" passes; "1cpu" and the empty
				// string fail.
				System.Text.RegularExpressions.Regex regexp = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z][\w|-]*$");

				if ( !regexp.IsMatch( idString ) )
				{
					throw new ApplicationException( "The string used as identifier doesn't conform to rules for the format of regular identifiers." );
				}
			}
		}
	
		/// <summary>
		/// Copies both fields from src, which must not be null.
		/// </summary>
		public	StatusItemId( StatusItemId src )
		{
			m_productId = src.m_productId;
			m_statusItemId = src.m_statusItemId;
		}
		
		public override String ToString()
		{
			return m_statusItemId;
		}
		/// <summary>
		/// The other == null test below uses the overloaded operator, which returns without calling
		/// Equals when one side is null.
		/// </summary>
		public override bool Equals( object obj )
		{
			StatusItemId other = obj as StatusItemId;
			if ( other == null )
			{
				return false;
			}

			// The id string is compared with ==, an ordinal case-sensitive comparison, so "Cpu"
			// and "cpu" are different identifiers.
			return this.m_productId.Equals( other.m_productId ) &&
			       this.m_statusItemId == other.m_statusItemId;
		}
		public override int GetHashCode()
		{
			// Combines the two hashes with bitwise OR; equal identifiers still produce equal
			// hashes.
			return this.m_productId.GetHashCode() | this.m_statusItemId.GetHashCode();
		}
		
		public static bool operator == ( StatusItemId a, StatusItemId b )
		{
            // ReferenceEquals covers two nulls and the same instance.
            if (Object.ReferenceEquals(a, b))
            {
                return true;
            }

            // Casting to object keeps these null checks off this operator; a == null here would
            // call the operator again and recurse without end.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

		    return a.Equals( b );
		}
		
		public static bool operator != ( StatusItemId a, StatusItemId b )
		{
		    // Defined as the negation of ==, so the two operators always agree.
		    return !( a == b );	
		}
	}
}
