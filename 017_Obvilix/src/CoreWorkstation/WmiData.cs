using System;
using System.Runtime.Serialization;

namespace Obvilix.CoreWorkstation
{
	/// <summary>
	/// WMI invocation parameteres associated with names
	/// </summary>
	[DataContract(Namespace = "")]
	public class WmiParam
	{
		/// <summary>
		/// Parameter name
		/// </summary>
		[DataMember]
		public String ParamName
		{
			get; set;
		}

		/// <summary>
		/// Paramter value
		/// </summary>
		[DataMember]
		public object ParamValue
		{
			get; set;
		}
	}

	/// <summary>
	/// WMI invocation result data, includes parameteres, names, return value.
	/// </summary>
	[DataContract(Namespace = "")]
	public class WmiMethodInvokeResult
	{
		/// <summary>
		/// An array containing all the output variables of an invoked WMI method.
		/// </summary>
		[DataMember]
		public WmiParam[] outParams
		{
			get; set;
		}

		[DataMember]
		public Int32 HResult
		{
			get; set;
		}
	}
}
