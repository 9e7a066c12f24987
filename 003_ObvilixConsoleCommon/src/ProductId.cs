using System;


namespace Obvilix.Console.Common
{
	/// <summary>
	/// Product ID
	/// </summary>
	[Serializable]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2229")]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2240")]
	public sealed class ProductId
	{

		private Guid m_productIdGuid;

		/// <summary>
		/// Default Constructor
		/// </summary>
		public ProductId() {}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="initialVal">initial value for the product id</param>
		public ProductId(Guid initialVal)
		{
			this.m_productIdGuid = initialVal;
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="initialValueGuidString">completely specified guid string</param>
		public ProductId(String initialValueGuidString)
		{
			// Null or empty text yields Guid.Empty, the same value as the default constructor;
			// other malformed text throws from the Guid constructor.
			if (initialValueGuidString == null || initialValueGuidString.Length == 0)
			{
				this.m_productIdGuid = Guid.Empty;
				return;
			}	
			this.m_productIdGuid = new Guid(initialValueGuidString);	
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="src">source object</param>
		public ProductId(ProductId src)
		{
			// src must not be null.
			this.m_productIdGuid = src.m_productIdGuid;
		}
		
		#region Properties

		/// <summary>
		/// Get method for the Guid private member
		/// </summary>		
		public Guid Guid
		{
			get { return this.m_productIdGuid; }
		}

		#endregion

		#region Members

		/// <summary>
		/// Does the instance equal another object
		/// </summary>
		/// <param name="obj">the comparee</param>
		/// <returns>result</returns>
		public override bool Equals (object obj)
		{			
			// The class is sealed, so this only matches another ProductId; null gives false.
			return (obj is ProductId) && (this.m_productIdGuid.Equals(((ProductId)(obj)).m_productIdGuid));
		}

		/// <summary>
		/// get the instance's hash code
		/// </summary>
		/// <returns>the hashcode</returns>
		public override int GetHashCode()
		{
			// XOR of the four 32-bit words of the GUID, so equal GUIDs always give equal hash
			// codes, as Equals requires.
			byte[] guidBytes = m_productIdGuid.ToByteArray();
			int a = BitConverter.ToInt32(guidBytes, 0);
			int b = BitConverter.ToInt32(guidBytes, 4);
			int c = BitConverter.ToInt32(guidBytes, 8);
			int d = BitConverter.ToInt32(guidBytes, 12);
			return ((a ^ b) ^ c) ^ d;
		}

		/// <summary>
		/// get the string representation of the instance
		/// </summary>
		public override String ToString()
		{
			// Braced form, which Parse accepts back.
			return this.m_productIdGuid.ToString("B");	
		}
		#endregion

		#region Static

		/// <summary>
		/// instantiate an instance from a string repesentation
		/// </summary>
		/// <param name="productIdString">the string representation</param>
		public static ProductId Parse(String productIdString)
		{
			// Unlike the string constructor, null or empty text is not mapped to Guid.Empty here
			// and throws.
			ProductId toReturn = new ProductId(new Guid(productIdString));
			return toReturn;
		}

		#endregion

		#region Operators
		/// <summary>
		/// Are two product ids equal?
		/// </summary>
		/// <param name="a">first product id</param>
		/// <param name="b">second product id</param>
		/// <returns>equal or not</returns>
		public static bool operator == (ProductId a, ProductId b)
		{
			if (Object.ReferenceEquals(a,b))
			{
				return true;
			}

			// Casting to Object compares references here; without the casts this line would call
			// this operator again and recurse without end.
			if ((Object)a == null || (Object)b == null)
			{
				return false;
			}
			return a.Equals(b);
		}
	
		/// <summary>
		/// Are two product ids not equal?
		/// </summary>
		/// <param name="a">first product id</param>
		/// <param name="b">second product id</param>
		/// <returns>not equal or not</returns>
		public static bool operator != (ProductId a, ProductId b)
		{
			return !(a == b);	
		}

		#endregion
	}
}
